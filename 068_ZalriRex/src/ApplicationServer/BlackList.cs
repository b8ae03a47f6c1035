/*
 * Numbers are checked against pluggable blacklists. A factory builds an IBlackListProvider from
 * XML settings, and the provider receives those settings with the application definition when it
 * is initialized. The provider then checks, adds and removes numbers, while separate interfaces
 * cover bulk insertion and category-bound verification.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ZalriRex.Admin;

namespace ZalriRex.ApplicationServer
{
    public interface IBlackListFactory
    {
        IBlackListProvider GetBlackListProvider(XmlDocument settings);
    }

    public interface IBlackListProvider
    {
        event EventHandler<string> Trace;

        void InitializeProvider(XmlDocument settings, IApplicationDefinition appDefinition);
        /// <summary>
        /// FieldMeanings and DialingMode aliases share values, so a provider cannot tell Phone1
        /// from HomePhoneNumber, or Inbound from None, since both are zero.
        /// </summary>
        int CheckNumber(string number, FieldMeanings numberType, int? category, DialingMode dialingMode, IList<Tuple<FieldMeanings, object>> meanings);
        void AddNumber(string number, int level, string categories, string comment, DateTime? addedDate, int source, string contactId);
        void RemoveNumber(string number);
    }

    public interface IBlackListProviderBulkAdder
    {
        int AddNumbers(IList<string> numbers, IList<int> levels, IList<string> categories, IList<string> comments, IList<DateTime?> addedDates, IList<int> sources, IList<string> contactIds);
    }

    public interface IBlackListVerifier
    {
        bool InitBlackListVerification(IBlackListProvider provider, int category);
    }
}
