/*
 * An identity engine: it reports that it can convert to and from any engine and returns the string
 * unchanged in both directions, ignoring which engine is named, and the global engine treats it as
 * equal to itself.
 */
namespace ZalriRex.Admin
{
	public class NeutralFormatEngine : INumberFormatEngine
	{
		private static NeutralFormatEngine m_Engine = new NeutralFormatEngine();
		public static NeutralFormatEngine Engine
		{
			get { return m_Engine; }
		}

		public NeutralFormatEngine()
		{
		}

		#region INumberFormatEngine Members

		public bool CanConvertTo(INumberFormatEngine format)
		{
			return true;
		}

		public bool CanConvertFrom(INumberFormatEngine format)
		{
			return true;
		}

		public string ConvertTo(string phone, INumberFormatEngine format)
		{
			return phone;
		}

		public string ConvertFrom(string phone, INumberFormatEngine format)
		{
			return phone;
		}

		public string Description
		{
			get { return "Neutral"; }
		}

		#endregion
	}
}
