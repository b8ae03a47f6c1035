/*
 * Holds a fixed table of command-line style options and looks them up by name. A name matches
 * either the short name or the long name with one leading dash, ignoring case. Flag options have
 * no ValueType and become true when set without a value, while valued options convert their text
 * to ValueType. Set stores values on the shared static definitions, and the indexer reads them
 * back, falling back to each option's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnolia.Security
{
    class Settings
    {
        public class Setting
        {
            public string ShortName { get; set; }
            public string LongName { get; set; }
            public Type ValueType { get; set; }
            public object DefaultValue { get; set; }
            public object Value { get; set; }
        }
        /// <summary>
        /// Static, so values written by Set are seen by every Settings instance; a null ValueType
        /// marks a flag that takes no value.
        /// </summary>
        public static List<Setting> Definitions = new List<Setting> {
            new Setting{LongName="domain", ShortName="d", ValueType=typeof(string), DefaultValue="default"},
            new Setting{LongName="private", ShortName="p", ValueType=null, DefaultValue=false},
            new Setting{LongName="input", ShortName="i", ValueType=typeof(string), DefaultValue=null},
            new Setting{LongName="output", ShortName="o", ValueType=typeof(string), DefaultValue=null},
            new Setting{LongName="force", ShortName="f", ValueType=null, DefaultValue=false},
            new Setting{LongName="console", ShortName="c", ValueType=null, DefaultValue=false},
            new Setting{LongName="licensing", ShortName="l", ValueType=null, DefaultValue=false},
        };

        public bool Exists(string name)
        {
            // Example: "d", "D" and "-Domain" all match the domain entry, while "domain" without
            // the dash and "-d" do not.
            return Definitions.FirstOrDefault((s) => s.ShortName == name.ToLower() || "-" + s.LongName.ToLower() == name.ToLower()) != null;
        }
        public bool NeedsValue(string name)
        {
            var setting = Definitions.FirstOrDefault((s) => s.ShortName == name.ToLower() || "-" + s.LongName.ToLower() == name.ToLower());
            if (setting != null && setting.ValueType != null)
                return true;
            return false;
        }
        public bool Set(string name, string value)
        {
            var setting = Definitions.FirstOrDefault((s) => s.ShortName == name.ToLower() || "-" + s.LongName.ToLower() == name.ToLower());
            if (setting == null)
                return false;
            // A flag accepts only a null value and a valued option only a non-null one; a
            // mismatch, unknown name or failed conversion returns false and leaves Value
            // unchanged.
            if (value == null)
            {
                if (setting.ValueType == null)
                {
                    setting.Value = true;
                    return true;
                }
            }
            else
            {
                if (setting.ValueType != null)
                {
                    try
                    {
                        // Enum names parse case-insensitively; other text goes through
                        // Convert.ChangeType, whose exceptions the catch below turns into false.
                        if (setting.ValueType.IsEnum)
                            setting.Value = Enum.Parse(setting.ValueType, value, true);
                        else
                            setting.Value = Convert.ChangeType(value, setting.ValueType);
                        return true;
                    }
                    catch { }
                }
            }
            return false;
        }
        public object this[string name]
        {
            get
            {
                var setting = Definitions.FirstOrDefault((s) => s.ShortName == name.ToLower() || "-" + s.LongName.ToLower() == name.ToLower());
                if (setting != null)
                {
                    if (setting.Value != null)
                        return setting.Value;
                    // Unset options yield their default, so "p" reads false until Set("p", null)
                    // makes it true; unknown names give null.
                    return setting.DefaultValue;
                }
                return null;
            }
        }
    }
}
