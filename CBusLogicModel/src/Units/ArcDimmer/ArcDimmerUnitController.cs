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

        public bool LoadUnit()
        {
            throw new NotImplementedException();
        }

        public bool SaveUnit()
        {
            throw new NotImplementedException();
        }

        public bool ResetUnit()
        {
            throw new NotImplementedException();
        }
    }
}
