using System;

namespace Belnolia.Api
{
    /// <summary>
    /// Marks the controllers of the API (the modules the core info lists).
    /// </summary>
    public interface IApiInterface
    {
    }

    /// <summary>
    /// The API version a controller belongs to ("major.minor"): the core info lists it, and the swagger
    /// document of docs/{major}.{minor}/swagger holds the controllers of that version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }

        public string VersionString { get { return Major + "." + Minor; } }
    }
}

namespace Belnolia.Api.Annotations
{
    /// <summary>
    /// A response an action may give, for the swagger document: its status code, the type of its body
    /// (none when absent or void) and a description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(System.Net.HttpStatusCode statusCode)
            : this(statusCode, null)
        {
        }

        public SwaggerResponseAttribute(System.Net.HttpStatusCode statusCode, Type type)
        {
            StatusCode = ((int)statusCode).ToString();
            Type = type;
        }

        public string StatusCode { get; private set; }
        public Type Type { get; private set; }
        public string Description { get; set; }
        public bool IsNullable { get; set; }
    }
}
