/*
 * Holds the progress of a multi-step job: a new GUID string as its id, current and maximum
 * progress counters, step names with a parallel array of per-step states, and a completion flag.
 * Nothing in the class updates these values; callers set them through the properties.
 */
using System;

namespace ZalriRex.Admin
{
	/// <summary>
	/// The JobStatus class stores progress information about a multi-steps operation.
	/// In particular the CurrentProgress and MaxProgress allows to track the progress relative to operation completion.
	/// </summary>
	[Serializable()]
	public class JobStatus
	{
		public enum JobState
		{
			NotStarted=-1,
			Failed=0,
			Finished=1,
			Running=2
		}

		private string m_JobId;
		private int m_CurrentProgress;
		private int m_MaxProgress;
		private string[] m_Steps;
		private JobState[] m_StepsStates;
		private bool m_IsCompleted;

		public JobStatus()
		{
			m_JobId = System.Guid.NewGuid().ToString();
			m_CurrentProgress = 0;
			m_MaxProgress = 0;
			m_Steps = new string[0];
			m_StepsStates = new JobState[0];
		}
        /// <summary>
        /// Copies the step names into a new array so later changes to the caller's array do not
        /// affect this object, and starts every step as NotStarted; a null steps argument throws.
        /// </summary>
        public JobStatus(string[] steps)
        {
			m_JobId = System.Guid.NewGuid().ToString();
			m_CurrentProgress = 0;
			m_MaxProgress = 0;
			m_Steps = new string[steps.Length];
			System.Array.Copy(steps,m_Steps,steps.Length);
			m_StepsStates = new JobState[steps.Length];
			for (int loop=0;loop<m_StepsStates.Length;loop++)
			{
				m_StepsStates[loop] = JobState.NotStarted;
			}
		}

		public string JobId
		{
			get
			{
				return m_JobId;
			}
			set
			{
				m_JobId = value;
			}
		}

		public int CurrentProgress
		{
			get
			{
				return m_CurrentProgress;
			}
			set
			{
				m_CurrentProgress = value;
			}
		}

		public int MaxProgress
		{
			get
			{
				return m_MaxProgress;
			}
			set
			{
				m_MaxProgress = value;
			}
		}

		public string[] Steps
		{
			get
			{
				return m_Steps;
			}
			// Stores the given array as is, so Steps and StepsStates can end up with different
			// lengths.
			set
			{
				m_Steps = value;
			}
		}
		
		public JobState[] StepsStates
		{
			get
			{
				return m_StepsStates;
			}
			set
			{
				m_StepsStates = value;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return m_IsCompleted;
			}
			set
			{
				m_IsCompleted = value;
			}
		}
	}
}
