/*
 * Declares a domain with an id and a string-keyed object store supporting add, remove and indexed
 * get and set, plus a separate domain type provider.
 */
namespace ZalriRex.ApplicationServer
{
    public interface IDomainTypeProvider
    {
        string DomainType { get; }
    }

    public interface IDomain
    {
        string DomainId { get; }

        void Add(string key, object value);
        void Remove(string key);
        object this[string key] { get; set; }
    }
}
