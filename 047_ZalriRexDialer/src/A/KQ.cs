namespace A
{
    /// <summary>
    /// The lookup of the dialer's hidden string table. The table is not in the tree and hidden
    /// strings are not decoded: the lookup hands back the id it was given.
    /// </summary>
    internal static class KQ
    {
        internal static string A(int id)
        {
            return id.ToString();
        }
    }
}
