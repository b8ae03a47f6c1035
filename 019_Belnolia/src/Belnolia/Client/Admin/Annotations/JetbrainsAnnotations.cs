/*
 * Bit-flag enums describing which targets and kinds of implicit use apply, where combined members
 * are OR-ed from the single-bit values.
 */
namespace Belnolia.Client.Admin.Annotations
{
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        DEFAULT = ITSELF,
        ITSELF = 1,
        MEMBERS = 2,
        WITH_MEMBERS = ITSELF | MEMBERS
    }

    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 7 (1|2|4), so only the no-fixed-constructor-signature bit 8 is left out.
        /// </summary>
        DEFAULT = ACCESS | ASSIGN | INSTANTIATED_WITH_FIXED_CONSTRUCTOR_SIGNATURE,
        ACCESS = 1,
        ASSIGN = 2,
        INSTANTIATED_WITH_FIXED_CONSTRUCTOR_SIGNATURE = 4,
        INSTANTIATED_NO_FIXED_CONSTRUCTOR_SIGNATURE = 8
    }
   
}
