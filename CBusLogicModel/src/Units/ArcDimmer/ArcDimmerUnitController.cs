using System;
using CBusLogicModel.Interface;
using SharpLogger;

namespace CBusLogicModel.Units.ArcDimmer
{
    /// <summary>
    /// Runs an ArcDimmer unit's load, save and reset for its dialog.
    /// </summary>
    public class ArcDimmerUnitController
    {
        private readonly IUserInterface ui;

        public ArcDimmerUnitController(IUserInterface ui, ArcDimmerUnit unit, CBusNetwork network)
        {
            this.ui = ui;
            Unit = unit;
            Network = network;
        }

        public ArcDimmerUnit Unit { get; private set; }

        public CBusNetwork Network { get; private set; }

        /// <summary>
        /// The host window handle.
        /// </summary>
        public IntPtr DelphiWindHandler { get; set; }

        /// <summary>
        /// Loads the unit while the dialog shows progress.
        /// </summary>
        public bool LoadUnit()
        {
            return RunWork("Loading Unit", () =>
            {
                Unit.LoadUnit();
                return Unit.LoadSucceeded;
            });
        }

        /// <summary>
        /// Asks the user where to save, takes the dialog's data into the unit and saves it there
        /// while the dialog shows progress. False when saving is disabled, the prompt is cancelled,
        /// no target is chosen or the save fails.
        /// </summary>
        public bool SaveUnit()
        {
            if (!ui.SavingEnabled)
                return false;

            var prompt = ui.SaveUnitPrompt();
            if (prompt == null || prompt.Save != true || !(prompt.SaveToDatabase || prompt.SaveToNetwork))
                return false;

            ui.FlushData();
            return RunWork("Saving Unit",
                () => Unit.SaveUnit(prompt.SaveToDatabase, prompt.SaveToNetwork, prompt.SaveEntireUnit));
        }

        /// <summary>
        /// Resets the unit's parameters to their defaults through C-Gate while the dialog shows
        /// progress; the dialog reloads its data afterwards.
        /// </summary>
        public bool ResetUnit()
        {
            return RunWork("Resetting Unit", () => Unit.ResetUnit());
        }

        // The dialog hands back its progress setter through reportProgress; the unit's progress is
        // passed on to it while the work runs.
        private bool RunWork(string caption, Func<bool> work)
        {
            Action<int> reportProgress = null;
            Action<int> forward = p =>
            {
                var report = reportProgress;
                if (report != null)
                    report(p);
            };
            Unit.LoadSaveProgress.ProgressChanged += forward;
            try
            {
                return ui.StartTimeConsumingWork(caption, work, ref reportProgress);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return false;
            }
            finally
            {
                Unit.LoadSaveProgress.ProgressChanged -= forward;
            }
        }
    }
}
