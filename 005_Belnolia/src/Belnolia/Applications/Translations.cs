/*
 * Plain data holders for translations: each TranslationItem, identified by index, context and key,
 * holds TranslationElement values pairing a language with its translated text and integer usage
 * flags.
 */
using System.Collections.Generic;

namespace Belnolia.Applications
{
    public class TranslationElement
    {
        public TranslationElement()
        {
        }

        public string Language { get; set; }
        public int UsageFlags { get; set; }
        public string Translated { get; set; }
    }

    public class TranslationItem
    {
        public TranslationItem()
        {
        }

        public int EntryIndex { get; set; }
        public string EntryContext { get; set; }
        public string EntryKey { get; set; }
        /// <summary>
        /// Not set by the constructor, so null until assigned.
        /// </summary>
        public List<TranslationElement> EntryValue { get; set; }
    }
}
