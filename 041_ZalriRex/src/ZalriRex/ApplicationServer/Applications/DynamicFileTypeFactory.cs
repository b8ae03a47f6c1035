/*
 * DynamicFileTypeFactory is the application-server factory for DynamicFile, reporting that type
 * and creating new instances of it.
 */
namespace ZalriRex.ApplicationServer.Applications
{
    public class DynamicFileTypeFactory : IApplicationServerTypeFactory
    {
        public DynamicFileTypeFactory()
        {
        }

        #region IApplicationServerTypeFactory Members

        public System.Type GetRealType()
        {
            return typeof(DynamicFile);
        }

        /// <summary>
        /// Each call creates a new instance, and activationData is ignored.
        /// </summary>
        public object CreateInstance(object[] activationData)
        {
            return new DynamicFile();
        }

        #endregion
    }
}
