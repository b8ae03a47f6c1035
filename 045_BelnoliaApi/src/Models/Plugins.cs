/*
 * Default-value attributes for values that constants can't express. One wraps an identifier string
 * in an Identifier. The other builds an instance of a given type and sets its properties from
 * their own DefaultValue attributes. Both overwrite the base value through the protected SetValue.
 */
using Belnolia.Api.Admin.Models;
using System.ComponentModel;
using System.Runtime.Serialization;
using System;
using System.Reflection;

namespace Belnolia.Api.Models
{
    public class IdentifierDefaultValueAttribute : DefaultValueAttribute
    {
        public IdentifierDefaultValueAttribute(string id) : base(id)
        {
            // Replaces the string that base(id) stored, so Value is an Identifier rather than the
            // raw id.
            SetValue(new Identifier { Id = id });
        }
    }

    public class HelperDefaultValueAttribute : DefaultValueAttribute
    {
        public HelperDefaultValueAttribute(Type tpe) : base((string)null)
        {
            var t = Activator.CreateInstance(tpe);

            var value = Activator.CreateInstance(tpe);

            foreach (PropertyInfo info in value.GetType().GetProperties())
            {
                object setValue = null;

                var attrs = info.GetCustomAttributes(true);

                bool seenDataMemberAndEmitDefaultValue = false;

                foreach (var attr in attrs)
                {
                    if (attr is DefaultValueAttribute)
                    {
                        // Identifier properties take an Identifier default as it is or wrap a
                        // string default, so [DefaultValue("x")] gives Identifier { Id = "x" }.
                        // When several DefaultValue attributes apply, the last one seen wins.
                        if (info.PropertyType == typeof(Identifier) || info.PropertyType == typeof(Identifier?))
                        {
                            var identifier = (attr as DefaultValueAttribute).Value as Identifier?;
                            if (identifier.HasValue)
                            {
                                setValue = identifier;
                            }
                            else
                            {
                                var str = (attr as DefaultValueAttribute).Value as string;
                                if (str != null)
                                {
                                    setValue = new Identifier { Id = str };
                                }
                            }
                        }
                        else
                        {
                            setValue = (attr as DefaultValueAttribute).Value;
                        }
                    }
                    else if (attr is DataMemberAttribute && (attr as DataMemberAttribute).EmitDefaultValue)
                    {
                        seenDataMemberAndEmitDefaultValue = true;
                    }
                }

                // A default is written only when the property also carries DataMember with
                // EmitDefaultValue left true and the default is not null. Properties marked
                // EmitDefaultValue = false keep the value their constructor gave them.
                if (seenDataMemberAndEmitDefaultValue && setValue != null)
                {
                    info.SetValue(value, setValue);
                }
            }

            SetValue(value);
        }
    }
}
