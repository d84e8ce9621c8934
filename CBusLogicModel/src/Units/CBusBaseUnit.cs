using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SharpCGateCommunicator;
using SharpLogger;

namespace CBusLogicModel.Units
{
    /// <summary>
    /// A C-Bus unit programmed through C-Gate's programming (pp) commands: its parameters are
    /// loaded into Parameters and the changed ones are saved back to the unit and/or the
    /// database.
    /// </summary>
    public abstract class CBusBaseUnit : CBusBaseModel
    {
        #region Construction

        /// <param name="progName">name of C-Gate's programming session; empty: one made from the addresses</param>
        protected CBusBaseUnit(string projectName, string networkAddress, string unitAddress, string progName,
            bool databaseUnit, CBusNetwork network, string unitCaption)
        {
            ProjectName = projectName;
            NetworkAddress = networkAddress;
            UnitAddress = unitAddress;
            DatabaseUnit = databaseUnit;
            Network = network;
            UnitCaption = unitCaption;
            ProgName = string.IsNullOrEmpty(progName)
                ? string.Format("prog_{0}_{1}_{2}", projectName, networkAddress, unitAddress)
                : progName;
            LockName = "lock_" + ProgName;
            LoadSaveProgress = new LoadSaveProgress();
            Parameters = new List<PPAttribute>();
        }

        #endregion

        #region Properties

        public string UnitAddress { get; private set; }

        public int AddressAsInt
        {
            get
            {
                int value;
                return int.TryParse(UnitAddress, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
            }
        }

        public string UnitCaption { get; private set; }

        /// <summary>
        /// The unit was opened from the project database.
        /// </summary>
        public bool DatabaseUnit { get; private set; }

        public CBusNetwork Network { get; private set; }

        public string ProgName { get; private set; }

        public string LockName { get; private set; }

        /// <summary>
        /// C-Gate object path of the unit, e.g. //HOME/254/p/10.
        /// </summary>
        public string UnitPath
        {
            get { return "//" + ProjectName + "/" + NetworkAddress + "/p/" + UnitAddress; }
        }

        public LoadSaveProgress LoadSaveProgress { get; private set; }

        public bool LoadSucceeded { get; private set; }

        /// <summary>
        /// The programming parameters, as last loaded.
        /// </summary>
        public List<PPAttribute> Parameters { get; private set; }

        #endregion

        #region Load and save

        public void LoadUnit()
        {
            throw new NotImplementedException();
        }

        public bool SaveUnit(bool database, bool physical, bool entireUnit)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resets the unit's parameters to their defaults through C-Gate and reloads them.
        /// </summary>
        public bool ResetUnit()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the labels of the groups the unit's keys show (parameters KeyGroup*, value
        /// "app/group") to the unit, optionally clearing its labels first.
        /// </summary>
        public bool SaveDlt(bool clearFirst)
        {
            throw new NotImplementedException();
        }

        public void ResetLoadSaveProgress()
        {
            LoadSaveProgress.Progress = 0;
        }

        #endregion

        #region Single requests

        /// <summary>
        /// Reads a parameter through C-Gate: fromUnit asks the unit on the network (get), else
        /// the programming session (pp get). Null when C-Gate gives no value.
        /// </summary>
        public string GetParameterFromCGate(string name, bool fromUnit)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Has C-Gate synchronise the unit's programming with the database (do psync).
        /// </summary>
        public bool DoPSync()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
