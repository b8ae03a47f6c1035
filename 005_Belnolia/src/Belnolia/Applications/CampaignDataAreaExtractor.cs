/*
 * Derives an area code for a campaign from its telephone-number fields. Init must be called first
 * to set the campaign. GetDependencies lists the names of the telephone fields for the Belgium and
 * France formats. ExtractArea then receives their values and builds a code from the first usable
 * one.
 */
using ZalriRex.Admin;
using System.Collections.Generic;

namespace Belnolia.Applications
{
    public class CampaignDataAreaExtractor : ICampaignDataAreaExtractor
    {
        private Campaign m_Campaign;


        public CampaignDataAreaExtractor()
        {
        }

        public void Init(Campaign camp)
        {
            m_Campaign = camp;
        }

        public string ExtractArea(object[] depencyValues)
        {
            // Only these two formats produce a code, and every other format returns null.
            if (m_Campaign.NumberFormat == "Belgium+++++++++++++++++++++++++" || m_Campaign.NumberFormat == "France++++++++++++++++++++++++++")
            {
                foreach (string telNr in depencyValues)
                {
                    if (!string.IsNullOrEmpty(telNr) && telNr.Length >= 2)
                        return m_Campaign.NumberFormat.Substring(0, 2).ToUpper() + telNr.Substring(0, 2);
                }
            }
            return null;
        }

        public string[] GetDependencies()
        {
            // A missing campaign, format or field list returns null. A non-Neutral format other
            // than these two, with fields present, yields an empty array.
            if (m_Campaign == null || m_Campaign.NumberFormat == null || m_Campaign.NumberFormat == "Neutral+++++++++++++++++++++++++")
                return null;
            if (m_Campaign.DataFieldsConfiguration == null || m_Campaign.DataFieldsConfiguration.Fields.Count == 0)
                return null;
            var ret = new List<string>();

            if (m_Campaign.NumberFormat == "Belgium+++++++++++++++++++++++++" || m_Campaign.NumberFormat == "France++++++++++++++++++++++++++")
            {
                foreach (var fieldConfig in m_Campaign.DataFieldsConfiguration.Fields)
                {
                    if (fieldConfig.FieldMeaning == FieldMeanings.TelNr)
                        ret.Add(fieldConfig.Name);
                }
            }
            return ret.ToArray();
        }
    }
}
