/*
 * Carries an identifier string and a SupervisionDataClass instance together as one payload, both
 * supplied through the constructor.
 */
namespace ZalriRex.Supervision
{
    public class SupervisionEventArgs
    {
        private SupervisionDataClass _dataClass;
        private string _identifier;
        
        public SupervisionEventArgs(string identifier, SupervisionDataClass dataClass)
        {
            this._dataClass = dataClass;
            _identifier = identifier;
        }

        public string Identifier
        {
            get
            {
                return _identifier;
            }
            // The setters are internal, so code outside this assembly can only read the pair.
            internal set
            {
                _identifier = value;
            }
        }

        public SupervisionDataClass DataClass
        {
            get
            {
                return this._dataClass;
            }
            internal set
            {
                this._dataClass = value;
            }
        }
    }
}
