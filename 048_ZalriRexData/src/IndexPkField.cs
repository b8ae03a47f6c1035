/*
 * Holds one index or primary key column entry: a column name, an ordinal and an ascending flag.
 */
namespace ZalriRex.Data
{
    class IndexPkField
    {
        internal string Field;
        internal int Ordinal;
        internal bool Ascending;
        internal IndexPkField( string field, int ordinal, bool ascending )
        {
            Field = field;
            Ordinal = ordinal;
            Ascending = ascending;
        }
        /// <summary>
        /// This form leaves Field null.
        /// </summary>
        internal IndexPkField( int ordinal, bool ascending )
        {
            Field = null;
            Ordinal = ordinal;
            Ascending = ascending;
        }
    }
}
