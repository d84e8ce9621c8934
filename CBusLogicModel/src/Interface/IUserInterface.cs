using System;

namespace CBusLogicModel.Interface
{
    /// <summary>
    /// What a unit controller needs from its dialog.
    /// </summary>
    public interface IUserInterface
    {
        ISaveUnitPromptResult SaveUnitPrompt();

        /// <summary>
        /// Runs action while showing progress; the dialog hands its progress setter back
        /// through reportProgress before action starts.
        /// </summary>
        bool StartTimeConsumingWork(string caption, Func<bool> action, ref Action<int> reportProgress);

        bool SavingEnabled { get; set; }

        void ReLoadData();

        void FlushData();
    }
}
