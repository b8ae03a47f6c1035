/*
 * Maps each registered model type to a short key name. The map is built once in the static
 * constructor and looked up by the type's full name.
 */
using System;
using System.Collections.Generic;

namespace Belnolia.Api.Models.WorkflowModels
{
    public class ClassMapping
    {
        private ClassMapping(string key, Type value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public Type Value { get; private set; }

        private static SortedDictionary<string, ClassMapping> m_Map;

        static ClassMapping()
        {
            // Two entries share the key "ContactInfo"; they coexist because the map is indexed by
            // type full name, not by Key.
            ClassMapping[] list = {
                        new ClassMapping("ContactInfo", typeof(Belnolia.Api.Models.DialerContactInfo)),
                        new ClassMapping("ContactAction", typeof(Belnolia.Api.Models.DialerContactAction)),
                        new ClassMapping("ContactInfo", typeof(Belnolia.Api.Models.AgentContactInfo)),
                        new ClassMapping("QualificationAction", typeof(Belnolia.Api.Models.AgentQualificationAction)),
                        new ClassMapping("ImportInfo", typeof(Belnolia.Api.Models.ImportContactsInfo)),
                        new ClassMapping("ImportAction", typeof(Belnolia.Api.Models.ImportContactsAction))
                    };

            m_Map = new SortedDictionary<string, ClassMapping>();
            foreach (ClassMapping t in list)
            {
                // Add throws on a repeated full name, so listing the same type twice would make
                // type initialization fail.
                m_Map.Add(t.Value.FullName, t);
            }
        }

        public static ClassMapping GetClassMapping(Type value)
        {
            if (value == null)
            {
                return null;
            }

            // A type that is not in the list makes the indexer throw KeyNotFoundException; only a
            // null type returns null.
            return m_Map[value.FullName];
        }
    }
}
