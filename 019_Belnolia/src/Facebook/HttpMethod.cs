namespace Facebook
{
    /// <summary>
    /// Describes the http method used.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Value order sets the underlying numbers 0, 1 and 2.
        /// </summary>
        Get,
        Post,
        Delete
    }
}
