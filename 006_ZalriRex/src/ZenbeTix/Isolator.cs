using System;
using System.Diagnostics;
using System.Runtime.Remoting.Lifetime;

namespace ZenbeTix
{
    /// <summary>
    /// Hosts one instance of a type in its own AppDomain and hands out shielded proxies to it;
    /// disposing unloads the whole domain.
    /// </summary>
    public class Isolator<T> : IDisposable where T : class
    {
        public string FullTypeName { get; internal set; }

        AppDomain m_IsolatedDomain = null;

        ILease m_LeaseHelper = null;
        ILease m_LeaseRemoted = null;

        Sponsor m_SponsorHelper = null;
        Sponsor m_SponsorRemoted = null;

        T m_Remoted = default(T);


        public Isolator(string fullTypeName)
        {
            FullTypeName = fullTypeName;

            System.Diagnostics.Trace.WriteLine(String.Format("Loading domain {0}", FullTypeName), "Isolator");

            // The name must be "Type, Assembly"; a name without a comma throws here, before any
            // domain is created. Only the first two comma parts are used, so version or key parts
            // after the assembly name are dropped.
            var classInfo = fullTypeName.Split(',');
            var asm_name = classInfo[1].Trim();
            var type_name = classInfo[0].Trim();
            // The new domain copies this domain's setup, so it probes the same base directory and
            // config file.
            m_IsolatedDomain = AppDomain.CreateDomain(fullTypeName, null, AppDomain.CurrentDomain.SetupInformation);

            // must create the object in the new app domain so the correct assembly is loaded
            var remotingHelper = (RemotingHelper)m_IsolatedDomain.CreateInstance(typeof(RemotingHelper).Assembly.FullName, typeof(RemotingHelper).FullName).Unwrap();

            // register a Sponsor to keep it alive
            m_LeaseHelper = remotingHelper.GetLifetimeService() as ILease;            
            // Both objects cross the domain boundary, so without a sponsor their leases expire and
            // later calls through the proxy fail.
            m_SponsorHelper = new Sponsor() { Description = "helper" };
            if (m_LeaseHelper != null)
                m_LeaseHelper.Register(m_SponsorHelper);
            
            // If the type cannot be created or is not a T, the domain is unloaded so no empty
            // domain is left behind.
            try
            {
                // create the isolated object in the new app domain
                m_Remoted = remotingHelper.CreateInstance(asm_name, type_name) as T;

                // register a Sponsor to keep it alive
                m_LeaseRemoted = (m_Remoted as MarshalByRefObject).GetLifetimeService() as ILease;                
                // The two sponsors keep their leases renewing until they are marked Release; this
                // class never sets it.
                m_SponsorRemoted = new Sponsor();

                if (m_LeaseRemoted != null)
                    m_LeaseRemoted.Register(m_SponsorRemoted);
            }
            finally
            {
                // clean everything up, something went wrong
                if (m_Remoted == null && m_IsolatedDomain != null)
                {
					// Unloading does not clear the field, so a later Dispose tries to unload the
					// same domain again and its failure is only traced.
					AppDomain.Unload(m_IsolatedDomain);                    
                }



            }
        }


        /// <summary>
        /// Returns an object with its calls protected from any exception in the real object or AppDomain.
        /// </summary>
        public T Remoted { get { return SecurizingProxy<T>.Create(m_Remoted); } }


        /// <summary>
        /// Has this class been disposed??
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// standard destructor.
        /// </summary>
        ~Isolator()
        {
            // call the other dispose with parameter false. This is called by gc
            Dispose(false);
        }

        /// <summary>
        /// Dispose the object, call this manually to get rid of the object.
        /// </summary>
        public void Dispose()
        {
            // call the other dispose with parameter true. This is called manualy
            Dispose(true);
            // gc does NOT need to call the destructor method when this method is called manually.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose unloads the domain; the finalizer path does nothing, because
        /// the domain may not be touched safely from the finalizer thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // If disposing equals true, dispose managed resources
                if (disposing)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("Unloading domain {0}", FullTypeName), "Isolator");
                    // Dispose of Managed resources
                    if (m_IsolatedDomain != null)
                    {
                        try
                        {
                            AppDomain.Unload(m_IsolatedDomain);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.ToString(), "Isolator");                            
                        }
                    }

                    // IsDisposed stays false on the finalizer path, so a Dispose after that would
                    // still run the unload.
                    IsDisposed = true;
                }
            }
        }
    }
}
