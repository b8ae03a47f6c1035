/*
 * Two modes: NORMAL is 0, the default value, and THROTTLED is 1.
 */
namespace SocialMediaElements.Enums
{
    public enum EThrottleMode
    {
        NORMAL,
        THROTTLED
    }
}
