/*
 * Adds PopulateSupActions, which takes a caller's list of action strings for a supervised object
 * and returns a bool.
 */
using System.Collections.Generic;
using ZalriRex;

namespace Belnolia.Applications.AgentExtensions
{
    public interface IExtensionFunction3 : IExtensionFunction2
    {
         bool PopulateSupActions(string requestor,string objectId,SupervisionCategory objectType, List<string> actions);
    }
}
