namespace App.Protection
{
    using System.Collections.Generic;

    /// <summary>
    /// Groups the queue adjustments taken from one file in one directory, together with the time
    /// they were loaded in minutes. No field is validated, and nothing here reads the file or
    /// checks the time.
    /// </summary>
    internal sealed class RoutingProfile
    {
        #region Local Attributes
        /// <summary>
        /// The files name of the file containing the queue adjustments.
        /// </summary>
        private string filename;
        
        /// <summary>
        /// The directory in which to look for queue adjustment files.
        /// </summary>
        private string directory;

        /// <summary>
        /// Last time the adjustment files were loaded.
        /// </summary>
        private float appTimeMinutes;
        #endregion

        #region Attributes
        /// <summary>
        /// A List of Queue Adjustment objects.
        /// </summary>
        private List<QueueThreshold> thresholds = new List<QueueThreshold>();
        #endregion

        #region Public Methods
        /// <summary>
        /// This is a simple constructor which passes in the given
        /// filename and directory.
        /// </summary>
        /// <param name="filename">The adjustment file name.</param>
        /// <param name="directory">The directory in which to seek the adjustment files.</param>
        /// <param name="appTimeMinute">The time at which the files are loaded.</param>
        internal RoutingProfile(string filename, string directory, float appTimeMinute)
        {
            this.filename = filename;
            appTimeMinutes = appTimeMinute;
            this.directory = directory;
        }

        /// <summary>
        /// Sets the time at which the files are loaded.
        /// </summary>
        /// <param name="ftime"></param>
        internal void SetWeight(float ftime)
        {
            // SetWeight changes only the load time. It touches no weight, and the thresholds list
            // is left as it is.
            appTimeMinutes = ftime;
        }

        /// <summary>
        /// This is to set the QueueAdjustment List
        /// </summary>
        /// <param name="list"></param>
        internal void SetThresholds(List<QueueThreshold> list)
        {
            // The list is stored by reference, not copied, so later changes made by the caller
            // show up through QueueAdjustmentList. A null list is kept as given.
            thresholds = list;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Directory containing the config files.
        /// </summary>
        /// <value></value>
        internal string Directory => directory;

        /// <summary>
        /// Last time the files were loaded.
        /// </summary>
        /// <value></value>
        internal float AppTimeMinutes => appTimeMinutes;

        /// <summary>
        /// The filename of the queue adjustment file.
        /// </summary>
        /// <value></value>
        internal string Filename => filename;

        /// <summary>
        /// List of in memory queue adjustments.
        /// </summary>
        /// <value></value>
        internal List<QueueThreshold> QueueAdjustmentList => thresholds;
        #endregion
    }
}
