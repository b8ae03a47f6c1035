namespace SocialMediaElements
{
    /// <summary>
    /// OauthTokens needed to be able to authenticate correctly
    /// </summary>
    public class OauthTokens
    {
        #region Fields
        string _consumerKey;
        string _consumerSecret;
        string _accessToken;
        string _accessTokenSecret;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor for OauthTokens
        /// </summary>
        /// <param name="setAccessToken">Oauth AccessToken</param>
        /// <param name="setAccessTokenSecret">Oauth AccessTokenSecret</param>
        /// <param name="setConsumerKey">Oauth ConsumerKey</param>
        /// <param name="setConsumerSecret">Oauth ConsumerSecret</param>
        public OauthTokens(string setAccessToken, string setAccessTokenSecret, string setConsumerKey, string setConsumerSecret)
        {
            // No value is checked for null or empty. Setters are private, so a bad token stays
            // until a new instance is built.
            AccessToken = setAccessToken;
            AccessTokenSecret = setAccessTokenSecret;
            ConsumerSecret = setConsumerSecret;
            ConsumerKey = setConsumerKey;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Oauth ConsumerKey
        /// </summary>
        public string ConsumerKey
        {
            get { return _consumerKey; }
            private set { _consumerKey = value; }
        }

        /// <summary>
        /// Oauth ConsumerSecret
        /// </summary>
        public string ConsumerSecret
        {
            get { return _consumerSecret; }
            private set { _consumerSecret = value; }
        }

        /// <summary>
        /// Oauth AccessToken
        /// </summary>
        public string AccessToken
        {
            get { return _accessToken; }
            private set { _accessToken = value; }
        }

        /// <summary>
        /// Oauth AccessTokenSecret
        /// </summary>
        public string AccessTokenSecret
        {
            get { return _accessTokenSecret; }
            private set { _accessTokenSecret = value; }
        }
        #endregion
    }
}
