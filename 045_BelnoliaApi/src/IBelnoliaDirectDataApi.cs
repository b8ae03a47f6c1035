/*
 * Declares the direct-data contract: per-campaign source, schema and qualification lookups, plus
 * record get, update, create and search. CreateDataRecord returns the new record's internal id
 * through an out parameter.
 */
using Belnolia.Api.Admin.Models;

namespace Belnolia.Api
{
    public interface IBelnoliaDirectDataApi
    {
        DirectDataSourcesDefinition GetDataSources();
        DirectDataSchemaDefinition GetDataSchema(string campaignId);
        DirectDataQualificationsDefinition GetQualifications(string campaignId);

        object GetDataRecord(string campaignId, string internalId);
        object UpdateDataRecord(string campaignId, string internalId, object data);
        object CreateDataRecord(string campaignId, out string internalId, object data);
        object SearchDataRecord(string campaignId, object filter, string[] columns = null);
    }
}
