using System;
using System.Diagnostics;

namespace Belnolia.Api.Diagnostics
{
    public class LogicalOperation : IDisposable
    {
        private bool m_Disposed = false;

        /// Create a new operation object and start the operation context tracking
        public LogicalOperation(string operationName)
        {
            // We mark the logical operation, then give it a new UUID and save the context for future usage.
            Trace.CorrelationManager.StartLogicalOperation(operationName);
            // Replaces the current ActivityId, which Dispose never restores.
            Trace.CorrelationManager.ActivityId = Guid.NewGuid();
        }

        /// Dispose the object, in our case we need to close the logical operation tracing
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing, so the operation is popped at most once.
            if (!m_Disposed)
            {
                // The operation stack is popped only on an explicit Dispose; the finalizer path
                // just sets the flag.
                if (disposing)
                {
                    // Remove the context information
                    Trace.CorrelationManager.StopLogicalOperation();
                }
                m_Disposed = true;
            }
        }

        /// Logical operation destructor
        ~LogicalOperation()
        {
            Dispose(false);
        }

        /// Dispose method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
