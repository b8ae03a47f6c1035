/*
 * Answers remoting lease renewal requests so the leased object stays alive, extending each lease
 * by the standard renew-on-call time until Release is set or no lease is given.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;

namespace ZenbeTix
{
	/// <summary>
	/// A Sponsor can be attached to a ILease, to keep it alive indefinitely.
	/// </summary>
    [Serializable]
    public class Sponsor : ISponsor
    {
        public bool Release { get; set; }
        public string Description { get; set; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public TimeSpan Renewal(ILease lease)
        {
            Console.WriteLine(String.Format("Renewing lease ({0} {1} {2})",lease != null ? (object)lease.CurrentLeaseTime : null,AppDomain.CurrentDomain.FriendlyName, Description));
            // Returning zero refuses renewal, so the lease can expire and the object can be
            // collected.
            if (lease == null || Release) return TimeSpan.Zero;

            return LifetimeServices.RenewOnCallTime;
        }
    }
}
