namespace Belnolia.Client.Reporting.ReportExecution2005
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[System.Diagnostics.DebuggerStepThrough]
	[System.ServiceModel.MessageContract(WrapperName = "GetExecutionInfo2", WrapperNamespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices", IsWrapped = true)]
	public class GetExecutionInfo2Request
	{
		[System.ServiceModel.MessageHeader(Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
		public ExecutionHeader ExecutionHeader;

		[System.ServiceModel.MessageHeader(Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
		public TrustedUserHeader TrustedUserHeader;

		public GetExecutionInfo2Request()
		{
		}

		public GetExecutionInfo2Request(ExecutionHeader ExecutionHeader, TrustedUserHeader TrustedUserHeader)
		{
			this.ExecutionHeader	= ExecutionHeader;
			this.TrustedUserHeader	= TrustedUserHeader;
		}
	}
}
