/*
 * Stands in for a monitoring sink by accepting every logging, alerting and context call and
 * discarding it, so callers can run without a real monitor. Every level-related property reports
 * MonitoringLevel.None or false, and the context is always empty. The only real state is a lock
 * counter, changed atomically by EnterLock and LeaveLock so that concurrent callers still get
 * consistent counts.
 */
using System;
using System.Threading;

namespace ZalriRex.ApplicationServer.Diagnostics {
    public class NullMonitoring : IMonitoring {
        #region Private Fields
        /// <summary>
        /// Net count of EnterLock calls minus LeaveLock calls, touched only through Interlocked so
        /// threads can share it without a lock.
        /// </summary>
        private int m_LockCount;
        #endregion

        #region Public Properties
        /// <summary>
        /// The setter ignores its value, so reading back after a write still gives None.
        /// </summary>
        public MonitoringLevel LogLevel {
            get {
                return MonitoringLevel.None;
            }
            set {
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each Log and Alert overload ignores every argument, null included, and returns at once.
        /// </summary>
        public void Log(string text) {
        }
        public void Log(string text, MonitoringLevel level) {
        }
        public void Log(string text, string context) {
        }
        public void Log(string text, string context, MonitoringLevel level) {
        }
        public void Log(object item) {
        }
        public void Log(object item, MonitoringLevel level) {
        }
        public void Log(object item, string context) {
        }
        public void Log(object item, string context, MonitoringLevel level) {
        }
        public void Log(byte[] data) {
        }
        public void Log(byte[] data, MonitoringLevel level) {
        }
        public void Log(byte[] data, string context) {
        }
        public void Log(byte[] data, string context, MonitoringLevel level) {
        }
        public void Log(Exception item) {
        }
        public void Log(Exception item, MonitoringLevel level) {
        }
        public void Log(Exception item, string context) {
        }
        public void Log(Exception item, string context, MonitoringLevel level) {
        }
        public void EnterContext(string context) {
        }
        public void LeaveContext() {
        }
        /// <summary>
        /// A new empty array is built on each read, so one caller changing it cannot affect what
        /// another sees.
        /// </summary>
        public string[] Context {
            get {
                return new string[0];
            }
        }
        /// <summary>
        /// Stays empty even after EnterContext, since no context is ever recorded.
        /// </summary>
        public string ContextString {
            get {
                return String.Empty;
            }
        }
        public MonitoringLevel AlertLevel {
            get {
                return MonitoringLevel.None;
            }
        }
        public void Alert(string text) {
        }
        public void Alert(string text, MonitoringLevel level) {
        }
        public void Alert(string text, string context) {
        }
        public void Alert(string text, string context, MonitoringLevel level) {
        }
        public void Alert(object item) {
        }
        public void Alert(object item, MonitoringLevel level) {
        }
        public void Alert(object item, string context) {
        }
        public void Alert(object item, string context, MonitoringLevel level) {
        }
        public void Alert(byte[] data) {
        }
        public void Alert(byte[] data, MonitoringLevel level) {
        }
        public void Alert(byte[] data, string context) {
        }
        public void Alert(byte[] data, string context, MonitoringLevel level) {
        }
        public void Alert(Exception item) {
        }
        public void Alert(Exception item, MonitoringLevel level) {
        }
        public void Alert(Exception item, string context) {
        }
        public void Alert(Exception item, string context, MonitoringLevel level) {
        }
        public bool LogAlerts {
            get {
                return false;
            }
        }
        /// <summary>
        /// Returns the count after the increment: two EnterLock calls from zero return 1, then 2.
        /// </summary>
        public int EnterLock() {
            return Interlocked.Increment(ref m_LockCount);
        }
        public int EnterLock(string context) {
            // EnterContext does nothing here, so only the count changes.
            EnterContext(context);
            return Interlocked.Increment(ref m_LockCount);
        }
        /// <summary>
        /// Returns the count after the decrement; nothing keeps it from going below zero.
        /// </summary>
        public int LeaveLock() {
            return Interlocked.Decrement(ref m_LockCount);
        }
        #endregion
    }
}
