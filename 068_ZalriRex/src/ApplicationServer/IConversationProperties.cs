using System;
using System.Collections.Specialized;
using System.Web;
using ZalriRex;

namespace ZalriRex.ApplicationServer
{
    public interface IConversationProperties
    {
        /// <summary>
        /// Number of properties defined
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Index access to the name of the ConversationProperty
        /// </summary>
        /// <param name="index">Index of the ConversationProperty</param>
        /// <returns>Name of the ConversationPreoperty in the index</returns>
        string this[int index] { get; }
        /// <summary>
        /// Name of the property given its index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string PropertyName(int index);
        /// <summary>
        /// ConversationPropery value
        /// </summary>
        /// <param name="key">Name of the Conversation Property</param>
        /// <returns>Value of the ConversationProperty or null if it doesn't exist</returns>
        string this[string key] { get; }

        /// <summary>
        /// Send ConversationProperties to another side serialized and "HttpEncoded"
        /// </summary>
        string EncodedString { get; }

        /// <summary>
        /// True if the ConversationProperty with the given name exists
        /// </summary>
        /// <param name="key">Name of the ConversationProperty</param>
        bool Contains(string key);
        /// <summary>
        /// Removes a ConversationProperty given its name from the collection
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        void Remove(string propertyName);

        /// <summary>
        /// Add a new ConversationProperty to the collection
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <param name="propertyValue">Value of the property</param>
        void Add(string propertyName, string propertyValue);

        /// <summary>
        /// Remove all the ConversationProperties from the collection
        /// </summary>
        void Clear();

        /// <summary>
        /// Gives a NameValueCollection view for code that works with standard collections.
        /// </summary>
        NameValueCollection ToNameValueCollection();
        /// <summary>
        /// The separator goes between entries in the output; choose one that cannot appear inside
        /// names or values.
        /// </summary>
        string ToString(string separator);
        /// <summary>
        /// Return a serialized string that serializes the collection except for the 
        /// given ConversationProperty names
        /// </summary>
        /// <param name="separator">String used to separate the names</param>
        /// <param name="toFilterOut">Array of names to be filter out</param>
        /// <returns></returns>
        string ToString(string separator, params string[] toFilterOut);
    }
}
