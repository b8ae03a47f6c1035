/*
 * Registers a type factory under the key "IxlaVelApp" when the add-on loads and removes it when
 * the add-on stops. The factory turns an activation array into an IxlaVelHttpApplication built
 * from a domain and HTTP domain settings. The settings path is stored in OnLoad and given a
 * default in OnStart. FieldHelper is a read-only holder that describes a field either as a direct
 * property reference or as a value computed from related helpers through a delegate.
 */
using System;
using System.IO;
using System.Reflection;


namespace ZalriRex.ApplicationServer
{
    public class IxlaVelAddon : IApplicationServerAddOn
    {
        /// <summary>
        /// Read once per type from the app domain data slot "Monitoring". It stays null when the
        /// slot holds no value or an object of another type, because `as` yields null and the empty
        /// catch swallows any exception.
        /// </summary>
        static ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring;
        string m_SettingsFile;

        static IxlaVelAddon()
        {
            try
            {
                Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as ZalriRex.ApplicationServer.Diagnostics.IMonitoring;
            }
            catch { }
        }

        public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
        {
            // This key must match the one passed to UnregisterTypeFactory in OnStop, or the
            // factory stays registered after stopping.
            mainApplication.RegisterTypeFactory("IxlaVelApp", new IxlaVelTypeFactory());
            m_SettingsFile = settings;
        }

        public void OnStart(IApplicationServer mainApplication)
        {
            if (m_SettingsFile == null)
            {
                // When no settings path was given at load, this falls back to ixlavel.config next
                // to the entry assembly. OnLoad runs first, so a path passed in there is kept.
                m_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ixlavel.config");
            }
        }

        public void OnStop(IApplicationServer mainApplication)
        {
            // Only the factory registration is undone here; m_SettingsFile keeps its value.
            mainApplication.UnregisterTypeFactory("IxlaVelApp");
        }
    }

    public class IxlaVelTypeFactory : IApplicationServerTypeFactory
    {
        public Type GetRealType()
        {
            return typeof(IxlaVelHttpApplication);
        }

        public object CreateInstance(object[] activationData)
        {
            // The array must have at least two elements, or this throws IndexOutOfRangeException.
            // An element of the wrong type does not throw here: `as` turns it into null before the
            // constructor call.
            return new IxlaVelHttpApplication(activationData[0] as IDomain, activationData[1] as Configuration.HttpDomainSettings);
        }
    }


    public class FieldHelper
    {
        private string m_Path;
        private Type m_Type;
        private int m_Index;
        private PropertyInfo m_PropertyInfo;
        private Belnolia.Api.Supervision.Models.ConversionHelperAttribute m_ConversionHelperAttribute;
        private FieldHelper[] m_Fields;
        private ComputeDelegate m_ComputeDelegate;
        private bool m_Positive;

        /// <summary>
        /// Builds a direct-field helper with positive defaulting to true.
        /// </summary>
        public FieldHelper(string path, Type type, int index, PropertyInfo pinfo, Belnolia.Api.Supervision.Models.ConversionHelperAttribute conversionAttribute)
            : this(path, type, index, pinfo, conversionAttribute, true)
        {
        }

        public FieldHelper(string path, Type type, int index, PropertyInfo pinfo, Belnolia.Api.Supervision.Models.ConversionHelperAttribute conversionAttribute, bool positive)
        {
            m_Path = path;
            m_Type = type;
            m_Index = index;
            m_PropertyInfo = pinfo;
            m_ConversionHelperAttribute = conversionAttribute;
            m_Positive = positive;
        }

        /// <summary>
        /// Builds a computed-field helper. Index stays 0, PropertyInfo and the conversion attribute
        /// stay null, and m_Positive keeps its default of false.
        /// </summary>
        public FieldHelper(string path, Type type, FieldHelper[] related, ComputeDelegate compute)
        {
            m_Path = path;
            m_Type = type;
            m_Fields = related;
            m_ComputeDelegate = compute;
        }

        public string Path
        {
            get
            {
                return m_Path;
            }
        }

        public Type Type
        {
            get
            {
                return m_Type;
            }
        }

        public int Index
        {
            get
            {
                return m_Index;
            }
        }

        public PropertyInfo PropertyInfo
        {
            get
            {
                return m_PropertyInfo;
            }
        }

        public Belnolia.Api.Supervision.Models.ConversionHelperAttribute ConversionHelperAttribute
        {
            get
            {
                return m_ConversionHelperAttribute;
            }
        }

        public FieldHelper[] Fields
        {
            get
            {
                return m_Fields;
            }
        }

        public ComputeDelegate ComputeDelegate
        {
            get
            {
                return m_ComputeDelegate;
            }
        }

        /// <summary>
        /// Only the six-argument constructor sets this flag, so helpers built by the computed-field
        /// constructor report false.
        /// </summary>
        public bool IsPositive
        {
            get
            {
                return m_Positive;
            }
        }
    }
}
