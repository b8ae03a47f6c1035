namespace App.Protection
{
    /// <summary>
    /// ProfileBinding is a class that represents a relationship between
    /// a queue adjustment and a destination
    /// </summary>
    internal sealed class ProfileBinding
    {
        #region Attributes
        /// <summary>
        /// A reference to the caller's profile, so several bindings can share one profile and see
        /// its list changes.
        /// </summary>
        private RoutingProfile queueAdjustment;

        /// <summary>
        /// The weight is stored as given with no range check, and this class never changes it.
        /// </summary>
        private float weight;

        /// <summary>
        /// These three flags start false and change only through their setters. This class never
        /// resets them or ties one to another, so callers must keep them consistent.
        /// </summary>
        private bool hasAdjustmentApplied;

        private bool modified;

        private bool applied;
        #endregion

        #region Public Methods
        /// <summary>
        /// A Constructor that takes a queue adjustment and a weight.
        /// </summary>
        /// <param name="queueAdjustment"></param>
        /// <param name="weight"></param>
        internal ProfileBinding(RoutingProfile queueAdjustment, float weight)
        {
            this.queueAdjustment = queueAdjustment;
            this.weight = weight;
            // The modified and applied flags are not set here and start false by default.
            hasAdjustmentApplied = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The queue adjustment weight
        /// </summary>
        /// <value></value>
        internal float QueueAdjRelationshipWeight => weight;

        /// <summary>
        /// This property returns the queue adjustment.
        /// </summary>
        /// <value></value>
        internal RoutingProfile QueueAdjustment => queueAdjustment;

        /// <summary>
        /// Determines if an adjustment has been applied to the adjustment relationship.
        /// </summary>
        /// <value></value>
        internal bool HasAdjustmentApplied {
            set => hasAdjustmentApplied = value;
            get => hasAdjustmentApplied;
        }

        /// <summary>
        /// Determines whether or not the queue adjustment has been modified.
        /// </summary>
        /// <value></value>
        internal bool QueueAdjR_Modified
        {
            get => modified;
            set => modified = value;
        }
        
        /// <summary>
        /// Marks when an adjustment has been applied.
        /// </summary>
        /// <value></value>
        internal bool QueueAdjR_Applied
        {
            get => applied;
            set => applied = value;
        }
        #endregion
    }
}
