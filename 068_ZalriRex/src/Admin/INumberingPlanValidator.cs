/*
 * Declares a contract with a string Trace event and four operations keyed by domain, each taking a
 * session, a carrier or both, and returning strings or string pairs.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ZalriRex.Admin
{
    public interface INumberingPlanValidator
    {
        event EventHandler<string> Trace;

        /// <summary>
        /// Only this operation takes both a session and a carrier.
        /// </summary>
        IEnumerable<string> CheckNumbers(string domain, string session, string carrier, IEnumerable<string> numbers);
        IEnumerable<string> AssignNumbers(string domain, string carrier, IEnumerable<string> numbers);

        IEnumerable<Tuple<string, string>> ClearReservations(string domain, string session);
        IEnumerable<Tuple<string, string>> ClearNumbers(string domain, string carrier, IEnumerable<string> numbers);
    }
}
