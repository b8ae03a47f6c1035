/*
 * Carries one request as a set of mutable values: an identifier, a DispatcherItemTypes value, a
 * DisptacherAction, key and value arrays, an item delay and a result check flag. The constructors
 * choose the DispatcherType from the shape of their input, and every field can still be changed
 * through its property afterwards.
 */
#region Usings

using System;
using System.Collections.Generic;
using ZalriRex.Dispatcher;

#endregion

namespace ZalriRex.Supervision
{
    public class DispatcherPublisherArg
    {
        #region Private Variables

        private string _identifier;
        /// <summary>
        /// Defaults to ArrayValue, so the parameterless and three-argument constructors report
        /// ArrayValue while leaving both arrays null.
        /// </summary>
        private DispatcherType _dispatcherType = DispatcherType.ArrayValue;
        private DispatcherItemTypes _dispatcherItemType;
        /// <summary>
        /// Held by reference: the constructors store the caller's arrays, so later changes the
        /// caller makes to them show through Keys and Values.
        /// </summary>
        private string[] _keys;
        private object[] _values;
        private DisptacherAction _action;
        /// <summary>
        /// ItemDelay starts at 0 and CheckResult at true; no constructor sets either one.
        /// </summary>
        private int _delay = 0;
        private bool _checkResult = true;

        #endregion

        #region Constructors

        public DispatcherPublisherArg() {
        }

        public DispatcherPublisherArg(string identifier,
            DispatcherItemTypes dispatcherItemType,
            DisptacherAction action) {
            _identifier = identifier;
            _dispatcherItemType = dispatcherItemType;
            _action = action;
        }

        public DispatcherPublisherArg(string identifier,
            DispatcherItemTypes dispatcherItemType,
            DisptacherAction action,
            string[] keys,
            object[] values) {
            _identifier = identifier;
            _dispatcherItemType = dispatcherItemType;
            _action = action;
            _keys = keys;
            _values = values;
            this._dispatcherType = DispatcherType.ArrayValue;
        }


        /// <summary>
        /// Wraps the key and value in one-element arrays so Keys and Values keep the array shape,
        /// and marks the instance SingleValue; key "k" with value 5 gives Keys {"k"} and Values
        /// {5}.
        /// </summary>
        public DispatcherPublisherArg(string identifier,
            DispatcherItemTypes dispatcherItemType,
            DisptacherAction action,
            string key,
            object value) {
            _identifier = identifier;
            _dispatcherItemType = dispatcherItemType;
            _action = action;
            _keys = new[] {key};
            _values = new[] {value};
            this._dispatcherType = DispatcherType.SingleValue;
        }

        #endregion

        #region Public Properties

        public string Identifier {
            get {
                return _identifier;
            }
            set {
                _identifier = value;
            }
        }

        public DispatcherItemTypes DispatcherItemTypes {
            get {
                return _dispatcherItemType;
            }
            set {
                _dispatcherItemType = value;
            }
        }

        public string[] Keys {
            get {
                return _keys;
            }
            set {
                _keys = value;
            }
        }

        public object[] Values {
            get {
                return _values;
            }
            set { _values = value; }
        }

        public DisptacherAction Action {
            get {
                return _action;
            }
            set {
                _action = value;
            }
        }

        public int ItemDelay {
            get {
                return _delay;
            }
            set {
                _delay = value;
            }
        }

        public DispatcherType Type {
            get {
                return this._dispatcherType;
            }
            set {
                this._dispatcherType = value;
            }
        }

        public bool CheckResult {
            get {
                return _checkResult;
            }
            set {
                _checkResult = value;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A Remove action prints only the identifier, item type and action, and reads neither
        /// array; any other action reads the Length of _keys and _values, so both must be set then.
        /// </summary>
        public override string ToString() {
            if (_action == DisptacherAction.Remove) {
                return string.Format("([Identifier]:[{0}], [DispatcherItemType]:[{1}], [Action]:[{2}])", _identifier,
                    _dispatcherItemType.ToString(), _action.ToString());
            }

            // Each key gets ", " after it, so keys {"a","b"} give "a, b, ".
            var keys = "";
            foreach (var key in _keys) {
                keys += key + ", ";
            }

            // The slot labelled dictionaryIsSingleOrArray shows the value count next to the key
            // count, so arrays of unequal length can be spotted here.
            return string.Format("([Identifier]:[{0}], [DispatcherItemType]:[{1}], [KeyNumbers]:[{2}], [dictionaryIsSingleOrArray]:[{3} items], [Action]:[{4}], [Keys]:[{5}]",
                _identifier, _dispatcherItemType.ToString(), _keys.Length.ToString(), _values.Length.ToString(), _action.ToString(),
                keys);
        }

        #endregion
    }
}
