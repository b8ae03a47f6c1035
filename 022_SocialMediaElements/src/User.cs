using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Runtime.Serialization;
using SocialMediaElements.Enums;

namespace SocialMediaElements
{
    /// <summary>
    /// Representation of a User from any social media
    /// </summary>
    [DataContract]
    public class User : INotifyPropertyChanged
    {
        #region Fields
        private string _name;
        private string _userName;
        private string _id;
        private string _password;
        private string _pictureUrl;
        private ESocialMediaType _socialMediaType;
        /// <summary>
        /// The user's Id fills the {0} slot, so the Facebook picture is derived from Id alone and
        /// PictureUrl is ignored.
        /// </summary>
        private const string FACEBOOK_IMAGE_NORMAL = "https://graph.facebook.com/{0}/picture?type=normal";
        #endregion

        /// <summary>
        /// Constructor for User
        /// </summary>
        /// <param name="setId">Id of user</param>
        /// <param name="setUserName">Username of user</param>
        /// <param name="setName">Name of user</param>
        /// <param name="setPictureUrl">Url of user picture</param>
        /// <param name="setPassword">Password of user, mostly used for Google Talk or other chat tasks</param>
        /// <param name="setSocialMediaType">ESocialMediaType of user</param>
        public User(ESocialMediaType setSocialMediaType, string setId, string setUserName, string setName, string setPictureUrl = "", string setPassword = "")
        {
            Id = setId;
            UserName = setUserName;
            Name = setName;
            // Password is no DataMember, so it is never written out when a User is serialized.
            Password = setPassword;
            PictureUrl = setPictureUrl;
            SocialMediaType = setSocialMediaType;
        }

        #region Properties

        /// <summary>
        /// The Url of the picture of this user
        /// </summary>
        [DataMember]
        public string PictureUrl
        {
            get { return _pictureUrl; }
            private set { _pictureUrl = value; }
        }

        /// <summary>
        /// The id of this user
        /// </summary>
        [DataMember]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// The username of this user
        /// </summary>
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// The (full) name of this user
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The password of this user
        /// </summary>
        public string Password
        {
            get { return _password; }
            private set { _password = value; }
        }

        /// <summary>
        /// The social media type of this user
        /// </summary>
        [DataMember]
        public ESocialMediaType SocialMediaType
        {
            get { return _socialMediaType; }
            private set { _socialMediaType = value; }
        }

        /// <summary>
        /// ImageSource of the picture of this user
        /// </summary>
        public ImageSource UserImage
        {
            get
            {
                switch (SocialMediaType)
                {
                    case ESocialMediaType.FACEBOOK:
                    case ESocialMediaType.FACEBOOKCHAT:
                        // The image depends on Id, so changing Id through its public setter
                        // changes the picture returned.
                        return new BitmapImage(new Uri(string.Format(FACEBOOK_IMAGE_NORMAL, Id)));
                    case ESocialMediaType.LINKEDIN:
                    case ESocialMediaType.TWITTER:
                        // Returns null when no URL is set. A relative or malformed URL makes the
                        // Uri constructor throw UriFormatException.
                        return (!string.IsNullOrEmpty(PictureUrl)) ?
                            new BitmapImage(new Uri(PictureUrl)) : null;
                    default:
                        // GOOGLETALK and DEFAULT users land here, so reading UserImage for them
                        // throws.
                        throw new NotImplementedException("The image for this social media is nog implemented yet");
                }

            }
        }
        #endregion

        #region Events

        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Called when PropertyChanged
        /// </summary>
        /// <param name="propertyName">Name of the property that changed</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local first means a handler removed on another thread cannot null the
            // event between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
