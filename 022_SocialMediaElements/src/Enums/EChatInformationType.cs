/*
 * Four chat information kinds, numbered 0 to 3, with RECEIVED first.
 */
namespace SocialMediaElements.Enums
{
    public enum EChatInformationType
    {
        RECEIVED = 0,
        SENT,
        STATUSCHANGED,
        LOGGEDIN
    }
}
