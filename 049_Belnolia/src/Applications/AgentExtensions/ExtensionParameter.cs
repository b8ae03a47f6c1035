/*
 * Describes one extension-function parameter as a data type and a name, both fixed at
 * construction; the private parameterless constructor leaves them unset.
 */
namespace Belnolia.Applications.AgentExtensions
{
    public class ExtensionParameter
    {
        private ExtensionParameter()
        {

        }

        public ExtensionParameter(SimpleDataType dataType, string name)
        {
            this.DataType = dataType;
            this.Name = name;
        }

        public SimpleDataType DataType { get; private set; }

        public string Name { get; private set; }
    }
}
