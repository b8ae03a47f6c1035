/*
 * Delegates and provider contracts for a mail source: a provider loads configuration, starts,
 * polls and unloads, hands out contexts by id, sends messages and raises events when items are
 * added, updated, removed, sent or checked for existence. IMailProvider2 and IMailProvider3 add id
 * checks, loading a message by file pattern, and per-account loading from XML.
 */
using System.Net.Mail;
using System.Text;
using System.Collections.Specialized;

namespace Belnolia.Links.Mail
{
	public delegate void MailItemDelegate(IMailContext context, IMailItem item);
	public delegate void MailItemSentDelegate(IMailContext context, MailMessage item);
	public delegate bool MailItemExistsDelegate(IMailContext context, IMailItem item);

	public delegate bool MailIdExistsDelegate(IMailContext context, string id);

	public interface IMailProvider
	{
        NameValueCollection GlobalSettings { get; }

		string ProviderId { get; }

		event MailItemDelegate MailItemAdded;
		event MailItemDelegate MailItemUpdated;
		event MailItemDelegate MailItemRemoved;

		/// <summary>
		/// With several handlers attached, raising a bool-returning event yields only the last
		/// handler's result.
		/// </summary>
		event MailItemExistsDelegate MailItemExists;
		event MailItemSentDelegate MailItemSent;

		bool Debug { get; set; }

		bool Load(string configFile);

		bool Start();

		void Unload();

		void Poll();

		IMailContext GetContext(string contextId);

		void SendMessage(MailMessage message);

		void DumpHtmlStatus(StringBuilder sb);
	}

	public interface IMailProvider2 : IMailProvider
	{
		event MailIdExistsDelegate MailIdExists;

		IMailItem LoadMessage(IMailContext context, string filePattern);
	}

	public interface IMailProvider3 : IMailProvider2
	{
		bool LoadAccount(System.Xml.XmlNode accountNode, string accountId);
		void UnloadAccount(string accountId);
	}
}
