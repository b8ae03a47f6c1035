/*
 * Holds a column name with the seed and increment of its identity, as passed to the constructor.
 */
namespace ZalriRex.Data
{
    class IdentityField
    {
        internal string Field;
        internal decimal Seed;
        internal decimal Increment;
        internal IdentityField( string field, decimal seed, decimal increment )
        {
            Field = field;
            Seed = seed;
            Increment = increment;
        }
    }
}
