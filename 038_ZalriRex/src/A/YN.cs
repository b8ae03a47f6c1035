namespace A
{
    /// <summary>
    /// The lookup of the hidden strings of the state machines (A.YN.A(n)). The strings are encrypted in
    /// a table that is not in the tree; they are not decoded: the lookup hands back the id it was given.
    /// </summary>
    internal static class YN
    {
        internal static string A(int id)
        {
            return id.ToString();
        }
    }
}
