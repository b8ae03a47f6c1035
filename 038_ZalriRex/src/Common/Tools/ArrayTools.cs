namespace Common.Tools
{
    public static class ArrayTools
    {
        /// <summary>A new array: the first array's items, then the second's.</summary>
        public static T[] AddArrayToArray<T>(T[] first, T[] second)
        {
            T[] result = new T[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }
    }
}
