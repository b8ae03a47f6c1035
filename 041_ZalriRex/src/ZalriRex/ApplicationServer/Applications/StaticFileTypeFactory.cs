/*
 * StaticFileTypeFactory is the application-server factory for StaticFile, reporting that type and
 * creating new instances of it.
 */
namespace ZalriRex.ApplicationServer.Applications
{
    public class StaticFileTypeFactory : IApplicationServerTypeFactory
    {
        public StaticFileTypeFactory()
        {
        }

        #region IApplicationServerTypeFactory Members

        public System.Type GetRealType()
        {
            return typeof(StaticFile);
        }

        /// <summary>
        /// Each call creates a new instance, and activationData is ignored.
        /// </summary>
        public object CreateInstance(object[] activationData)
        {
            return new StaticFile();
        }

        #endregion
    }
}
