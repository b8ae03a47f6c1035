/*
 * A serializable list of data source entries, each naming a campaign, a database and a table.
 * Derived types fill it once through the protected constructor, and Sources returns that same
 * list.
 */
using System;
using System.Collections.Generic;

namespace Belnolia.Api
{
    [Serializable]
    public class DirectDataSourcesDefinition
    {
        private DirectDataSourcesDefinition()
        {            
        }

        protected DirectDataSourcesDefinition(IEnumerable<DirectDataSourceDefinition> sources)
        {
            // Copies the input, so the caller's collection can change afterwards without affecting
            // Sources. Null input throws ArgumentNullException.
            m_Sources = new List<DirectDataSourceDefinition>(sources);
        }

        public IEnumerable<DirectDataSourceDefinition> Sources
        {
            get
            {
                return m_Sources;
            }
        }

        [Serializable]
        public class DirectDataSourceDefinition
        {
            public string CampaignId { get; set; }
            public string DatabaseName { get; set; }
            public string TableName { get; set; }
            public string Description { get; set; }
        }

        private List<DirectDataSourceDefinition> m_Sources;
    }
}
