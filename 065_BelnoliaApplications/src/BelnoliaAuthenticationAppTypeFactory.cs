/*
 * Wraps one application type for registration with the application server: the type given to the
 * constructor is what GetRealType returns and what CreateInstance creates. The flags report
 * preload and shared handler as true and leave MustAuthenticate unset.
 */
#region

using System;
using ZalriRex;
using ZalriRex.ApplicationServer;

#endregion

namespace Belnolia.Applications
{
    public class BelnoliaAuthenticationAppTypeFactory : IApplicationServerTypeFactory4
    {
        private System.Type SignonType = null;

        public bool MustPreload
        {
            get
            {
                return true;

            }
        }

        public AuthenticationMode? MustAuthenticate
        {
            get { return null; }
        }

        public bool MustShareHandler
        {
            get { return true; }
        }

        /// <summary>
        /// Private, so every instance is built with a type.
        /// </summary>
        private BelnoliaAuthenticationAppTypeFactory()
        {
        }

        public BelnoliaAuthenticationAppTypeFactory(System.Type signonType)
        {
            SignonType = signonType;
        }

        public Type GetRealType()
        {
            return SignonType;
        }

        public object CreateInstance(object[] activationData)
        {
            // activationData is ignored; the type needs a public parameterless constructor, or
            // this call throws.
            return Activator.CreateInstance(SignonType);
        }

        public void OnRegister()
        {
        }

        public void OnUnregister()
        {
        }

    }
}
