namespace ZalriRex.Admin
{
	using System;

	/// <summary>
	/// The information of a supervised object that a view restriction covers (ViewRestriction.InformationLevel,
	/// flags): its real-time state, history, production and remarks; Off names no information (the object
	/// itself), All every kind. The names are those of the supervision data keys ("@@RealTime" gives RealTime).
	/// </summary>
	[Flags]
	public enum RestrictionInformationLevel
	{
		Off = 0,
		RealTime = 1,
		History = 2,
		Production = 4,
		Remark = 8,
		All = RealTime | History | Production | Remark,
	}
}
