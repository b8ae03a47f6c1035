/*
 * Holds a snapshot of one database's recovery state and its log shipping details.
 * LogShipping.GetStatus fills it through the internal setters, and IsActive and ToString derive a
 * summary from it.
 */
using System;

namespace ZalriRex.ContextData
{
    public class LogShippingStatus
    {
        /// <summary>
        /// These hold the raw sys.databases codes behind the State and RecoveryModel text.
        /// </summary>
        internal int RecoveryCode { get; set; }
        internal int StateCode { get; set; }

        public string DatabaseName { get; internal set; }
        public string State { get; internal set; }
        public string RecoveryModel { get; internal set; }

        public Guid PrimaryID { get; internal set; }
        public string PrimaryLocalPath { get; internal set; }
        public string PrimaryNetworkPath { get; internal set; }

        public Guid SecondaryID { get; internal set; }
        public string SecondaryLocalPath { get; internal set; }
        public string SecondaryNetworkPath { get; internal set; }

        public DateTime LastBackupTime { get; internal set; }
        public DateTime LastRestoreTime { get; internal set; }

        public LogShippingStatus(string databaseName)
        {
            this.DatabaseName = databaseName;
        }

        /// <summary>
        /// True once the primary's help procedure returned a row; otherwise PrimaryID stays
        /// Guid.Empty.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !(this.PrimaryID.Equals(Guid.Empty));
            }
        }

        /// <summary>
        /// For example: "Sales (ONLINE, FULL): LOGSHIPPING (&lt;last restore time&gt;)". The
        /// restore time appears only when a secondary id was found; otherwise "N/A" is shown.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}, {2}): {3} ({4})",
                this.DatabaseName,
                this.State,
                this.RecoveryModel,
                IsActive ? "LOGSHIPPING" : "NONE",
                SecondaryID.Equals(Guid.Empty) ? "N/A" : this.LastRestoreTime.ToString()
            );
        }
    }
}
