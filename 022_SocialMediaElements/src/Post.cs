using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows;
using System.Runtime.Serialization.Json;

namespace SocialMediaElements
{
    /// <summary>
    /// Equality and hashing use only Id. Lists, hash sets and dictionaries therefore treat two
    /// posts with the same Id as the same post, whatever their message or user.
    /// </summary>
    [DataContract]
    /// <summary>
    /// A post from any social media. Also used for comments.
    /// </summary>
    public class Post
    {

        #region Fields

        private string _id;
        private string _message;
        private DateTime _updated;
        private DateTime _posted;
        private List<Post> _commentList;
        private User _user;
        private bool _isComment;
        private bool _isHandled;
        #endregion

        /// <summary>
        /// Constructor for post
        /// </summary>
        /// <param name="setId">Id of post</param>
        /// <param name="setMessage">Content of post</param>
        /// <param name="setUser">User object: represents the person that made the post</param>
        /// <param name="setPosted">When was the post posted (not available for LinkedIn)</param>
        /// <param name="setUpdated">When was the post updated last</param>
        /// <param name="setIsComment">Is it a comment?</param>
        /// <param name="setCommentList">Comments made based on this post (available for Facebook, could work for others)</param>
        public Post(string setId, string setMessage, User setUser, DateTime setPosted = new DateTime(), DateTime setUpdated = new DateTime(), bool setIsComment = true, List<Post> setCommentList = null)
        {
            Id = setId;
            Message = setMessage;
            Updated = setUpdated;
            Posted = setPosted;
            User = setUser;
            IsComment = setIsComment;
            // Every new instance starts unhandled.
            IsHandled = false;
            // A missing list becomes an empty one, so AddComment and HasComment can call Contains
            // without a null check.
            if (setCommentList == null)
            {
                CommentList = new List<Post>();
            }
            else
            {
                // The caller's list is stored by reference. Later changes made through either side
                // show up in both.
                CommentList = setCommentList;
            }
        }


        #region Properties

        /// <summary>
        /// The id of this post
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Is this post a comment
        /// </summary>
        [DataMember]
        public bool IsComment
        {
            get { return _isComment; }
            set { _isComment = value; }
        }

        /// <summary>
        /// The message of this post
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// The person that created this post
        /// </summary>
        [DataMember]
        public User User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// When was this post posted
        /// </summary>
        [DataMember]
        public DateTime Posted
        {
            get { return _posted; }
            set { _posted = value; }
        }

        /// <summary>
        /// When was this post update last
        /// </summary>
        [DataMember]
        public DateTime Updated
        {
            get { return _updated; }
            set { _updated = value; }
        }

        /// <summary>
        /// List of comment based on this post
        /// </summary>
        [DataMember]
        public List<Post> CommentList
        {
            get { return _commentList; }
            set { _commentList = value; }
        }

        /// <summary>
        /// Has this post been handled already, to avoid double work.
        /// </summary>
        [DataMember]
        public bool IsHandled
        {
            get { return _isHandled; }
            set { _isHandled = value; }
        }

        #endregion

        #region Methods
       
        /// <summary>
        /// Add a comment to a post
        /// </summary>
        /// <param name="comment"></param>
        [OperationContract()]
        public void AddComment(Post comment)
        {
            // Contains relies on Equals, so a comment whose Id is already present is skipped even
            // if its message differs. Each call scans the whole list.
            if(!CommentList.Contains(comment)) CommentList.Add(comment);
        }

        /// <summary>
        /// Check if this post contains a comment
        /// </summary>
        /// <param name="comment">Post to check</param>
        [OperationContract()]
        public bool HasComment(Post comment)
        {
            // Matches by Id only. CommentList must not be null here.
            return CommentList.Contains(comment);
        }

        /// <summary>
        /// Check if this post equals another object
        /// </summary>
        /// <param name="obj">Object to check</param>
        [OperationContract()]
        public override bool Equals(object obj)
        {
            Post d = obj as Post;
            // Non-Post objects and null are never equal to a post.
            if (d == null) return false;
            // Two posts with null Ids compare equal.
            return (d.Id == Id);
        }

        /// <summary>
        /// Get the has code of this post
        /// </summary>
        [OperationContract()]
        public override int GetHashCode()
        {
            // Id must be non-null here. Changing Id while the post sits in a hash-based collection
            // makes it unfindable there.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Get a string representation of this post
        /// </summary>
        [OperationContract()]
        public override string ToString()
        {
            // Id "12" with message "hi" gives "Id: 12, Message: hi".
            return string.Format("Id: {0}, Message: {1}", Id, Message);
        }
        #endregion
    }
}
