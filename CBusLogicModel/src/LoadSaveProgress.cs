using System;

namespace CBusLogicModel
{
    /// <summary>
    /// Percentage (0-100) of the running load or save. A class, so callers can set Progress
    /// through the unit's property.
    /// </summary>
    public class LoadSaveProgress
    {
        private volatile int progress;

        /// <summary>
        /// Raised with the new value each time Progress is set.
        /// </summary>
        public event Action<int> ProgressChanged;

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                var handler = ProgressChanged;
                if (handler != null)
                    handler(value);
            }
        }
    }
}
