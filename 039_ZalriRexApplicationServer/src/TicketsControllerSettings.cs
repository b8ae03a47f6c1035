/*
 * Supplies fixed plugin settings: the Id "ticketing" and the assembly-qualified name of the
 * plugin's HTTP application type.
 */
namespace ZalriRex.ApplicationServer
{
	public class TicketsControllerSettings : HttpApplicationCommonSettings
	{
		#region Public Methods
		public override string GetPluginType()
		{
			// Format: full type name, comma, assembly name.
			return "ZalriRex.ApplicationServer.TicketsControllerHttpApplication, TicketsController";
		}
		#endregion Public Methods

		#region Constructors and Destructors
		public TicketsControllerSettings()
		{
			Id = "ticketing";
		}
		#endregion Constructors and Destructors
	}
}
