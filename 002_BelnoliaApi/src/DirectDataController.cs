/*
 * Exposes the direct-data service over HTTP under the directdata prefix: listing data sources,
 * reading a campaign's column schema and qualifications, searching records, and reading, creating
 * and updating single records. Every action first calls Prepare, which fetches the
 * IBelnoliaDirectDataApi from the ApiApplication stored in the HTTP configuration properties and
 * keeps it in a field; if that fails, the action answers BadRequest. Each action then passes its
 * route values and body to one service call and shapes the result. Null lookups become NotFound,
 * schema and qualification rows are projected into anonymous objects, and record creation answers
 * Created with the new record's address.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Http;
using static Belnolia.Api.DirectDataQualificationsDefinition;
using static Belnolia.Api.DirectDataSchemaDefinition;
using static Belnolia.Api.DirectDataSourcesDefinition;


namespace Belnolia.Api
{
    [Version(2016, 230)]
    [RoutePrefix("directdata")]
    [BelnoliaAuthorize(ApiKeys = "directData")]
    public class DirectDataController : ApiController, IApiInterface
    {
        /// <summary>
        /// Service handle; it stays null until Prepare succeeds, so a failed lookup is tried again
        /// on the next call to Prepare.
        /// </summary>
        IBelnoliaDirectDataApi m_BelnoliaContextDataApi;

        /// <summary>
        /// Returns false when the service cannot be obtained. Any exception from the lookup,
        /// including the one raised when the ApiApplication property is missing and app is null, is
        /// logged under the controller's type name and swallowed.
        /// </summary>
        private bool Prepare()
        {
            ApiApplication app = Configuration.Properties["ApiApplication"] as ApiApplication;

            if (m_BelnoliaContextDataApi == null)
            {

                try
                {

                    m_BelnoliaContextDataApi = app.ApiManager.DirectDataApi;
                }
                catch (Exception ex)
                {
                    ApiAddOn.Monitoring.Log(ex, this.GetType().Name);
                    return false;
                }
            }

            return true;
        }


        [Route("")]
        public IHttpActionResult Get()
        {
            if (!Prepare())
                return BadRequest();

            var sources = m_BelnoliaContextDataApi.GetDataSources();

            return Ok(from r in sources.Sources
                      select new
                      {
                          campaignid = r.CampaignId,
                          description = r.Description
                      });
        }

        [Route("{campaignId}")]
        public IHttpActionResult Get(string campaignId)
        {
            if (!Prepare())
                return BadRequest();

            var definition = m_BelnoliaContextDataApi.GetDataSchema(campaignId);
            if (definition == null)
                return NotFound();

            // A negative MaxLength is reported as 2000000, so -1 becomes 2000000, while other
            // lengths pass through unchanged; IsNullable is turned into the strings YES or NO.
            return Ok(from r in definition.Columns select new
            {
                columnName = r.ColumnName,
                datatType = r.DataType,
                isNullable = r.IsNullable ? "YES" : "NO",
                maxLength = r.MaxLength < 0 ? 2000000 : r.MaxLength,
                defaultValue = r.DefaultValue

            });
        }

        [Route("")]
        public IHttpActionResult Post([FromBody] QueryFilterModel query)
        {
            if (!Prepare())
                return BadRequest();

            // The body's campaignId, filter and columns go straight to the search, and the search
            // result is returned without reshaping.
            return Ok(m_BelnoliaContextDataApi.SearchDataRecord(query.campaignId, query.filter, query.columns));
        }

        /// <summary>
        /// Attribute routing ranks the literal qualifications segment above the {internalId}
        /// parameter, so this route, rather than Get(campaignId, internalId), handles that path.
        /// </summary>
        [Route("{campaignId}/qualifications")]
        public IHttpActionResult GetQualifications(string campaignId)
        {
            if (!Prepare())
                return BadRequest();

            var definition = m_BelnoliaContextDataApi.GetQualifications(campaignId);
            if (definition == null)
                return NotFound();

            return Ok(from q in definition.Qualifications
                      select new
                      {
                          id = q.QualificationId,
                          parentid = q.ParentId,
                          description = q.Description,
                          positive = q.Positive,
                          argued = q.Argued
                      });
        }


        [Route("{campaignId}/{internalId}")]
        public IHttpActionResult Get(string campaignId, string internalId)
        {
            if (!Prepare())
                return BadRequest();

            var data = m_BelnoliaContextDataApi.GetDataRecord(campaignId, internalId);

            if (data == null)
                return NotFound();

            return Ok(data);
        }


        /// <summary>
        /// POST, PUT and PATCH on a record all make the same UpdateDataRecord call, so partial and
        /// full updates are handled alike.
        /// </summary>
        [Route("{campaignId}/{internalId}")]
        public IHttpActionResult Post(string campaignId, string internalId, [FromBody] ExpandoObject data)
        {
            if (!Prepare())
                return BadRequest();

            return Ok(m_BelnoliaContextDataApi.UpdateDataRecord(campaignId, internalId, data));
        }

        [Route("{campaignId}/{internalId}")]
        public IHttpActionResult Put(string campaignId, string internalId, [FromBody] ExpandoObject data)
        {
            if (!Prepare())
                return BadRequest();

            return Ok(m_BelnoliaContextDataApi.UpdateDataRecord(campaignId, internalId, data));
        }

        [Route("{campaignId}/{internalId}")]
        public IHttpActionResult Patch(string campaignId, string internalId, [FromBody] ExpandoObject data)
        {
            if (!Prepare())
                return BadRequest();

            return Ok(m_BelnoliaContextDataApi.UpdateDataRecord(campaignId, internalId, data));
        }

        [Route("{campaignId}")]
        public IHttpActionResult Post(string campaignId, [FromBody] ExpandoObject data)
        {
            if (!Prepare())
                return BadRequest();

            // CreateDataRecord hands back the new record's identifier through the out parameter.
            var result = m_BelnoliaContextDataApi.CreateDataRecord(campaignId, out string internalId, data);

            // A trailing slash is added before internalId is resolved as a relative URI. Without
            // it, resolving 42 against /directdata/c1 would replace c1 and give /directdata/42
            // instead of /directdata/c1/42.
            return Created(new Uri((Request.RequestUri.AbsolutePath.EndsWith("/") ? Request.RequestUri : new Uri(Request.RequestUri, Request.RequestUri.AbsolutePath + "/")), internalId), result);
        }

    }

    /// <summary>
    /// Request body for the search action; its three fields map one to one onto the
    /// SearchDataRecord arguments.
    /// </summary>
    [Serializable]
    public class QueryFilterModel
    {
        [DataMember]
        public string campaignId;
        [DataMember]
        public ExpandoObject filter;
        [DataMember]
        public string[] columns;
    }

}
