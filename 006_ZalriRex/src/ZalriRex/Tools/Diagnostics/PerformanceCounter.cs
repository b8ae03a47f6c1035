namespace ZalriRex.Tools.Diagnostics
{
	using System;
	using System.Diagnostics;
	using System.Reflection;

    /// <summary>
    /// Wrapper class for the PerformanceCounter class. If no base counter is attached,
    /// the values are kept locally.
    /// </summary>
	public class PerformanceCounter
	{
		private Int64 m_RawValue;
		private Boolean m_ReadOnly;
		private String m_CategoryName;
		private String m_CounterName;
		private String m_InstanceName;
		private PerformanceCounterInstanceLifetime m_InstanceLifetime;
		private System.Diagnostics.PerformanceCounter m_BaseCounter = null;

        public System.Diagnostics.PerformanceCounter BaseCounter
        {
            get { return m_BaseCounter; }
            set { m_BaseCounter = value; }
        }

		/// <summary>
		/// Implicit conversion from PerformanceCounter to System.Diagnostics.PerformanceCounter
		/// </summary>
		/// <param name="counter">ZalriRex.Tools.Diagnostics.PerformanceCounter to convert</param>
		/// <returns>The base System.Diagnostics.PerformanceCounter within the supplied ZalriRex.Tools.Diagnostics.PerformanceCounter</returns>
		public static implicit operator System.Diagnostics.PerformanceCounter(PerformanceCounter counter)
		{
			return counter.BaseCounter;
		}

		/// <summary>
		/// Default constructor, without a base System.Diagnostics.PerformanceCounter.
		/// </summary>
		public PerformanceCounter()
		{
		}

        /// <summary>
        /// Constructor used to initialize based on an existing base counter
        /// </summary>
        /// <param name="baseCounter">The underlying base PerformanceCounter to use</param>
		public PerformanceCounter(System.Diagnostics.PerformanceCounter baseCounter) : this()
		{
			this.BaseCounter = baseCounter;
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public virtual long Increment()
		{
			if (this.BaseCounter != null) return this.BaseCounter.Increment(); else return ++this.m_RawValue;
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public virtual long IncrementBy(long value)
		{
			if (this.BaseCounter != null) return this.BaseCounter.IncrementBy(value); 
			else
			{
				this.m_RawValue += value;
				return this.m_RawValue;
			}
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public virtual long Decrement()
		{
			if (this.BaseCounter != null) return this.BaseCounter.Decrement(); else return --this.m_RawValue;
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public virtual long RawValue
		{
			get 
			{
				if (this.BaseCounter != null) return this.BaseCounter.RawValue; else return this.m_RawValue; 
			} 
			set 
			{ 
				this.m_RawValue = value;
				if (this.BaseCounter != null) this.BaseCounter.RawValue = value;
			}
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public virtual bool ReadOnly
		{
			get 
			{ 
				if (this.BaseCounter != null) return this.BaseCounter.ReadOnly; else return this.m_ReadOnly; 
			}
			set 
			{ 
				this.m_ReadOnly = value;
				if (this.BaseCounter != null) this.BaseCounter.ReadOnly = value;
			}
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public String CategoryName
		{
            get 
            { 
				if (this.BaseCounter != null) return this.BaseCounter.CategoryName; else return this.m_CategoryName;
			}
            set 
            {
				this.m_CategoryName = value;
				if (this.BaseCounter != null) this.BaseCounter.CategoryName = value;
			}
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public String CounterName
		{
			get 
			{
				if (this.BaseCounter != null) return this.BaseCounter.CounterName; else return this.m_CounterName;
			}
			set 
			{ 
				this.m_CounterName = value;
				if (this.BaseCounter != null) this.BaseCounter.CounterName = value;
			}
		}

		/// <summary>See System.Diagnostics.PerformanceCounter</summary>
		public String InstanceName
		{
			get 
			{ 
				if (this.BaseCounter != null) return this.BaseCounter.InstanceName; else return this.m_InstanceName;
			}
			set 
			{ 
				this.m_InstanceName = value;
				if (this.BaseCounter != null) this.BaseCounter.InstanceName = value;
			}
		}

		/// <summary>
		/// The lifetime of the instance. This is passed on to the base counter if one
		/// is attached. Defaults to global performance counters.
		/// </summary>
		public PerformanceCounterInstanceLifetime InstanceLifetime
		{
			get 
			{ 
				if (this.BaseCounter != null) return this.BaseCounter.InstanceLifetime; else return this.m_InstanceLifetime;
			}
			set 
			{ 
                this.m_InstanceLifetime = value;
				if (this.BaseCounter != null) this.BaseCounter.InstanceLifetime = value;
			}
		}
	}

    /// <summary>
    /// Information on global performance counter categories.
    /// </summary>
    public struct GlobalCounterInfo
    {
        internal String m_FieldName;
        internal String m_Name;
        internal String m_Description;
        internal PerformanceCounterType m_CounterType;

        /// <summary>
        /// Constructor to populate global performance counter.
        /// </summary>
        /// <param name="fieldName">Field to bind to</param>
        /// <param name="counterName">Counter name</param>
        /// <param name="description">Counter description</param>
        /// <param name="counterType">Type of counter</param>
        public GlobalCounterInfo(String fieldName, String counterName, String description, PerformanceCounterType counterType)
        {
            this.m_FieldName = fieldName;
            this.m_Name = counterName;
            this.m_Description = description;
            this.m_CounterType = counterType;
        }

        /// <summary>
        /// Field to bind to
        /// </summary>
        public String FieldName
        {
            get {return this.m_FieldName;}
        }

        /// <summary>
        /// Name of the performance counter
        /// </summary>
        public String CounterName 
        {
            get {return this.m_Name;}
        }

        /// <summary>
        /// Description of the performance counter
        /// </summary>
        public String Description
        {
            get {return this.m_Description;}
        }

        /// <summary>
        /// Type of the performance counter
        /// </summary>
        public PerformanceCounterType CounterType
        {
            get {return this.m_CounterType;}
        }
    }

    /// <summary>
    /// Registration type for a custom or standard performance counter category.
    /// </summary>
    public class CounterRegistration
    {
        protected String m_CategoryName;
        protected String m_CategoryHelp;
        protected Boolean m_MultiInstances;
        protected GlobalCounterInfo[] m_CounterInfo;
        protected System.Diagnostics.PerformanceCounterInstanceLifetime m_Lifetime = PerformanceCounterInstanceLifetime.Process;
        private static bool fThrowExceptions;
        private static Type _InternalCountersType;

        /// <summary>
        /// Indicates whether the exceptions when attaching counters are thrown or suppressed.
        /// </summary>
        public static Boolean ThrowExceptions
        {
            get { return fThrowExceptions; }
            set { fThrowExceptions = value; }
        }

        /// <summary>
        /// Type of performance counters to use (override), if you don't want to use the default
        /// pre-defined wrapper class ZalriRex.Tools.Diagnostics.PerformanceCounter
        /// </summary>
        public static Type InternalCountersType
        {
            get { return _InternalCountersType; }
            set { _InternalCountersType = value; }
        }

        /// <summary>
        /// Constructor to populate registration information.
        /// </summary>
        /// <param name="categoryName">Name of the performance counter category</param>
        /// <param name="categoryHelp">Description of the performance counter</param>
        /// <param name="multiInstances">True for multi-instances (process lifetimes), otherwise false</param>
        /// <param name="counterInfo">Counter information</param>
        public CounterRegistration(String categoryName, String categoryHelp, Boolean multiInstances, GlobalCounterInfo[] counterInfo)
            : this(categoryName, categoryHelp, multiInstances, counterInfo, null)
        {
        }

        /// <summary>
        /// Constructor to populate registration information.
        /// </summary>
        /// <param name="categoryName">Name of the performance counter category</param>
        /// <param name="categoryHelp">Description of the performance counter</param>
        /// <param name="multiInstances">True for multi-instances (process lifetimes), otherwise false</param>
        /// <param name="counterInfo">Counter information</param>
        /// <param name="staticInstanceName">Instance name (not used)</param>
        public CounterRegistration(String categoryName, String categoryHelp, Boolean multiInstances, GlobalCounterInfo[] counterInfo, string staticInstanceName)
        {
            this.m_CategoryName = categoryName;
            this.m_CategoryHelp = categoryHelp;
            this.m_MultiInstances = multiInstances;
            this.m_CounterInfo = counterInfo;
        }

        /// <summary>
        /// Returns the PerformanceCounterInstaller to register this performance counter category.
        /// </summary>
        public PerformanceCounterInstaller Installer
        {
            get 
            {
                PerformanceCounterInstaller installer = new PerformanceCounterInstaller();
                installer.CategoryHelp = this.m_CategoryHelp;
                installer.CategoryName = this.m_CategoryName;
                installer.CategoryType = this.m_MultiInstances ? PerformanceCounterCategoryType.MultiInstance : PerformanceCounterCategoryType.SingleInstance;
                for(int x=0;x<this.m_CounterInfo.Length;x++)
                { 
                    GlobalCounterInfo counterInfo = this.m_CounterInfo[x];
                    installer.Counters.Add(new CounterCreationData(counterInfo.CounterName, counterInfo.Description, counterInfo.CounterType));
                }

                return installer;
            }
        }

        private PerformanceCounter NewPerformanceCounter(GlobalCounterInfo info, String instanceName)
        {
            PerformanceCounter b = null;
            if (InternalCountersType != null)
            {
                return Activator.CreateInstance(InternalCountersType) as PerformanceCounter;
            }
            else
            {
                b = new PerformanceCounter(new System.Diagnostics.PerformanceCounter());
                b.CategoryName = this.m_CategoryName;
                b.CounterName = info.CounterName;
                b.InstanceLifetime = this.m_MultiInstances ? this.m_Lifetime : PerformanceCounterInstanceLifetime.Global;
                if (instanceName != null) b.InstanceName = instanceName;
                b.ReadOnly = false;

                return b;
            }
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner object. The owner object must
        /// provide fields with the names in the counter name provided to the constructor. The fields
        /// can also be prefixed with the instance name provided to the Bind method.
        /// </summary>
        /// <param name="owner">The object that will have performance counter references attached to it.</param>
        /// <param name="instanceName">The name of the instance to bind to for prefixed fields</param>
        /// <param name="resetValue">True to reset value to zero</param>
        public void Bind(object owner, String instanceName, Boolean resetValue)
        {
            String instance = instanceName;
            PerformanceCounter pcBind = null;
            Type ownerType = owner.GetType();

            if (instance == null) instance = String.Empty;

            for(int x=0;x<this.m_CounterInfo.Length; x++)
            {
                GlobalCounterInfo info = this.m_CounterInfo[x];
                PropertyInfo pi = ownerType.GetProperty(instance + info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (pi != null)
                {
                    pcBind = NewPerformanceCounter(info, instanceName);
                    if (pi.PropertyType == typeof(System.Diagnostics.PerformanceCounter))
                        pi.SetValue(owner, pcBind.BaseCounter, null);
                    else
                        pi.SetValue(owner, pcBind, null);
                }
                else
                {
                    FieldInfo fi = ownerType.GetField(instance + info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (fi != null)
                    {
                        pcBind = NewPerformanceCounter(info, instanceName);
                        if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                            fi.SetValue(owner, pcBind.BaseCounter);
                        else
                            fi.SetValue(owner, pcBind);
                    }
                    else
                    {
                        pi = ownerType.GetProperty(info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                        if (pi != null)
                        {
                            pcBind = NewPerformanceCounter(info, instanceName);
                            if (pi.PropertyType == typeof(System.Diagnostics.PerformanceCounter))
                                pi.SetValue(owner, pcBind.BaseCounter, null);
                            else
                                pi.SetValue(owner, pcBind, null);
                        }
                        else
                        {
                            fi = ownerType.GetField("m_" + instance + info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (fi != null)
                            {
                                pcBind = NewPerformanceCounter(info, instanceName);
                                if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                    fi.SetValue(owner, pcBind.BaseCounter);
                                else
                                    fi.SetValue(owner, pcBind);
                            }
                            else
                            {
                                fi = ownerType.GetField(info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                                if (fi != null)
                                {
                                    pcBind = NewPerformanceCounter(info, instanceName);
                                    if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                        fi.SetValue(owner, pcBind.BaseCounter);
                                    else
                                        fi.SetValue(owner, pcBind);
                                }
                                else
                                {
                                    fi = ownerType.GetField("m_" + info.m_FieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                                    if (fi != null)
                                    {
                                        pcBind = NewPerformanceCounter(info, instanceName);
                                        if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                            fi.SetValue(owner, pcBind.BaseCounter);
                                        else
                                            fi.SetValue(owner, pcBind);
                                    }
                                }
                            }
                        }
                    }
                }

				try
				{
					if ((pcBind != null && resetValue) && !pcBind.ReadOnly) pcBind.RawValue = 0;
				}
                catch
                {
                    if (fThrowExceptions) throw;
                }
            }
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner type. The owner type must
        /// provide static fields with the names in the counter name provided to the constructor. The fields
        /// can also be prefixed with the instance name provided to the Bind method.
        /// </summary>
        /// <param name="ownerType">The type that will have performance counter references attached to it.</param>
        /// <param name="instanceName">The name of the instance to bind to for prefixed fields</param>
        /// <param name="resetValue">True to reset value to zero</param>
        public void Bind(Type ownerType, String instanceName, Boolean resetValue)
        {
            String instance = instanceName;
            PerformanceCounter pcBind = null;

            if (instance == null) instance = String.Empty;

            for(int x=0;x<this.m_CounterInfo.Length; x++)
            {
                try
                {
                    GlobalCounterInfo info = this.m_CounterInfo[x];
                    PropertyInfo pi = ownerType.GetProperty(instance + info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (pi != null)
                    {
                        pcBind = NewPerformanceCounter(info, instanceName);
                        if (pi.PropertyType == typeof(System.Diagnostics.PerformanceCounter))
                            pi.SetValue(null, pcBind.BaseCounter, null);
                        else
                            pi.SetValue(null, pcBind, null);
                    }
                    else
                    {
                        FieldInfo fi = ownerType.GetField(instance + info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        if (fi != null)
                        {
                            pcBind = NewPerformanceCounter(info, instanceName);
                            System.Diagnostics.Trace.WriteLine(fi.Name + " " + fi.FieldType.ToString());
                            if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                fi.SetValue(null, pcBind.BaseCounter);
                            else
                                fi.SetValue(null, pcBind);
                        }
                        else
                        {
                            pi = ownerType.GetProperty(info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                            if (pi != null)
                            {
                                pcBind = NewPerformanceCounter(info, instanceName);
                                if (pi.PropertyType == typeof(System.Diagnostics.PerformanceCounter))
                                    pi.SetValue(null, pcBind.BaseCounter, null);
                                else
                                    pi.SetValue(null, pcBind, null);
                            }
                            else
                            {
                                fi = ownerType.GetField("m_" + instance + info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                                if (fi != null)
                                {
                                    pcBind = NewPerformanceCounter(info, instanceName);
                                    System.Diagnostics.Trace.WriteLine(fi.Name + " " + fi.FieldType.ToString());
                                    if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                        fi.SetValue(null, pcBind.BaseCounter);
                                    else
                                        fi.SetValue(null, pcBind);
                                }
                                else
                                {
                                    fi = ownerType.GetField(info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                                    if (fi != null)
                                    {
                                        pcBind = NewPerformanceCounter(info, instanceName);
                                        System.Diagnostics.Trace.WriteLine(fi.Name + " " + fi.FieldType.ToString());
                                        if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                            fi.SetValue(null, pcBind.BaseCounter);
                                        else
                                            fi.SetValue(null, pcBind);
                                    }
                                    else
                                    {
                                        fi = ownerType.GetField("m_" + info.m_FieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                                        if (fi != null)
                                        {
                                            pcBind = NewPerformanceCounter(info, instanceName);
                                            System.Diagnostics.Trace.WriteLine(fi.Name + " " + fi.FieldType.ToString());
                                            if (fi.FieldType == typeof(System.Diagnostics.PerformanceCounter))
                                                fi.SetValue(null, pcBind.BaseCounter);
                                            else
                                                fi.SetValue(null, pcBind);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    if (fThrowExceptions) throw;
                }

				try
				{
					if ((pcBind != null && resetValue) && !pcBind.ReadOnly) pcBind.RawValue = 0;
				}
                catch
                {
                    if (fThrowExceptions) throw;
                }
            }
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner object. The owner object must
        /// provide fields with the names in the counter name provided to the constructor. The fields
        /// can also be prefixed with the instance name provided to the Bind method.
        /// </summary>
        /// <param name="owner">The object that will have performance counter references attached to it.</param>
        /// <param name="instanceName">The name of the instance to bind to for prefixed fields</param>
        public void Bind(object owner, String instanceName)
        {
            this.Bind(owner, instanceName, false);
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner object. The owner object must
        /// provide fields with the names in the counter name provided to the constructor.
        /// </summary>
        /// <param name="owner">The object that will have performance counter references attached to it.</param>
        public void Bind(Object owner)
        {
            this.Bind(owner, null, false);
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner object. The owner object must
        /// provide fields with the names in the counter name provided to the constructor.
        /// </summary>
        /// <param name="owner">The object that will have performance counter references attached to it.</param>
        /// <param name="resetValue">True to reset value to zero</param>
        public void Bind(object owner, Boolean resetValue)
        {
            this.Bind(owner, null, resetValue);
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner type. The owner type must
        /// provide static fields with the names in the counter name provided to the constructor. The fields
        /// can also be prefixed with the instance name provided to the Bind method.
        /// </summary>
        /// <param name="ownerType">The type that will have performance counter references attached to it.</param>
        /// <param name="instanceName">The name of the instance to bind to for prefixed fields</param>
        public void Bind(Type ownerType, String instanceName)
        {
            this.Bind(ownerType, instanceName, false);
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner type. The owner type must
        /// provide static fields with the names in the counter name provided to the constructor.
        /// </summary>
        /// <param name="ownerType">The type that will have performance counter references attached to it.</param>
        public void Bind(Type ownerType)
        {
            this.Bind(ownerType, null, false);
        }

        /// <summary>
        /// Binds the instances in the registered category to the owner type. The owner type must
        /// provide static fields with the names in the counter name provided to the constructor.
        /// </summary>
        /// <param name="ownerType">The type that will have performance counter references attached to it.</param>
        /// <param name="resetValue">True to reset value to zero</param>
        public void Bind(Type ownerType, Boolean resetValue)
        {
            this.Bind(ownerType, null, resetValue);
        }
    }
}
