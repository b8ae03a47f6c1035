/*
 * Holds the element and attribute names shared by the code that builds and reads element data XML.
 */
namespace ZalriRex.ContextData
{
    public struct ElementDataNodeName
    {
        public static readonly string RootNode = "ResultSet";
        public static readonly string ElementID = "ID";
        public static readonly string ElementNode = "Element";
        public static readonly string ValueNode = "Value";
    }
}
