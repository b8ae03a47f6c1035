namespace SocialMediaElements
{
    /// <summary>
    /// Facebook page.
    /// </summary>
    public class Page
    {
        /// <summary>
        /// All three values are fixed at construction because the setters are private. A new Page
        /// is needed when the page access token changes.
        /// </summary>
        string _pageAccessToken;
        string _id;
        string _name;

        /// <summary>
        /// Constructor for page.
        /// </summary>
        /// <param name="setId">Facebook Id for page.</param>
        /// <param name="setName">Name of page.</param>
        /// <param name="setPageAccessToken">Token for accessing the graph api on behalf of the page.</param>
        public Page(string setId, string setName, string setPageAccessToken)
        {
            // Values are stored as given, with no check for null or empty.
            Id = setId;
            Name = setName;
            PageAccessToken = setPageAccessToken;
        }

        /// <summary>
        /// The page access token for this page.
        /// </summary>
        public string PageAccessToken
        {
            get { return _pageAccessToken; }
            private set { _pageAccessToken = value; }
        }

        /// <summary>
        /// The Facebook Id for this page.
        /// </summary>
        public string Id
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        /// The name of this page.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }
    }
}
