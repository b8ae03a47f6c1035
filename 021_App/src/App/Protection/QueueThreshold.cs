using System;
using ZalriRex.ACD;

namespace App.Protection
{
    /// <summary>
    /// QueueThreshold represents a basic Source-Target Queue Adjustment.
    /// </summary>
    internal sealed class QueueThreshold
    {
        #region Attributes
        /// <summary>
        /// The queue that this adjustment will apply to.
        /// </summary>
        private Queue queue;

        /// <summary>
        /// The percentage adjustment either positive or negative. This is mapped from the specified
        /// Factor in the configured CSV file.
        /// </summary>
        private float adjustmentFactor;

        /// <summary>
        /// The net AdjustedFactor to apply to a given queue, represents the
        /// preference to route to a queue over other queues that have access to the same agents.
        /// </summary>
        private float adjustedFactor;

        /// <summary>
        /// The schedule to manage the queue adjustment.
        /// </summary>
        private G schedule;

        /// <summary>
        /// Upper call count limit; above it the adjustment is not applied.
        /// </summary>
        private float callUpperLimit;

        /// <summary>
        /// Lower call count limit; below it the adjustment is not applied.
        /// </summary>
        private float callLowerLimit;
        #endregion

        #region Public Methods
        /// <summary>
        /// A Constructor that takes a Queue, an Adjustment Factor, a schedule
        /// and the call count limits for the various calculations to take place.
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="adjustmentFactor"></param>
        /// <param name="schedule"></param>
        /// <param name="upperLimit"></param>
        /// <param name="lowerLimit"></param>
        internal QueueThreshold(Queue queue, float adjustmentFactor, G schedule, float upperLimit,
            float lowerLimit)
        {
            // The limits are stored without checks. A negative value means "no bound" in
            // GetEffectiveValue, so negatives are never rejected.
            this.queue = queue;
            this.adjustmentFactor = adjustmentFactor;
            this.schedule = schedule;
            callUpperLimit = upperLimit;
            callLowerLimit = lowerLimit;
        }

        /// <summary>
        /// This property allows you to get the cached Queue Adjustment
        /// The adjustment can be positive or negative.  This actually returns the
        /// VariableAdjustmentFactor because for a queue adjustment relationship this is the
        /// factor to apply when the schedule criteria is met.
        /// </summary>
        /// <value></value>
        internal float QueueVariableAdjustmentFactor => adjustedFactor;

        /// <summary>
        /// This property allows you to get the queue that this queue adjustment applies to.
        /// </summary>
        /// <value></value>
        internal Queue Queue => queue;

        /// <summary>
        /// This property allows you to get the schedule that this queue adjustment applies to.
        /// </summary>
        /// <value></value>
        internal G Schedule => schedule;
        #endregion

        #region Internal Methods
        /// <summary>
        /// This is used to adjust the queue adjustment during application
        /// at a given DateTime.
        /// </summary>
        /// <param name="dt"></param>
        internal void Refresh(DateTime dt)
        {
            // A null schedule means the factor applies at every time.
            if (schedule != null)
            {
                // When the schedule's A check fails, the cached factor is zeroed.
                // GetEffectiveValue then yields 0 for any call count until a later Refresh passes
                // the check.
                if (!schedule.A(dt))
                {
                    adjustedFactor = 0;
                    return;
                }
            }

            //reset the queue adjustments.
            adjustedFactor = adjustmentFactor;
        }

        /// <summary>
        /// Use the QueueThreshold's call count limits
        /// to determine if the adjustment should take effect based on current criteria and
        /// return the adjusted value to be used in the calculations.
        /// </summary>
        /// <param name="callCount"></param>
        /// <returns></returns>
        internal float GetEffectiveValue(float callCount)
        {
            // A negative lower limit disables the lower bound. The upper bound is then enforced
            // only when positive, so an upper limit of 0 also means unbounded. For example, with
            // lower -1 and upper 10, 11 calls give 0 and 10 calls give the factor.
            if (callLowerLimit < 0)
            {
                if ( callUpperLimit > 0 && callUpperLimit < callCount)
                {
                    return 0;
                }

                // This is the value cached by the last Refresh, which is 0 until Refresh has run.
                return QueueVariableAdjustmentFactor;
            }

            // A negative upper limit disables the upper bound. The lower bound stays inclusive, so
            // with lower 5 exactly 5 calls still get the factor.
            if (callUpperLimit < 0)
            {
                if (callLowerLimit > callCount)
                {
                    return 0;
                }

                return QueueVariableAdjustmentFactor;
            }

            // With both limits non-negative, the range is inclusive at both ends and an upper
            // limit of 0 is a real bound. For example, lower 0 and upper 0 passes only a count of
            // exactly 0.
            if (callLowerLimit > callCount || callUpperLimit < callCount)
            {
                return 0;
            }

            return QueueVariableAdjustmentFactor;
        }
        #endregion
    }
}
