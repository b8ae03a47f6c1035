using System.Text.RegularExpressions;
using ZalriRex.ApplicationServer;

namespace ZalriRex.SipServer
{
    /// <summary>
    /// The station validator of sip.config's default <c>dynamicagentstationvalidator</c>: a
    /// station an agent takes dynamically is valid when it matches the
    /// <c>dynamicagentstationvalidationrule</c> setting (every station when the rule is empty).
    /// </summary>
    public class DefaultAgentStationValidator : IAgentStationValidator
    {
        private Regex m_Rule;

        public void Init(ICtiSettings settings)
        {
            m_Rule = settings == null ? null : settings.DynamicAgentStationValidationRule;
        }

        public bool Validate(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return false;
            return m_Rule == null || m_Rule.IsMatch(phone);
        }
    }
}
