namespace ZalriRex.ApplicationServer
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Collections.Specialized;

    /// <summary>Manages ZalriRex ApplicationServer Conversation Properties</summary>
    [Serializable]
    public class ConversationProperties : NameObjectCollectionBase, IConversationProperties
    {
        /// <summary>Deserialization constructor.</summary>
        /// <param name="info">An object that holds all the data needed to serialize or deserialize the current Hashtable object.</param>
        /// <param name="context">StreamingContext that contains the source and destination of the serialized stream associated with the SortedList object.</param>
        protected ConversationProperties(SerializationInfo info, StreamingContext context) : base(info,context)
        {
        }

        /// <summary>Constructor.</summary>
        public ConversationProperties() : base()
        {
        }

        /// <summary>Load the specified collection into this collection.</summary>
        /// <param name="data">The collection to load into this.</param>
        public void Load(NameValueCollection data)
        {
            // Locks on the instance; Add takes the same lock again, which is allowed because
            // Monitor locks are re-entrant.
            lock(this)
            {
                // Iterating a NameValueCollection yields keys; a key added several times gives
                // data[key] as its values joined with commas.
                foreach( string key in data )
                {
                    if( data[key] == null )
                    {
                        // A null value is stored as an empty string so later ToString calls on
                        // stored values do not hit null.
                        Add( key, string.Empty );
                    }
                    else
                    {
                        Add( key, data[key] );
                        // The first space-separated word of these two values is copied to an x-cr-
                        // property; for example "en-GB extra" gives x-cr-lan = "en-GB".
                        // EncodedString leaves x-cr- keys out.
                        if( key.Equals("CRIVRlan", StringComparison.OrdinalIgnoreCase) )
                        {
                            Add( "x-cr-lan", data[key].Split(' ')[0] );
                        }
                        else if( key.Equals("CRIVRmon", StringComparison.OrdinalIgnoreCase) )
                        {
                            Add( "x-cr-mon", data[key].Split(' ')[0] );
                        }
                    }
                }
            }
        }

        /// <summary>Parses the given string to separate each name/value pair and sets those properties.</summary>
        public static NameValueCollection PreprocessPropertyString(string data)
        {
            NameValueCollection preprocessedData = new NameValueCollection();
            string [] splited;
            // Pairs may be separated by commas, semicolons or line breaks; empty pieces are
            // dropped, so "a:1,,b:2" gives two entries.
            foreach( string property in data.Split(new char[]{',', '\n', '\r', ';'}, StringSplitOptions.RemoveEmptyEntries) )
            {
                // The split stops at the first colon, so a value may contain colons: "u:sip:x"
                // gives name "u" and value "sip:x".
                splited = property.Split(new char[]{':'}, 2);
                if( splited.Length>1 )
                {
                    // Values are URL-unescaped, reversing EncodedString; a bad escape throws from
                    // Uri.UnescapeDataString and ends the whole parse.
                    preprocessedData.Add( splited[0], Uri.UnescapeDataString(splited[1]) );
                }
                else
                {
                    // A piece with no colon becomes a name with an empty value.
                    preprocessedData.Add( splited[0], string.Empty );
                }
            }
            return preprocessedData;
        }

        /// <summary>Adds the specified name/value pair into the collection.</summary>
        public void Add(string name, string value)
        {
            lock(this)
            {
                // BaseSet replaces an existing value, so Add never makes duplicate keys.
                BaseSet( name, value );
            }
        }

        /// <summary>Clears the collection.</summary>
        public void Clear()
        {
            lock(this)
            {
                BaseClear();
            }
        }

        /// <summary>Adds the specified items from the input collection into the collection. (overrides existing ones if any)</summary>
        public void Merge(NameValueCollection properties)
        {
            lock(this)
            {
                string key;
                for( int i = 0; i < properties.Count; i++ )
                {
                    key = properties.GetKey(i);
                    // properties[i] is the comma-joined list when the source holds several values
                    // under one key.
                    BaseSet( key, properties[i] );
                }
            }
        }

        /// <summary>Adds the specified items from the input collection into the collection. (overrides existing ones if any)</summary>
        public void Merge(ConversationProperties properties)
        {
            lock(this)
            {
                string key;
                for( int i = 0; i < properties.Count; i++ )
                {
                    key = properties.PropertyName(i);
                    BaseSet( key, properties[i] );
                }
            }
        }

        /// <summary>Returns the properties of this collection that are not held with the same value in the given collection.</summary>
        /// <param name="toSubstract">Properties to substract.</param>
        public ConversationProperties Subtract(ConversationProperties toSubstract)
        {
            ConversationProperties difference = new ConversationProperties();
            try
            {
                // Only this collection's keys are walked; keys present only in toSubstract never
                // appear in the result.
                for( int i = 0; i < base.Count; i++ )
                {
                    string key = this.BaseGetKey(i);
                    // toSubstract[key] returns null both for a missing key and for a null value,
                    // and the two cases are treated alike.
                    string value = toSubstract[key];
                    if( value != null )
                    {
                        if( value.Equals(BaseGet(i)) )
                        {
                            // ok, the property (key, value) pair is common. skip it.
                            continue;
                        }
                    }
                    else
                    {
                        // A null here whose key is missing or null on the other side counts as
                        // common and is skipped.
                        if( BaseGet(i) == null )
                        {
                            continue;
                        }
                    }
                    // the property is not common. add it.
                    difference.Add( key, BaseGet(i) as string );
                }
            }
            catch(Exception ex)
            {
                // If an entry throws, the partial difference collected so far is returned.
                Trace.WriteLine(ex.ToString());
            }
            return difference;
        }

        /// <summary>String representation of the object</summary>
        /// <param name="separator">Seperator</param>
        public string ToString(string separator)
        {
            // The cast picks the params overload with a null filter instead of an array holding
            // one null.
            return ToString(separator, (string[])null);
        }

        /// <summary>String representation of the object</summary>
        /// <param name="separator">Seperator</param>
        /// <param name="tofilterOut">filter names to filter out</param>
        public string ToString(string separator, params string[] tofilterOut)
        {
            string retVal = string.Empty;
            lock (this)
            {
                if (tofilterOut != null)
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        string propertyName = this.BaseGetKey(i);
                        bool toContinue = false;
                        foreach (string f in tofilterOut)
                        {
                            // Filter names match case-sensitively, although the keys were stored
                            // case-insensitively.
                            if (propertyName.Equals(f))
                            {
                                toContinue = true;
                                break;
                            }
                        }
                        if (toContinue)
                        {
                            // no reason to copy it.
                            continue;
                        }
                        // Each entry is prepended, so output runs in reverse insertion order and
                        // ends with a trailing separator; for a=1 then b=2 with "|" it gives
                        // "b=2|a=1|".
                        retVal = propertyName + "=" + this.BaseGet(i) + separator + retVal;
                    }
                }
                else
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        retVal = this.BaseGetKey(i) + "=" + this.BaseGet(i) + separator + retVal;
                    }
                }
            }
            return retVal;
        }

        /// <summary>Returns a string representation of the collection</summary>
        /// <returns>String representation of the collection</returns>
        public override string ToString()
        {
            return ToString("|");
        }

        /// <summary>Returns the amount of items in the collection</summary>
        public override int Count
        {
            get
            {
                return base.Count;
            }
        }

        /// <summary>Returns the name of an item in the collection</summary>
        /// <param name="index">Name index</param>
        public string PropertyName(int index)
        {
            return BaseGetKey(index);
        }

        /// <summary>Finds an item in the collection</summary>
        /// <param name="index">Item index</param>
        public string this[int index]
        {
            get
            {
                if( BaseGet(index) != null )
                {
                    return BaseGet(index).ToString();
                }
                // A null value is logged under the "SipRequest" category and returned as null.
                Trace.WriteLine( string.Format( "Property {0} has null value", BaseGetKey(index) ), "SipRequest" );
                return null;
            }
        }

        /// <summary>Finds an item in the collection</summary>
        /// <param name="key">Item key</param>
        public string this[string key]
        {
            get
            {
                object val = BaseGet( key );
                if( val != null )
                {
                    return val.ToString();
                }
                return null;
            }
            set
            {
                BaseSet( key, value );
            }
        }

        /// <summary>Checks whether the property exists or not.</summary>
        /// <param name="key">Property name.</param>
        public bool Contains(string key)
        {
            try
            {
                // Null comes back both for an absent key and for a stored null, so a key holding
                // null reports false.
                return (BaseGet( key )!=null);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Returns the collection in URL encoded string form, separated by commas.</summary>
        public string EncodedString
        {
            get
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                lock(this)
                {
                    for( int i = 0; i < this.Count; i++ )
                    {
                        // x-cr- properties are derived in Load and are left out of the encoded
                        // form.
                        if( !this.BaseGetKey(i).StartsWith("x-cr-", StringComparison.OrdinalIgnoreCase) )
                        {
                            try
                            {
                                // Values are escaped so commas and colons inside them survive
                                // PreprocessPropertyString; a null value throws here, is logged,
                                // and that entry is dropped.
                                list.Add(this.BaseGetKey(i) + ":" + Uri.EscapeDataString(this[i]));
                            }
                            catch(Exception ex)
                            {
                                Trace.WriteLine( ex.ToString(), "SipRequest" );
                            }

                        }
                    }
                }
                return string.Join(",", (string[])list.ToArray(typeof(string)));
            }
        }

        /// <summary>Removes the specified property from collection.</summary>
        /// <param name="property">The name of the property.</param>
        public void Remove(string property)
        {
            lock(this)
            {
                try
                {
                    BaseRemove(property);
                }
                catch
                {
                }
            }
        }

        /// <summary>Returns a name value collection representation of this object.</summary>
        public NameValueCollection ToNameValueCollection()
        {
            NameValueCollection result = new NameValueCollection();
            for( int i = 0; i < base.Count; i++ )
            {
                try
                {
                    // Entries with null values throw on ToString and are silently left out; this
                    // method takes no lock, unlike the other readers.
                    result.Add( BaseGetKey(i), BaseGet(i).ToString() );
                }
                catch
                {
                }
            }
            return result;
        }
    }
}
