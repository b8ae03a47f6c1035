/*
 * Extension methods that read a setting from a NameValueCollection and turn it into a typed value.
 * A missing key, for which the indexer returns null, yields the supplied default. A present value
 * is always parsed, and parse errors propagate, including on an empty string.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ZalriRex.ApplicationServer
{
    public static class NameValueCollectionExtension
    {
        public static T Get<T>(this NameValueCollection collection, string key, T defaultValue = default(T))
        {
            string value = collection[key];
            if (value == null) return defaultValue;
            // Uses the type's registered converter: "42" with T int gives 42. A type whose
            // converter cannot read strings throws.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
        }

        public static bool GetBoolean(this NameValueCollection collection, string key, bool defaultValue = false)
        {
            var value = collection[key];
            // Boolean.Parse accepts "true" or "false" in any letter case, but not "1" or "yes".
            if (value == null) return defaultValue;
            else return Boolean.Parse(value);
        }

        public static Int32 GetInt32(this NameValueCollection collection, string key, Int32 defaultValue = 0)
        {
            var value = collection[key];
            if (value == null) return defaultValue;
            else return Int32.Parse(value);
        }

        public static Int64 GetInt64(this NameValueCollection collection, string key, Int64 defaultValue = 0)
        {
            var value = collection[key];
            if (value == null) return defaultValue;
            else return Int64.Parse(value);
        }

        public static DateTime GetDateTime(this NameValueCollection collection, string key)
        {
            var value = collection[key];
            // With this overload a missing key gives DateTime.MinValue.
            if (value == null) return DateTime.MinValue;
            else return DateTime.Parse(value);
        }

        public static DateTime GetDateTime(this NameValueCollection collection, string key, DateTime defaultValue)
        {
            var value = collection[key];
            if (value == null) return defaultValue;
            else return DateTime.Parse(value);
        }
        public static TimeSpan GetTimeSpan(this NameValueCollection collection, string key, TimeSpan defaultValue = default(TimeSpan))
        {
            var value = collection[key];
            // TimeSpan.Parse reads forms such as "00:05:00"; a missing key gives the default,
            // which is zero unless the caller supplies one.
            if (value == null) return defaultValue;
            else return TimeSpan.Parse(value);
        }
    }
}
