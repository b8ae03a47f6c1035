namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Populated by the <see cref="Agents.Replying"/>
    /// </summary>
    public class ReplyArgs : ContactAgentArgs
    {
        /// <summary>
        /// Gets or sets the email destination.
        /// </summary>
        /// <value>
        /// The destination.
        /// </value>
        public string Destination { get; set; }

        /// <summary>
        /// Gets or sets the type of the destination.
        /// </summary>
        /// <value>
        /// The type of the destination.
        /// </value>
        public ForwardDestinationType DestinationType { get; set; }
    }

    /// <summary>
    /// Populated by the <see cref="Agents.Forwarding"/>
    /// </summary>
    public class ForwardArgs : ReplyArgs
    {
        /// <summary>
        /// Gets or sets the delay in seconds when placing the email back into the ICM before being processed.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public int Delay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if a reply should be sent to the original sender.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [send reply]; otherwise, <c>false</c>.
        /// </value>
        public bool SendReply { get; set; }
    }
}
