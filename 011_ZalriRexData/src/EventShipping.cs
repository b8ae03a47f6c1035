/*
 * Keeps a set of processing pools, each named by an id, and feeds event objects into them.
 * AddCallbackQueue creates one pool per id around the caller's WaitCallback. ShipTo places an
 * object on the pool for one id, and QueuePool returns a pool to outside callers. The event
 * methods in the other parts of this class loop over the registered ids and call ShipTo once per
 * id.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using ZalriRex.Tools;
using ZalriRex.Tools.Threading;
using ZalriRex.Tools.Diagnostics;

namespace ZalriRex.Data
{
    public partial class EventShipping : IEventShipping
    {
        #region Private Methods
        /// <summary>
        /// The indexer throws KeyNotFoundException for an id that has no pool, and that exception
        /// reaches the caller. Only ObjectDisposedException is swallowed. In that case the event is
        /// dropped for this one pool, and the caller's loop continues with the remaining ids.
        /// </summary>
        private void ShipTo(string id, object dataInfo)
        {            
            try
            {
                m_QueueProcessing[id].Enqueue(dataInfo);
            }
            catch (ObjectDisposedException) { }
        }
        #endregion
        #region Public Methods

        public QueueProcessingPool QueuePool(string id)
        {
            // An unknown id raises KeyNotFoundException. The catch logs the id and then the
            // exception, both at Error level, and returns null, so callers must check the result.
            try { return m_QueueProcessing[id]; }
            catch (Exception e)
            {
                m_Monitoring.Log("Problem getting queue id " + id, "EventShipping", MonitoringLevel.Error);
                m_Monitoring.Log(e.ToString(), "EventShipping", MonitoringLevel.Error);
                return null;
            }
        }

        public void AddCallbackQueue(string id, WaitCallback callbackVoid)
        {         
            // A repeated id does nothing: the first callback and pool stay in place, and the new
            // callbackVoid is ignored.
            if (!m_WaitCallback.TryGetValue(id, out var callback))
            {
                try
                {
                    // The callback is stored before the pool is built. If the QueueProcessingPool
                    // constructor throws, the id stays in m_WaitCallback without a pool, and later
                    // calls with that id are skipped by the TryGetValue check.
                    m_WaitCallback.Add(id, callbackVoid);
                    m_QueueProcessing.Add(id, new QueueProcessingPool(1, m_WaitCallback[id], "EventShipping Processing " + id, ThreadPriority.Normal));
                    // Only the pool named exactly "Reporting" receives counters and
                    // ExecuteSynchronously. Any other id keeps the pool's defaults.
                    if (id == "Reporting")
                    {
                        // The "as Boolean? == true" form treats a missing entry, a non-bool entry
                        // or false the same way, so counters are attached only when the entry is
                        // boxed true.
                        if (AppDomain.CurrentDomain.GetData("PerfCountersEnabled") as Boolean? == true)
                        {
                            m_QueueProcessing[id].QueueCounter = ReportingQueueLength;
                            m_QueueProcessing[id].ProcessingCounter = ReportingProcessingCounter;
                        }

                        m_QueueProcessing[id].ExecuteSynchronously = true;
                    }
                }
                catch (Exception e)
                {
                    m_Monitoring.Log("Error creating Queue", "EventShipping", MonitoringLevel.Error);
                    m_Monitoring.Log(e, "EventShipping", MonitoringLevel.Error);
                }
            }
        }

        #endregion
    }
}
