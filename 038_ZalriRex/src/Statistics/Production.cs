/*
 * Keeps one row of production statistics: one slot per SupProduction member, which after Init
 * holds either a double count or a TimeSpan duration, plus a parallel array of peak values.
 * Callers write raw counts and times through SetValue, AddToValue and AddOneToValue. After each of
 * these writes, cal_AgentActionTimes recomputes the derived cal_ slots (summed times, per-call
 * averages and percentage ratios) from the raw slots. GetDispatcherValues and
 * GetDispatcherFieldNames return matching arrays in enum order. GetPeakValues reports the peaks,
 * then resets them to the current values.
 */
using System;

using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
	[Serializable]
	public class Production
	{
		#region Private Fields
		/// <summary>
		/// Produciton Keys
		/// </summary>
		object[] _Values;
		/// <summary>
		/// Same indexing as _Values; each slot starts from the value it had at the last reset
		/// (construction or GetPeakValues) and only grows through the public setters.
		/// </summary>
		object[] _PeakValues;
		
		/// <summary>
		/// Defaults to a shared string constant; only code in the same assembly can replace it,
		/// through KeyName.
		/// </summary>
		private string _KeyName = PASCH.MSDB5500.Net.AdminServer.ScriptSerializer.ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO55;

		private string _Prefix = PASCH.MSDB5500.Net.AdminServer.ScriptSerializer.ADAPTER_REPORTERROR_EVENTLOGON60_SHAREINFO65_INDEXONE54_EVENTLOGON60_ADAPTER65_OBJECT47;

		/// <summary>
		/// Slots are indexed by (int)member, so this relies on the SupProduction members being
		/// numbered 0 to _Length - 1.
		/// </summary>
		int _Length = Enum.GetNames(typeof(SupProduction)).Length;
		#endregion Private Fields

		#region Constructor
        
		public Production()
		{
			_Values = new object[_Length];
			_PeakValues =new object[_Length];
			// Both arrays must exist before Init runs; Init fills _Values and then replaces
			// _PeakValues with a copy of it.
			Init();
		}

		void Init()
		{
			// Every slot gets its type first (a duration for the names ending in Time, else a
			// count), so no slot stays null; the assignments below keep theirs.
			for (int i = 0; i < _Length; i++)
			{
				// The later casts unbox, so the boxed type must be exact: 0d stores a double, and
				// a boxed int here would make the (double) casts throw InvalidCastException.
				_Values[i] = Enum.GetName(typeof(SupProduction), i).EndsWith("Time") ? (object)new TimeSpan() : 0d;
			}
			// Init Values
			_Values[(int)SupProduction.OfferedCount] = 0d;
			_Values[(int)SupProduction.OfferedAnsweredCount] = 0d;
			_Values[(int)SupProduction.OfferedNoAnswerCount] = 0d;
			_Values[(int)SupProduction.ReDialCount] = 0d;
			_Values[(int)SupProduction.AgentHandledCount] = 0d;
			_Values[(int)SupProduction.AgentAbandonedCount] = 0d;
			_Values[(int)SupProduction.AgentUnHandledCount] = 0d;
			_Values[(int)SupProduction.InQueueTime] = new TimeSpan();
			_Values[(int)SupProduction.IncomingActionTime] = new TimeSpan();
            _Values[(int)SupProduction.OnlineActionTime] = new TimeSpan();
            _Values[(int)SupProduction.OnlinePreviewActionTime] = new TimeSpan();
			_Values[(int)SupProduction.OnHoldActionTime] = new TimeSpan();
			_Values[(int)SupProduction.WrapUpActionTime] = new TimeSpan();
			_Values[(int)SupProduction.ServiceActionTime] = new TimeSpan();
			_Values[(int)SupProduction.TransferActionTime] = new TimeSpan();
			_Values[(int)SupProduction.ConferenceActionTime] = new TimeSpan();
			_Values[(int)SupProduction.proc_TasksTime] = new TimeSpan();
			_Values[(int)SupProduction.cal_CommunicationActionTime] = new TimeSpan();
			_Values[(int)SupProduction.cal_WorkActionTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionNegTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionPosTime] = new TimeSpan();
			_Values[(int)SupProduction.OutgoingActionTime] = new TimeSpan();
			_Values[(int)SupProduction.IncomingActionArgTime] = new TimeSpan();
            _Values[(int)SupProduction.OnlineActionArgTime] = new TimeSpan();
            _Values[(int)SupProduction.OnlinePreviewActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.OnHoldActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.WrapUpActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.ServiceActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.TransferActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.ConferenceActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.proc_TasksArgTime] = new TimeSpan();
			_Values[(int)SupProduction.cal_CommunicationActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.cal_WorkActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionArgTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionArgArgTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionArgNegTime] = new TimeSpan();
			_Values[(int)SupProduction.FollowUpActionArgPosTime] = new TimeSpan();
			_Values[(int)SupProduction.QualifiedCount] = 0d;
			_Values[(int)SupProduction.NotQualifiedCount] = 0d;
			_Values[(int)SupProduction.ArguedCount] = 0d;
			_Values[(int)SupProduction.PositiveCount] = 0d;
			_Values[(int)SupProduction.NegativeCount] = 0d;
			_Values[(int)SupProduction.NeutralCount] = 0d;
			_Values[(int)SupProduction.PositiveArgCount] = 0d;
			_Values[(int)SupProduction.NegativeArgCount] = 0d;
			_Values[(int)SupProduction.NeutralArgCount] = 0d;
			_Values[(int)SupProduction.PositiveNegArgCount] = 0d;
			_Values[(int)SupProduction.PositiveNeuArgCount] = 0d;
			_Values[(int)SupProduction.NegativeNeuArgCount] = 0d;
			_Values[(int)SupProduction.ServiceCount] = 0d;
            _Values[(int)SupProduction.cal_AvgArgComTime] = new TimeSpan();
			// A shallow copy is enough: boxed doubles and TimeSpans are immutable, and later
			// writes replace slots instead of changing them, so _Values and _PeakValues never
			// share a change.
			_PeakValues = (object[])_Values.Clone();
		}
		#endregion Constructor

		#region Public Properties

		public string KeyName
		{
			get { return _KeyName; }
			internal set { _KeyName = value; }
		}

		public string Prefix
		{
			get { return _Prefix; }
			internal set { _Prefix = value; }
		}

		/// <summary>
		/// The getter hands out the live array, so writes made through it skip peak tracking and
		/// recalculation; the setter swaps in any array without checking its length or element
		/// types.
		/// </summary>
		public object[] Values
		{
			get { return _Values; }
			set { _Values = value; }
		}
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Get Values
		/// </summary>
		/// <param name="index">Enumerated index of parameter</param>
		/// <returns>Value provided by parameter</returns>
		public virtual object GetValue(SupProduction index)
		{
			// Returns the boxed slot, so callers must cast it to double or TimeSpan to match the
			// slot; an index outside 0.._Length-1 throws IndexOutOfRangeException.
			return _Values[(int)index];
		}

		public void SetValue(double value, SupProduction index)
		{
			int sIndex = (int)index;
			_Values[sIndex] = value;

			// The peak cast needs a double slot, so this overload is for count and ratio slots.
			// The peak only rises: with peak 5, SetValue(3) leaves 5 and SetValue(8) makes it 8.
			if ((double)(_PeakValues[(int)sIndex]) < value)
			{
				_PeakValues[(int)sIndex] = value;
			}
			// Every public write recalculates all derived slots, so the cal_ values are current
			// when the call returns.
			cal_AgentActionTimes();
		}

		public void SetValue(TimeSpan value, SupProduction index)
		{
			int sIndex = (int)index;
			_Values[sIndex] = value;

			// Same rule for durations: this overload needs a TimeSpan slot, and the peak only
			// moves up.
			if ((TimeSpan)(_PeakValues[(int)sIndex]) < value)
			{
				_PeakValues[(int)sIndex] = value;
			}
			cal_AgentActionTimes();
		}

		public void AddOneToValue(SupProduction index)
		{
			int i = (int)index;
			// Only double slots are counted; on a TimeSpan slot the call does nothing. The literal
			// 1 passed below selects the double overload of AddToValue.
			if (_Values[i].GetType() == typeof(double))
			{
				this.AddToValue(1, index);
			}
		}

		/// <summary>
		/// Add value to existing production value
		/// </summary>
		/// <param name="value">value to add</param>
		/// <param name="index">index value to add to</param>
		public void AddToValue(double value, SupProduction index)
		{
			int sIndex = (int)index;
			// Both casts require a double slot; a TimeSpan slot throws InvalidCastException before
			// anything is written.
			double existingValue = (double)_Values[(int)sIndex];
			double existngPeak = (double)(_PeakValues[(int)sIndex]);
			_Values[sIndex] = existingValue + value;

			if (existngPeak < value)
			{
				_PeakValues[(int)sIndex] = value;
			}

			cal_AgentActionTimes();
		}

		/// <summary>
		/// Add value to existing production value
		/// </summary>
		/// <param name="value">value to add</param>
		/// <param name="index">index value to add to</param>
		public void AddToValue(TimeSpan value, SupProduction index)
		{
			int sIndex = (int)index;
			// Requires a TimeSpan slot; adding, e.g., 30 s to 90 s stores 120 s.
			TimeSpan existingValue = (TimeSpan)_Values[(int)sIndex];
			TimeSpan existngPeak = (TimeSpan)(_PeakValues[(int)sIndex]);
			_Values[sIndex] = existingValue + value;

			if (existngPeak < value)
			{
				_PeakValues[(int)sIndex] = value;
			}

			// As in SetValue, the derived slots are rebuilt after the raw value changes.
			cal_AgentActionTimes();
		}

		public string[] GetDispatcherValues()
		{
			string[] values = new string[_Length];
			for (int i = 0; i < _Length; i++)
			{
				if (typeof(float) == _Values[i].GetType() ||
					typeof(double) == _Values[i].GetType())
				{
					// A double is scaled by 100000 and rounded to a whole number, so the fraction
					// survives as an integer string: a ratio of 12.5 becomes "1250000", and 1/3
					// becomes "33333". The float test can only match if a float was placed through
					// Values.
					values[i] = Convert.ToInt64(((double)_Values[i]) * 100000).ToString();
				}
				else if (typeof(TimeSpan) == _Values[i].GetType())
				{
					// Durations go out as total milliseconds, formatted with the current culture,
					// e.g. 1.5 s gives "1500".
					values[i] = ((TimeSpan)_Values[i]).TotalMilliseconds.ToString();
				}
				else
				{
					// The slot methods of this class store only doubles and TimeSpans, so this
					// branch is reached only when other types were placed through Values.
					values[i] = (_Values[i]).ToString();
				}
			}
			return values;
		}

		public string[] GetDispatcherFieldNames()
		{
			string[] Names = new string[_Length];
			int iCount = 0;
			// Enum.GetNames returns names sorted by value, so entry i names slot i while the
			// members are numbered 0 to _Length - 1.
			foreach (string Name in Enum.GetNames(typeof(ZalriRex.Supervision.SupProduction)))
			{
				Names[iCount] = Name;
				iCount++;
			}
			return Names;
		}

		public string[] GetPeakValues()
		{
			string[] peakValues = new string[_Length];
			for (int i = 0; i < _Length; i++)
			{
				if (typeof(float) == _PeakValues[i].GetType() ||
					typeof(double) == _PeakValues[i].GetType())
				{
					// Same ×100000 and milliseconds formatting as GetDispatcherValues, so a peak
					// and its current value can be compared directly.
					peakValues[i] = Convert.ToInt64(((double)_PeakValues[i]) * 100000).ToString();
				}
				else if (typeof(TimeSpan) == _PeakValues[i].GetType())
				{
					peakValues[i] = ((TimeSpan)_PeakValues[i]).TotalMilliseconds.ToString();
				}
				else
				{
					peakValues[i] = (_PeakValues[i]).ToString();
				}
			}
			// Reading the peaks ends a period: they restart from a copy of the current values, so
			// the next call reports only maxima reached after this one.
			_PeakValues = (object[])_Values.Clone();
			return peakValues;
		}

		#endregion Public Methods

		#region Private Members

		/// <summary>
		/// Writes the slot without peak tracking or recalculation, which lets cal_AgentActionTimes
		/// store results without calling itself again.
		/// </summary>
		private void SetCalculatedValue(double value, SupProduction index)
		{
			_Values[(int) index] = value;
		}

		private void SetCalculatedValue(TimeSpan value, SupProduction index)
		{
			_Values[(int) index] = value;
		}
		#endregion

		#region Private

		/// <summary>
		/// Calculate Action Times
		/// </summary>
		void cal_AgentActionTimes()
		{
			// Communication Time
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionTime)), SupProduction.cal_CommunicationActionTime);
			// Communication time is online plus on-hold time, worked out for the total and for the
			// argued, negative and positive groups; e.g. 120 s online and 30 s on hold give 150 s.
			// Each slot read here must hold a TimeSpan.
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionArgTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionArgTime)), SupProduction.cal_CommunicationActionArgTime);
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionNegTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionNegTime)), SupProduction.cal_CommunicationActionNegTime);
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionPosTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionPosTime)), SupProduction.cal_CommunicationActionPosTime);

			// Work Action time
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionTime)) + ((TimeSpan)GetValue(SupProduction.WrapUpActionTime)), SupProduction.cal_WorkActionTime);
			// Work time adds wrap-up to the same two parts: 120 s online, 30 s on hold and 45 s
			// wrap-up give 195 s.
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionArgTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionArgTime)) + ((TimeSpan)GetValue(SupProduction.WrapUpActionArgTime)), SupProduction.cal_WorkActionArgTime);
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionNegTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionNegTime)) + ((TimeSpan)GetValue(SupProduction.WrapUpActionNegTime)), SupProduction.cal_WorkActionNegTime);
			SetCalculatedValue(((TimeSpan)GetValue(SupProduction.OnlineActionPosTime)) + ((TimeSpan)GetValue(SupProduction.OnHoldActionPosTime)) + ((TimeSpan)GetValue(SupProduction.WrapUpActionPosTime)), SupProduction.cal_WorkActionPosTime);

			// Avg Argitupo Comm time
			if ((double)(GetValue(SupProduction.ArguedCount)) == 0d)
			{
				// A zero count yields zero averages instead of a division by zero.
				this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgArgComTime);
				this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgArgWorkTime);
			}
			else
			{
				// The averages read the cal_ sums set above in this same call, so those sums must
				// be computed first. The int cast truncates to whole milliseconds, e.g. 195 s of
				// work over 3 argued calls gives 65000 ms, and 100 ms over 3 calls gives 33 ms.
				this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_CommunicationActionArgTime)).TotalMilliseconds / ((double)GetValue(SupProduction.ArguedCount)))), SupProduction.cal_AvgArgComTime);
				this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_WorkActionArgTime)).TotalMilliseconds / ((double)GetValue(SupProduction.ArguedCount)))), SupProduction.cal_AvgArgWorkTime);
			}

            // Avg Pos Time
            if ((double)(GetValue(SupProduction.PositiveCount)) == 0d)
            {
                this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgPosComTime);
                this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgPosWorkTime);
            }
            else
            {
                // Same scheme over positive calls: 150 s of communication over 2 positive calls
                // gives 75000 ms.
                this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_CommunicationActionPosTime)).TotalMilliseconds / ((double)GetValue(SupProduction.PositiveCount)))), SupProduction.cal_AvgPosComTime);
                this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_WorkActionPosTime)).TotalMilliseconds / ((double)GetValue(SupProduction.PositiveCount)))), SupProduction.cal_AvgPosWorkTime);
            }

            // Avg Com Time
			if ((double)(GetValue(SupProduction.AgentHandledCount)) == 0d)
			{
				this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgComTime);
			}
			else
			{
				// This average uses the overall communication sum and the handled count, e.g. 600
				// s over 4 handled calls gives 150000 ms.
				this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_CommunicationActionTime)).TotalMilliseconds / ((double)GetValue(SupProduction.AgentHandledCount)))), SupProduction.cal_AvgComTime);
			}

            // Avg Neg Time
            if ((double)(GetValue(SupProduction.NegativeCount)) == 0d)
            {
                this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgNegComTime);
                this.SetCalculatedValue(new TimeSpan(0), SupProduction.cal_AvgNegWorkTime);
            }
            else
            {
                // Same scheme over negative calls, using the negative-group sums.
                this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_CommunicationActionNegTime)).TotalMilliseconds / ((double)GetValue(SupProduction.NegativeCount)))), SupProduction.cal_AvgNegComTime);
                this.SetCalculatedValue(new TimeSpan(0, 0, 0, 0, (int)(((TimeSpan)GetValue(SupProduction.cal_WorkActionNegTime)).TotalMilliseconds / ((double)GetValue(SupProduction.NegativeCount)))), SupProduction.cal_AvgNegWorkTime);
            }

			// Calc Ratio Positive
			if ((double)(GetValue(SupProduction.QualifiedCount)) == 0d)
			{
				// The literal 0 binds to the double overload, because int converts implicitly to
				// double but not to TimeSpan.
				this.SetCalculatedValue(0, SupProduction.cal_RatioPos_TotQual);
				this.SetCalculatedValue(0, SupProduction.cal_RatioNeg_TotQual);
				this.SetCalculatedValue(0, SupProduction.cal_RatioArg_TotQual);
			}
			else
			{
				// Shares of qualified calls as percentages: 3 positive out of 12 qualified gives
				// 25.0.
				this.SetCalculatedValue(((double)GetValue(SupProduction.PositiveCount)) / ((double)GetValue(SupProduction.QualifiedCount)) * 100.0, SupProduction.cal_RatioPos_TotQual);
				this.SetCalculatedValue(((double)GetValue(SupProduction.NegativeCount)) / ((double)GetValue(SupProduction.QualifiedCount)) * 100.0, SupProduction.cal_RatioNeg_TotQual);
				this.SetCalculatedValue(((double)GetValue(SupProduction.ArguedCount)) / ((double)GetValue(SupProduction.QualifiedCount)) * 100.0, SupProduction.cal_RatioArg_TotQual);
			}
			// Calc Ratio Totals
			double total = ((double)GetValue(SupProduction.NotQualifiedCount)) + ((double)GetValue(SupProduction.QualifiedCount));
			if (total == 0d)
			{
				this.SetCalculatedValue(0, SupProduction.cal_RatioTotQual_Tot);
				this.SetCalculatedValue(0, SupProduction.cal_RatioArg_Tot);
				this.SetCalculatedValue(0, SupProduction.cal_RatioPos_Tot);
				this.SetCalculatedValue(0, SupProduction.cal_RatioNeg_Tot);
			}
			else
			{
				this.SetCalculatedValue(((double)GetValue(SupProduction.QualifiedCount)) / total * 100.0, SupProduction.cal_RatioTotQual_Tot);
				this.SetCalculatedValue(((double)GetValue(SupProduction.ArguedCount)) / total * 100.0, SupProduction.cal_RatioArg_Tot);
				this.SetCalculatedValue(((double)GetValue(SupProduction.PositiveCount)) / total * 100.0, SupProduction.cal_RatioPos_Tot);
				this.SetCalculatedValue(((double)GetValue(SupProduction.NegativeCount)) / total * 100.0, SupProduction.cal_RatioNeg_Tot);
			}
			// Calc Arg sec
			if ((double)(GetValue(SupProduction.ArguedCount)) == 0d)
			{
				this.SetCalculatedValue(0, SupProduction.cal_RationPos_Arg);
				this.SetCalculatedValue(0, SupProduction.cal_RationNeg_Arg);
			}
			else
			{
				// Shares of argued calls, e.g. 2 positive out of 5 argued gives 40.0.
				this.SetCalculatedValue(((double)GetValue(SupProduction.PositiveCount)) / ((double)GetValue(SupProduction.ArguedCount)) * 100.0, SupProduction.cal_RationPos_Arg);
				this.SetCalculatedValue(((double)GetValue(SupProduction.NegativeCount)) / ((double)GetValue(SupProduction.ArguedCount)) * 100.0, SupProduction.cal_RationNeg_Arg);
			}
			// Calc Values
			if ((double)(GetValue(SupProduction.PositiveCount)) == 0d)
			{
				this.SetCalculatedValue(0, SupProduction.cal_AvgPosValue);
			}
			else
			{
				// Mean value per positive call, e.g. a PositiveSum of 900 over 3 calls gives 300;
				// the ×100000 scaling is applied only when the values are published.
				this.SetCalculatedValue(((double)GetValue(SupProduction.PositiveSum)) / ((double)(GetValue(SupProduction.PositiveCount))), SupProduction.cal_AvgPosValue);
			}
			if ((double)(GetValue(SupProduction.NegativeCount)) == 0d)
			{
				this.SetCalculatedValue(0, SupProduction.cal_AvgNegValue);
			}
			else
			{
				// Same mean for negative calls; both slots are set in every call, so they never
				// keep a stale value.
				this.SetCalculatedValue(((double)GetValue(SupProduction.NegativeSum)) / ((double)(GetValue(SupProduction.NegativeCount))), SupProduction.cal_AvgNegValue);
			}
		}
		#endregion Private Members
	}
}
