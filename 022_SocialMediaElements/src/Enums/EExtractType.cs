/*
 * Two values with implicit numbering: POST is 0 and COMMENT is 1.
 */
namespace SocialMediaElements.Enums
{
    public enum EExtractType
    {
        POST,
        COMMENT
    }
}
