/*
 * Declares the contract for an admin editor plugin and the access rights. Each RightAction ordinal
 * is the bit position of its RightPropertes flag, so rights combine with bitwise OR.
 */
using System;
using Belnolia.Client;

namespace ZalriRex.Admin
{
	public interface IAdminPlugin
	{
		string		PluginName			{get;}
		string		ObjectId			{get;set;}
		AdminAccess	AdminAccess			{get;set;}
		string		EditorParams		{get;set;}
		System.Threading.WaitCallback	SaveCallback
		{
			get;
		}
		string		Result				{get;}
	}

	[System.Flags]
	public enum RightPropertes
	{
		None	= 0,
		/// <summary>
		/// For example, Read is 1 &lt;&lt; 1 = 2 and Write is 1 &lt;&lt; 2 = 4, so Read | Write is
		/// 6.
		/// </summary>
		List	= 1 << (int)RightAction.List,
		Read	= 1 << (int)RightAction.Read,
		Write	= 1 << (int)RightAction.Write,
		Create	= 1 << (int)RightAction.Create,
		Delete	= 1 << (int)RightAction.Delete,
		Power	= 1 << (int)RightAction.Power,
		/// <summary>
		/// Full is its own bit, 64, not the union of the other six (63), so 63 does not include
		/// Full.
		/// </summary>
		Full	= 1 << (int)RightAction.Full
	}

	/// <summary>
	/// Renumbering these ordinals changes the RightPropertes bits. An ordinal of 32 or more would
	/// wrap, because C# masks an int shift count to its low five bits.
	/// </summary>
	public enum RightAction
	{
		List = 0,
		Read = 1,
		Write = 2,
		Create = 3,
		Delete = 4,
		Power = 5,
		Full = 6
	}
}
