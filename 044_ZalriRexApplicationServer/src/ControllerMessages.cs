using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Data;
using ZalriRex.Dispatcher;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Called from whenever a contact is placed on queue and eligible agents are searched.
    /// </summary>
    public delegate void DistributionFoundDelegate(object sender, DistributionFoundArgs args);
    /// <summary>
    /// Called whenever a contact cannot be distributed to an available agent and directed by high level call flow instructions to reside at a specific position in a queue.
    /// </summary>
    public delegate void QueuePositionChangedDelegate(object sender, QueueDetailArgs args);
    /// <summary>
    /// Called whenever a contact is enqueued.
    /// </summary>
    public delegate void EnqueuedDelegate(object sender, QueueArgs args);
    /// <summary>
    /// Called whenever a contact is dequeued.
    /// </summary>
    public delegate void DequeuedDelegate(object sender, DequeueArgs args);
    /// <summary>
    /// Called when a contact is forwarded in a conference.
    /// </summary>
    public delegate void ContactForwardedDelegate(object sender, ForwardArgs args);

    public enum ForwardDestinationType
    {
        Unknown = 0,
        Queue,
        External,
        // A destination given directly as an agent or queue id.
        Direct,
        // The other spelling the tree uses for a destination whose type is not known yet.
        NotDefined = Unknown,
    }

    public class ControllerMessages
    {
        private ZalriRex.ApplicationServer.Diagnostics.IMonitoring m_Monitoring;
    
        private DispatcherClient m_DispatcherClient;
        // Fields
        private ACD m_Acd;
        private Contacts m_Contacts;
        private Agents m_Agents;

        private string m_ServiceName;
        private string m_ControllerId;

        public ZalriRex.ApplicationServer.Diagnostics.IMonitoring Monitoring
        {
            get { return m_Monitoring; }
            set { m_Monitoring = value; }
        }

        internal string ControllerName
        {
            get
            {
                return this.m_ServiceName;
            }
        }

        public DispatcherClient DispatcherClient
        {
            get { return m_DispatcherClient; }
        }

        public ControllerMessages(IDispatcher mainDispatcher, string controllerName, string controllerId)
        {
            this.m_ControllerId = controllerId;
            this.m_ServiceName = controllerName;
            // Receives all dispatcher event types except CommitCommand and keeps data in memory.
            m_DispatcherClient = new DispatcherClient(mainDispatcher, DispatcherItemTypes.Server, DispatcherEventTypes.All & ~DispatcherEventTypes.CommitCommand, DispatcherDataModes.Memory);

            try
            {
                // The controller item may already exist if the home controller registered this id.
                // The failure is swallowed so that construction can go on.
                m_DispatcherClient.AddItem(DispatcherItemTypes.Controller, controllerId);
            }
            catch
            {
                // Ignore any error adding the controller dispatcher object.  The home controller is likely using this controller id already
            }

            // The order matters: the dispatcher client must exist first, because each of these
            // constructors registers trigger targets on it.
            this.m_Acd = new ACD(this);
            this.m_Contacts = new Contacts(this);
            this.m_Agents = new Agents(this);
        }

        public ControllerMessages(IDispatcher mainDispatcher, string serviceId)
            : this(mainDispatcher, "DispatcherMessages", serviceId)
        {
        }

        public ControllerMessages(IDispatcher mainDispatcher)
            : this(mainDispatcher, "DispatcherMessages", Guid.NewGuid().ToString("N"))
        {
        }


        public string ControllerId
        {
            get 
            {
                return this.m_ControllerId;
            }
        }

        public ACD ACD 
        {
            get
            {
                return this.m_Acd;
            }
        }

        public Contacts Contacts 
        {
            get
            {
                return this.m_Contacts;
            }
        }

        public Agents Agents 
        {
            get
            {
                return this.m_Agents;
            }
        }
    }
}
