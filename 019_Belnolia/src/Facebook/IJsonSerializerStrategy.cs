using System;

namespace Facebook
{    /// <summary>
    /// Interface for decoupling specific Json serialization library.
    /// </summary>
    public interface IJsonSerializerStrategy
    {
        /// <summary>
        /// Attempts to serialize non primitive type object.
        /// </summary>
        bool SerializeNonPrimitiveObject(object input, out object output);

        /// <summary>
        /// Deserializes the value to the given type.
        /// </summary>
        object DeserializeObject(object value, Type type);
    }
}
