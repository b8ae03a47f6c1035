using System;
using System.Linq;

namespace SocialMediaElements
{
    /// <summary>
    /// Info used to extract a Post from FacebookPage. This doesn't necessarily represent a post, can also represent a comment.
    /// This class is only a helper class to change data between processes.
    /// </summary>
    public class ExtractInfo
    {
        /// <summary>
        /// Type is a free string that is never checked against post or comment. Both values are
        /// fixed once the constructor has run.
        /// </summary>
        string _type;
        string _message;

        /// <summary>
        /// Constructor of ExtractInfo
        /// </summary>
        /// <param name="setType">The type of information that represents this post (post or comment).</param>
        /// <param name="setMessage">The content of the post</param>
        public ExtractInfo(string setType, string setMessage)
        {
            // Nothing is validated here, so null or empty values pass through as given.
            Message = setMessage;
            Type = setType;
        }

        /// <summary>
        /// The type of information that represents this post.
        /// </summary>
        public string Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        /// <summary>
        /// Message of the post
        /// </summary>
        public string Message
        {
            get { return _message; }
            private set { _message = value; }
        }
    }
}
