// Stand-in for System.DirectoryServices.AccountManagement of the .NET Framework, which Mono does not
// have: the types the DS mode of the LDAP sign-on (065 LdapAuthenticationApp) names, so that its other
// (LDAP) mode runs. There is no Windows principal store here: a PrincipalContext cannot be opened.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine = 0, Domain = 1, ApplicationDirectory = 2 }

    [Flags]
    public enum ContextOptions { Negotiate = 1, SimpleBind = 2, SecureSocketLayer = 4, Signing = 8, Sealing = 16, ServerBind = 32 }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        public PrincipalContext(ContextType contextType, string name)
        {
            throw new PlatformNotSupportedException("No " + contextType + " principal store (Windows directory services) on this platform");
        }

        public bool ValidateCredentials(string userName, string password) { throw new PlatformNotSupportedException(); }

        public bool ValidateCredentials(string userName, string password, ContextOptions options) { throw new PlatformNotSupportedException(); }

        public void Dispose() { }
    }
}
