namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Populated by the <see cref="ACD.DistributionFound"/> event
    /// </summary>
    public class DistributionFoundArgs : ContactAgentArgs
    {
        /// <summary>
        /// Gets or sets the team id.
        /// </summary>
        /// <value>
        /// The team id.
        /// </value>
        public string TeamId { get; set; }

        /// <summary>
        /// Gets or sets the information string.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Info { get; set; }
    }
}
