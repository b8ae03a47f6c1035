namespace A
{
    /// <summary>
    /// The lookup of the hidden string table that Licensing reads its registry names through. The
    /// table is not in the tree and is not decoded: the lookup hands back the id it is given.
    /// </summary>
    internal static class IB
    {
        internal static string A(int id)
        {
            return id.ToString();
        }
    }
}
