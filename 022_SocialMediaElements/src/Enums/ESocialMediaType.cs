/*
 * FACEBOOK through GOOGLETALK are numbered 1 to 5, and DEFAULT is 0, the value of any unset field
 * of this type.
 */
using System.Runtime.Serialization;

namespace SocialMediaElements.Enums
{
    [DataContract]
    public enum ESocialMediaType
    {
        FACEBOOK = 1,
        FACEBOOKCHAT,
        LINKEDIN,
        TWITTER,
        GOOGLETALK,
        DEFAULT = 0
    }
}
