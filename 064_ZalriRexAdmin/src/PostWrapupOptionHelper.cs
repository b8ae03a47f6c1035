namespace ZalriRex.Admin
{
	/// <summary>
	/// Encodes allowed options in the low 16 bits and denied options in the high 16 bits.
	/// </summary>
	public static class PostWrapupOptionHelper
	{
		/// <summary>
		/// Bits set in both halves count as denied. Example: val 0x00030005 has allows 5 and denies
		/// 3, which yields 5 &amp; ~3 = 4.
		/// </summary>
		public static PostWrapupOption AllowedOptions(int val)
		{
			int permissionAllows=val & 0xffff;
			int permissionDenies=val >> 16 ; // We use this trick to favor denies (if both are set to true).
			return (PostWrapupOption)(permissionAllows & ~permissionDenies);
		}

		public static PostWrapupOption DeniedOptions(int val)
		{
			return (PostWrapupOption)(val >> 16);
		}

		public static int ComputeEncodedForm(PostWrapupOption allowed,PostWrapupOption denied)
		{
			// Denied goes to the high half. Allowed must fit in 16 bits, or the addition carries
			// into the denied bits. Example: allowed 1 and denied 2 give 0x00020001.
			return (((int)denied) << 16)+((int)allowed);
		}

		public static int ComputeEncodedForm(int initialValue,PostWrapupOption toAllow,PostWrapupOption toDeny)
		{
			// Granting toAllow also lifts those bits from the existing denies, while toDeny is
			// added to them. Existing allows are kept after filtering out denied bits.
			return ((((int)toDeny) | (((int)DeniedOptions(initialValue)) & ~((int)toAllow))) << 16)+(((int)toAllow) | ((int)AllowedOptions(initialValue)));
		}

		public static int ComputeEncodedForm(int initialValue,PostWrapupOption toInherit)
		{
			// Clears the toInherit bits in both halves, leaving those options neither allowed nor
			// denied.
			return ((((int)DeniedOptions(initialValue)) & ~((int)toInherit)) << 16)+((((int)AllowedOptions(initialValue)) & ~((int)toInherit)));
		}
	}
}
