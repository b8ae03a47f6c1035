/*
 * Builds HttpApplication instances from an untyped activation array, and defines three
 * serializable types based on Belnolia.Api definition classes. The factory reports HttpApplication
 * as its real type and reads the domain from index 0 and the settings from index 1. The three
 * definition types add no members. Their internal constructors pass their arguments straight to
 * the base class, so only this assembly can create them.
 */
using System;
using System.Collections.Generic;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;

namespace ZalriRex.ContextData
{
    public class ContextDataTypeFactory : ZalriRex.ApplicationServer.IApplicationServerTypeFactory
    {
        public ContextDataTypeFactory() { }

        public Type GetRealType() => typeof(HttpApplication);

        public object CreateInstance(object[] activationData)
        {
            // The "as" casts give null instead of throwing when an element has the wrong type, so
            // a mismatched entry reaches the HttpApplication constructor as null. An array with
            // fewer than two elements throws IndexOutOfRangeException.
            return new HttpApplication(
                activationData[0] as ZalriRex.ApplicationServer.IDomain,
                activationData[1] as ZalriRex.ApplicationServer.Configuration.HttpDomainSettings);
        }
    }

    [Serializable()]
    public class DirectDataSourcesDefinition : Belnolia.Api.DirectDataSourcesDefinition
    {
        internal DirectDataSourcesDefinition(IEnumerable<Belnolia.Api.DirectDataSourcesDefinition.DirectDataSourceDefinition> columns)
            : base(columns)
        { }
    }

    [Serializable()]
    public class DirectDataSchemaDefinition : Belnolia.Api.DirectDataSchemaDefinition
    {
        internal DirectDataSchemaDefinition(string tableName, IEnumerable<Belnolia.Api.DirectDataSchemaDefinition.DirectDataColumnDefinition> columns)
            : base(tableName, columns)
        { }
    }

    [Serializable()]
    public class DirectDataQualificationsDefinition : Belnolia.Api.DirectDataQualificationsDefinition
    {
        internal DirectDataQualificationsDefinition(string tableName, IEnumerable<Belnolia.Api.DirectDataQualificationsDefinition.DirectDataQualificationDefinition> qualifications)
            : base(tableName, qualifications)
        { }
    }
}
