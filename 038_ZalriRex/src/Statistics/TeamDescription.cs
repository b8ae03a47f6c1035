/*
 * Holds one team's supervision record: id, description, group, lists of agents and queues, plus a
 * nested TeamRealTime and Production object. The string setters raise the Update flag only on a
 * changed value, and the list setters raise it on every assignment, while in-place list edits do
 * not. The nested objects are replaced without raising Update and carry no field attribute.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    [Serializable]
    [DispatcherSerializable(KeyName = "@@Parameters", Prefix = "Parameters")]
    public class TeamDescription : SupervisionBaseClass
    {
        private string _Id = null;
        private string _Description = null;
        private string _Group = null;
        private List<string> _Queues = new List<string>();
        private List<string> _Agents = new List<string>();
        /// <summary>
        /// Both nested objects are created eagerly, so RealTime and Production are non-null unless
        /// a caller assigns null.
        /// </summary>
        private TeamRealTime _RealTime = new TeamRealTime();
        private Production _Production = new Production();

        public TeamDescription()
        {
        }

        public Production Production
        {
            get { return _Production; }
            set { _Production = value; }
        }

        public TeamRealTime RealTime
        {
            get { return _RealTime; }
            set { _RealTime = value; }
        }

        [DispatcherSerializableField]
        public String Id
        {
            get { return _Id; }
            set { if (_Id != value) { Update = true; } _Id = value; }
        }

        [DispatcherSerializableField]
        public String Description
        {
            get { return _Description; }
            set { if (_Description != value) { Update = true; } _Description = value; }
        }

        [DispatcherSerializableField]
        public String Group
        {
            get { return _Group; }
            set { if (_Group != value) { Update = true; } _Group = value; }
        }

        [DispatcherSerializableField]
        public List<string> Agents
        {
            get { return _Agents; }
            set { Update = true; _Agents = value; }
        }

        [DispatcherSerializableField]
        public List<string> Queues
        {
            get { return _Queues; }
            set { Update = true; _Queues = value; }
        }
    }
}
