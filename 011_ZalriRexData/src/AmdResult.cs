/*
 * Numbers the result of telling a machine from a human; zero, the default, is Unsure.
 */
namespace ZalriRex.Data
{
    //Int32
    public enum AmdResult
    {
        Unsure = 0,
        Machine = 1,
        Human = 2,
    }
}
