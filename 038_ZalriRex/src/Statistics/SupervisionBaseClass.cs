/*
 * Turns the properties of a derived object into string arrays for the dispatcher: one array of
 * formatted names, and values split into non-peak and peak arrays. The properties carrying
 * DispatcherSerializableFieldAttribute are found once by reflection, sorted by metadata token and
 * cached. The name and value methods walk that same cached list, so their arrays line up when they
 * use the same peak filter. The class-level DispatcherSerializableAttribute supplies the key and
 * the name prefix. Each publish call stamps LastPublished, and Update is a change flag that
 * derived setters raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using Common.Tools;
using Microsoft.JScript;

using System.Globalization;

namespace ZalriRex.Statistics
{
	[Serializable]
	public abstract class SupervisionBaseClass
	{
		#region Private Fields

		/// <summary>
		/// Format string applied to the prefix (argument 0) and the property name (argument 1) to
		/// build each published name.
		/// </summary>
		private string _DisptacherKeyFormat = PASCH.MSDB5500.Net.AdminServer.ScriptSerializer.ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO40;

		/// <summary>
		/// Empty means not looked up yet; DispatcherKey and DispatcherPrefix fill these lazily, and
		/// if the class attribute is missing the lookup runs again on every read.
		/// </summary>
		private string _DisptacherKey = string.Empty;

		private string _DispatcherPropertyNamePrefix = string.Empty;

		/// <summary>
		/// Starts true, so a new object counts as changed until something sets it false.
		/// </summary>
		private bool _Update = true;

		// A cache of the type's properties, built again after a load: the saved state (BinaryFormatter)
		// cannot hold the attributes.
		[NonSerialized]
		List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>> m_PropertyInfoList;

		/// <summary>
		/// Stays MinValue until one of the publish methods runs.
		/// </summary>
		DateTime m_LastPublished = DateTime.MinValue;

		#endregion Private Fields

		#region Constructor

        protected SupervisionBaseClass()
		{
			
		}
		#endregion Constructor

		#region Public Properties

		public virtual string DispatcherKey
		{
			get
			{
				if (_DisptacherKey == string.Empty)
				{
					//Get Attributes
					object[] attribObjs = this.GetType().GetCustomAttributes(typeof(ZalriRex.Supervision.DispatcherSerializableAttribute), true);
					// With inherit set to true, base-class attributes can also match; each pass
					// overwrites the key, so the last attribute in the returned array wins.
					foreach (ZalriRex.Supervision.DispatcherSerializableAttribute dispAttributeType in attribObjs)
					{
						if (dispAttributeType != null)
						{
							_DisptacherKey = dispAttributeType.KeyName;
						}
					}
				}

				return _DisptacherKey;
			}
		}

		internal virtual string DispatcherPrefix
		{
			get
			{
				if (_DispatcherPropertyNamePrefix == string.Empty)
				{
					//Get Attributes
					object[] attribObjs = this.GetType().GetCustomAttributes(typeof(ZalriRex.Supervision.DispatcherSerializableAttribute), true);
					// Same lookup as DispatcherKey, taking the attribute's Prefix instead.
					foreach (ZalriRex.Supervision.DispatcherSerializableAttribute dispAttributeType in attribObjs)
					{
						if (dispAttributeType != null)
						{
							_DispatcherPropertyNamePrefix = dispAttributeType.Prefix;
						}
					}
				}

				return _DispatcherPropertyNamePrefix;
			}
		}

		public bool Update
		{
			get
			{
				return _Update;
			}
			set
			{
				_Update = value;
			}
		}

		public DateTime LastPublished
		{
			get
			{
				return m_LastPublished;
			}
			set
			{
				m_LastPublished = value;
			}
		}

		private List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>> PropertyInfoList
		{
			get
			{
				if (m_PropertyInfoList == null)
				{
					// Double-checked: the field is tested again under the lock so only one thread
					// builds the list, and the field is assigned only once the list is complete.
					lock (this)
					{
						if (m_PropertyInfoList == null)
						{
							List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>> PropertyInfoList = new List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>>();
							// GetProperties also returns public properties inherited from base
							// classes; sorting by metadata token gives the same order on every
							// build, and the name and value arrays depend on that order to line
							// up.
							foreach (PropertyInfo property in this.GetType().GetProperties().OrderBy(A => A.MetadataToken))
							{
								// Get Attributes
	
								object[] attribObjs = property.GetCustomAttributes(typeof(ZalriRex.Supervision.DispatcherSerializableFieldAttribute), true);
								foreach (ZalriRex.Supervision.DispatcherSerializableFieldAttribute dispAttributeType in attribObjs)
								{
									// Add Properties
									PropertyInfoList.Add(new Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>(property, dispAttributeType));
									// Only the first matching attribute is kept, so each property
									// appears at most once.
									break;
								}
							}
							m_PropertyInfoList = PropertyInfoList;
						}
					}
				}
				return m_PropertyInfoList;
			}
		}

		#endregion Public Properties

		#region Public Methods

		public virtual string[] ToDispatcherValueArray()
		{
			List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>> PropertyInfoList;
			return this.ToDispatcherValueArray(out PropertyInfoList);
		}

		public virtual string[] ToDispatcherValueArray(out List<Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute>> propertyInfoList)
		{
			LastPublished = DateTime.Now;
			string[] stringArray = new string[0];
			// The caller gets the cached list itself, not a copy, so changing it changes what
			// later calls publish.
			propertyInfoList = PropertyInfoList;
			// Only non-peak properties are published here, so this array lines up with
			// ToDispatcherPropertyNameArray called with any returnItem other than 0 or 1.
			foreach (Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute> property in propertyInfoList)
			{
				// Get Attributes
				if (!property.Item2.PeakValue)
				{
					// Add Properties
					string value;
					// The property type picks the text form; an OutboundMode value is sent as its
					// enum name.
					if (property.Item1.PropertyType == typeof(ZalriRex.Data.OutboundMode))
					{
						value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(string))
					{
						if (property.Item1.GetValue(this, new object[] { }) == null)
						{
							value = string.Empty;
						}
						else
							value = property.Item1.GetValue(this, new object[] { }).ToString();
						try
						{
							// Strings are escaped with the JScript escape function; if it throws,
							// the unescaped text is kept.
							value = GlobalObject.escape(value);
						}
						catch { }
					}
					else if (property.Item1.PropertyType == typeof(int) || property.Item1.PropertyType == typeof(short) || property.Item1.PropertyType == typeof(int) || property.Item1.PropertyType == typeof(long))
					{
						value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(TimeSpan))
					{
						TimeSpan propertyValue = (TimeSpan)property.Item1.GetValue(this, new object[] { });
						double MS = propertyValue.TotalMilliseconds;
						// Milliseconds, formatted with the current culture, e.g. 1.5 s gives
						// "1500".
						value = MS.ToString();
					}
					else if (property.Item1.PropertyType == typeof(bool) || property.Item1.PropertyType == typeof(Boolean))
					{
						value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(List<String>))
					{
						List<String> values = new List<String>((List<String>)property.Item1.GetValue(this, new object[] { }));
						for (int Index = 0; Index < values.Count; Index++)
						{
							try
							{
								// Escaped items are written into a copy of the list the
								// property returns.
								values[Index] = GlobalObject.escape(values[Index]);
							}
							catch { }
						}
						// The escaped items are joined into a single value with a shared separator
						// constant.
						value = string.Join(PASCH.MSDB5500.Net.AdminServer.ScriptSerializer.ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO59, values.ToArray());
					}
					else if (property.Item1.PropertyType == typeof(double))
					{
						double dbl_value = (Double)property.Item1.GetValue(this, new object[] { });
						// Invariant culture keeps the decimal point fixed, so 0.5 is sent as "0.5"
						// whatever the server locale.
						value = dbl_value.ToString(CultureInfo.InvariantCulture);
					}
					else if (property.Item1.PropertyType == typeof(float))
					{
						float flt_value = (float)property.Item1.GetValue(this, new object[] { });
						value = flt_value.ToString(CultureInfo.InvariantCulture);
					}
					else
					{
						if (property.Item1.GetValue(this, new object[] { }) == null)
						{
							value = string.Empty;
						}
						else
						{
							if (property.Item1.PropertyType == typeof(DateTime))
							{
								// Whole seconds counted from DateTime.MinValue, e.g. a value one
								// day after MinValue gives "86400".
								value = ((Int64)(((DateTime)property.Item1.GetValue(this, new object[] { })).Ticks / TimeSpan.TicksPerSecond)).ToString();
							}
							else
							{
								value = property.Item1.GetValue(this, new object[] { }).ToString();
							}
						}
					}
	
						// Get Values
						stringArray = ArrayTools.AddArrayToArray(stringArray, new string[] { value });
				}
	
			}
			return stringArray;
		}

		public virtual string[] ToDispatcherPeakValueArray()
		{
			LastPublished = DateTime.Now;
			string[] stringArray = new string[0];
			foreach (Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute> property in PropertyInfoList)
			{
				// Get Attributes
				if (property.Item2.PeakValue)
				{
					// Add Properties
					string value;
					if (property.Item1.PropertyType == typeof(ZalriRex.Data.OutboundMode))
					{
						value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(string))
					{
						if (property.Item1.GetValue(this, new object[] { }) == null)
						{
							value = string.Empty;
						}
						else
							value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(int) || property.Item1.PropertyType == typeof(short) || property.Item1.PropertyType == typeof(int) || property.Item1.PropertyType == typeof(long))
					{
						value = property.Item1.GetValue(this, new object[] { }).ToString();
					}
					else if (property.Item1.PropertyType == typeof(TimeSpan))
					{
						value = ((TimeSpan)property.Item1.GetValue(this, new object[] { })).TotalMilliseconds.ToString();
					}
					else
					{
						if (property.Item1.GetValue(this, new object[] { }) == null)
						{
							value = string.Empty;
						}
						else
						{
							value = property.Item1.GetValue(this, new object[] { }).ToString();
						}
					}
	
						// Get Values
						stringArray = ArrayTools.AddArrayToArray(stringArray, new string[] { value });
				}
	
			}
			return stringArray;
		}

		public virtual string[] ToDispatcherPropertyNameArray()
		{
			// returnItem 0 lists every cached property, peak or not.
			return this.ToDispatcherPropertyNameArray(0);
		}

		public virtual string[] ToDispatcherPropertyNameArray(int returnItem)
		{
			LastPublished = DateTime.Now;
			string[] stringArray = new string[0];
			string prefix = this.DispatcherPrefix;
			if (prefix != string.Empty)
			{
				// A separator constant is appended only to a non-empty prefix; with no prefix,
				// argument 0 of the format is empty.
				prefix = prefix + PASCH.MSDB5500.Net.AdminServer.ScriptSerializer.ADAPTER_REPORTERROR_EVENTLOGON60_EVENTLOGON60_INDEXZERO7;
			}
			foreach (Tuple<PropertyInfo, ZalriRex.Supervision.DispatcherSerializableFieldAttribute> property in PropertyInfoList)
			{
				// 0 lists all properties, 1 lists only peak-flagged ones (matching
				// ToDispatcherPeakValueArray), and any other value lists only non-peak ones
				// (matching ToDispatcherValueArray).
				switch (returnItem)
				{
					case 0:
	
						// Get Names
						string name = string.Format(_DisptacherKeyFormat, prefix, property.Item1.Name);
						stringArray = ArrayTools.AddArrayToArray(stringArray, new string[] { name });

						break;
					case 1:
						if (property.Item2.PeakValue)
						{
							// Get Names
							string name2 = string.Format(_DisptacherKeyFormat, prefix, property.Item1.Name);
							stringArray = ArrayTools.AddArrayToArray(stringArray, new string[] { name2 });
						}

						break;
					default:
						if (!property.Item2.PeakValue)
						{
							// Get Names
							string name3 = string.Format(_DisptacherKeyFormat, prefix, property.Item1.Name);
							stringArray = ArrayTools.AddArrayToArray(stringArray, new string[] { name3 });
						}

						break;
				}

			}
			return stringArray;
		}

		#endregion Public Methods
	}
}
