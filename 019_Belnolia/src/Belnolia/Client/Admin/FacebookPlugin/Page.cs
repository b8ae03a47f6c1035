/*
 * Holds a Facebook page's id, name and access token, all set once through the constructor and
 * read-only from outside because the setters are private. Two pages count as equal when their ids
 * match, whatever their names or tokens, and the hash code comes from the id alone, so pages
 * behave consistently as dictionary keys or combo box items.
 */
#region Using Directives

using System;

#endregion


namespace Belnolia.Client.Admin.FacebookPlugin
{
    /// <summary>
    /// Part of the model
    /// Holds information about a page that is retrieved from facebook
    /// </summary>
    public class Page
    {
        private string _id;
        private string _name;
        private string _accessToken;

        public Page(string setId, string setName, string setAccessToken)
        {
            AccessToken = setAccessToken;
            Name = setName;
            Id = setId;
        }

        public string AccessToken
        {
            get { return _accessToken; }
            private set { _accessToken = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public string Id
        {
            get { return _id; }
            private set { _id = value; }
        }

        public override bool Equals(Object obj) 
        {
            var objAsPage = obj as Page;

            if (objAsPage == null) return false;

            // Name and access token are ignored here, so a page whose token has been refreshed
            // still equals the old instance.
            return objAsPage.Id == Id;
        }

        public override int GetHashCode() 
        {
            return Id.GetHashCode();
        }

    }
}
