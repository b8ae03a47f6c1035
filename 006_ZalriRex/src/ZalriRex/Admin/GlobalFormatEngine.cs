/*
 * Treats itself and the neutral engine as interchangeable, so strings pass between them unchanged.
 * For any other engine it acts as the common go-between: it asks that engine whether it can
 * convert from or to this shared instance and, if so, hands the work to that engine's ConvertFrom
 * or ConvertTo. Otherwise the result is null.
 */
namespace ZalriRex.Admin
{
	public class GlobalFormatEngine : INumberFormatEngine
	{
		private static GlobalFormatEngine m_Engine = new GlobalFormatEngine();
		public static GlobalFormatEngine Engine
		{
			get { return m_Engine; }
		}

		public GlobalFormatEngine()
		{
		}

		#region INumberFormatEngine Members

		public bool CanConvertTo(INumberFormatEngine format)
		{
			return format is GlobalFormatEngine || 
				   format is NeutralFormatEngine || 
				   format.CanConvertFrom(Engine);
		}

		public bool CanConvertFrom(INumberFormatEngine format)
		{
			return format is GlobalFormatEngine || 
				   format is NeutralFormatEngine || 
				   format.CanConvertTo(Engine);
		}

		public string ConvertTo(string phone, INumberFormatEngine format)
		{
			if (format is GlobalFormatEngine ||
				format is NeutralFormatEngine)
				return phone;
			else if (format.CanConvertFrom(Engine))
				return format.ConvertFrom(ConvertTo(phone, Engine), Engine);
			else
				return null;
		}

		public string ConvertFrom(string phone, INumberFormatEngine format)
		{
			if (format is GlobalFormatEngine ||
				format is NeutralFormatEngine)
				return phone;
			else if (format.CanConvertTo(Engine))
				return ConvertFrom(format.ConvertTo(phone, Engine), Engine);
			else
				return null;
		}

		public string Description
		{
			get { return "Global"; }
		}

		#endregion
	}
}
