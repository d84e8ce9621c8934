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

        /// <summary>
        /// Reads the unit's parameters (those the network database lists) into Parameters: a
        /// database unit from C-Gate's database (dbget), else from the unit through a programming
        /// session (pp lock, pp start, pp load all with progress, pp get, pp end, pp unlock).
        /// LoadSucceeded tells the outcome.
        /// </summary>
        public void LoadUnit()
        {
            LoadSucceeded = false;
            ResetLoadSaveProgress();
            var names = Network == null ? null : Network.GetUnitParameterNames(UnitAddress);
            if (names == null)
            {
                Log.Debug("Unit {0} is not in the network database", UnitPath);
                return;
            }

            List<KeyValuePair<string, string>> values = null;
            if (DatabaseUnit)
            {
                try
                {
                    values = ReadDatabase(CGateCommunicatorFactory.Connection, names);
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                }
            }
            else
            {
                RunSession(connection =>
                {
                    if (!Check(connection.PPLoadAll(ProgName, UnitPath, ReportProgress), "pp load"))
                        return false;
                    values = ReadParameters(connection, names);
                    return values != null;
                });
            }
            if (values == null)
                return;

            lock (Parameters)
            {
                Parameters.Clear();
                Parameters.AddRange(values.Select(kv => new PPAttribute(kv.Key, kv.Value)));
            }
            LoadSaveProgress.Progress = 100;
            LoadSucceeded = true;
        }

        /// <summary>
        /// Writes the parameters whose values differ from the target's (all of them with
        /// entireUnit) to the unit through a programming session (physical: pp lock, pp start,
        /// pp load all, pp get, pp set, pp save with progress, pp end, pp unlock) and/or into
        /// C-Gate's database, then saved with the project (database: dbget, dbset, project save).
        /// So a unit loaded from the database is transferred to the unit and the other way round.
        /// False on any failed step.
        /// </summary>
        public bool SaveUnit(bool database, bool physical, bool entireUnit)
        {
            ResetLoadSaveProgress();
            List<PPAttribute> parameters;
            lock (Parameters)
                parameters = Parameters.ToList();
            var names = parameters.Select(p => p.Name).ToList();

            if (physical && parameters.Count > 0)
            {
                var saved = RunSession(connection =>
                {
                    var toSave = parameters;
                    if (!entireUnit)
                    {
                        if (!Check(connection.PPLoadAll(ProgName, UnitPath, null), "pp load"))
                            return false;
                        var current = ReadParameters(connection, names);
                        if (current == null)
                            return false;
                        toSave = Differing(parameters, current);
                    }
                    if (toSave.Count == 0)
                        return true;
                    foreach (var attr in toSave)
                    {
                        if (!Check(connection.PPSet(ProgName, attr.Name, attr.Value), "pp set " + attr.Name))
                            return false;
                    }
                    return Check(connection.PPSave(ProgName, UnitPath, toSave.Select(p => p.Name).ToList(), ReportProgress), "pp save");
                });
                if (!saved)
                    return false;
            }

            if (database && parameters.Count > 0)
            {
                try
                {
                    var connection = CGateCommunicatorFactory.Connection;
                    var toSave = parameters;
                    if (!entireUnit)
                    {
                        var current = ReadDatabase(connection, names);
                        if (current == null)
                            return false;
                        toSave = Differing(parameters, current);
                    }
                    foreach (var attr in toSave)
                    {
                        if (!Check(connection.DBSet(UnitPath + "/" + attr.Name, attr.Value), "dbset " + attr.Name))
                            return false;
                    }
                    if (toSave.Count > 0 && !Check(connection.ProjectSave(ProjectName), "project save"))
                        return false;
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    return false;
                }
            }

            LoadSaveProgress.Progress = 100;
            return true;
        }

        /// <summary>
        /// Has C-Gate reset the unit's parameters to their defaults and puts those into
        /// Parameters as changes; saving the unit makes them take effect.
        /// </summary>
        public bool ResetUnit()
        {
            ResetLoadSaveProgress();
            List<string> names;
            lock (Parameters)
                names = Parameters.Select(p => p.Name).ToList();
            if (names.Count == 0)
            {
                Log.Debug("Unit {0} has no loaded parameters to reset", UnitPath);
                return false;
            }

            return RunSession(connection =>
            {
                if (!Check(connection.PPLoadAll(ProgName, UnitPath, ReportProgress), "pp load")
                    || !Check(connection.PPResetToDefaults(ProgName), "pp reset_to_defaults"))
                    return false;
                var values = ReadParameters(connection, names);
                if (values == null)
                    return false;
                lock (Parameters)
                {
                    foreach (var kv in values)
                        Parameters.First(p => p.Name == kv.Key).Value = kv.Value;
                }
                LoadSaveProgress.Progress = 100;
                return true;
            });
        }

        /// <summary>
        /// Sends the labels the unit's keys show to the unit: for each parameter
        /// Key&lt;n&gt;GroupAddress, the group's name on the unit's application (parameter
        /// Application, else lighting 56); on a trigger application, each level's name by its
        /// action selector. The language is the network's default language. clearFirst clears
        /// the unit's labels before.
        /// </summary>
        public bool SaveDlt(bool clearFirst)
        {
            ResetLoadSaveProgress();
            List<PPAttribute> keys;
            string appAddress;
            lock (Parameters)
            {
                keys = Parameters.Where(p => p.Name.StartsWith("Key", StringComparison.OrdinalIgnoreCase)
                                             && p.Name.EndsWith("GroupAddress", StringComparison.OrdinalIgnoreCase)).ToList();
                var app = Parameters.FirstOrDefault(p => p.Name == "Application");
                appAddress = app == null || string.IsNullOrEmpty(app.Value) ? LightingAppAddress : app.Value;
            }

            int language;
            if (Network == null || !int.TryParse(Network.DefaultLanguage, NumberStyles.Integer, CultureInfo.InvariantCulture, out language))
                language = 0;
            var application = Network == null ? null : Network.FindApplication(appAddress);
            var trigger = application != null && CBusApplication.IsTriggerAddress(application.AddressAsInt) || appAddress == "255";

            try
            {
                var connection = CGateCommunicatorFactory.Connection;
                if (clearFirst && !Check(connection.LabelClearEdlt(UnitPath), "label clearedlt"))
                    return false;

                for (var i = 0; i < keys.Count; i++)
                {
                    var group = application == null ? null : application.Groups.FirstOrDefault(g => g.Address == keys[i].Value);
                    if (group != null)
                    {
                        if (trigger)
                        {
                            foreach (var level in group.Levels)
                            {
                                if (!Check(CBusApplication.SendLabel(connection, appAddress, true, language, group.AddressAsInt, level.AddressAsInt, 1, level.Name), "trigger label"))
                                    return false;
                            }
                        }
                        else if (!Check(CBusApplication.SendLabel(connection, appAddress, false, language, group.AddressAsInt, -1, 1, group.Name), "lighting label"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        Log.Debug("{0}: {1}={2} names no group of application {3}", UnitPath, keys[i].Name, keys[i].Value, appAddress);
                    }
                    LoadSaveProgress.Progress = 100 * (i + 1) / keys.Count;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return false;
            }
            LoadSaveProgress.Progress = 100;
            return true;
        }

        public void ResetLoadSaveProgress()
        {
            LoadSaveProgress.Progress = 0;
        }

        #endregion

        #region Single requests

        /// <summary>
        /// Reads a parameter through C-Gate: fromUnit asks the unit on the network (get), else
        /// C-Gate's database (dbget). Null when C-Gate gives no value.
        /// </summary>
        public string GetParameterFromCGate(string name, bool fromUnit)
        {
            try
            {
                var connection = CGateCommunicatorFactory.Connection;
                var result = fromUnit ? connection.Get(UnitPath, name) : connection.DBGet(UnitPath + "/" + name);
                if (result.Status != ResultStatus.Succ)
                {
                    Log.Debug("Parameter {0} of {1} not read:{2}", name, UnitPath, result.GetErrorStr());
                    return null;
                }
                return result.Dict.Where(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    .Select(kv => kv.Value).FirstOrDefault();
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Has C-Gate synchronise the unit's programming with the database (do psync).
        /// </summary>
        public bool DoPSync()
        {
            try
            {
                return Check(CGateCommunicatorFactory.Connection.Do(UnitPath, "psync"), "do psync");
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return false;
            }
        }

        #endregion

        #region Helpers

        private const string LightingAppAddress = "56";

        /// <summary>
        /// Runs work inside pp lock / pp start ... pp end / pp unlock; the session is always
        /// closed again. False when a step fails or throws.
        /// </summary>
        private bool RunSession(Func<CGateConnection, bool> work)
        {
            CGateConnection connection = null;
            var locked = false;
            var started = false;
            var ok = false;
            try
            {
                connection = CGateCommunicatorFactory.Connection;
                locked = Check(connection.PPLock(LockName, UnitPath), "pp lock");
                started = locked && Check(connection.PPStart(ProgName, LockName), "pp start");
                ok = started && work(connection);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                ok = false;
            }

            try
            {
                if (started)
                    ok &= Check(connection.PPEnd(ProgName), "pp end");
                if (locked)
                    ok &= Check(connection.PPUnlock(LockName), "pp unlock");
            }
            catch (Exception e)
            {
                Log.LogException(e);
                ok = false;
            }
            return ok;
        }

        // The named parameters from C-Gate's database (one dbget of the unit); null when it fails
        // or lacks one.
        private List<KeyValuePair<string, string>> ReadDatabase(CGateConnection connection, List<string> names)
        {
            var result = connection.DBGet(UnitPath);
            if (!Check(result, "dbget"))
                return null;
            var values = new List<KeyValuePair<string, string>>();
            foreach (var name in names)
            {
                string value;
                if (!result.Dict.TryGetValue(name, out value))
                {
                    Log.Debug("dbget of {0} gave no {1}", UnitPath, name);
                    return null;
                }
                values.Add(new KeyValuePair<string, string>(name, value));
                LoadSaveProgress.Progress = 100 * values.Count / names.Count;
            }
            return values;
        }

        private static List<PPAttribute> Differing(List<PPAttribute> parameters, List<KeyValuePair<string, string>> current)
        {
            return parameters.Where(p => !current.Any(kv => kv.Key == p.Name && kv.Value == p.Value)).ToList();
        }

        // pp get of each name; null when one fails.
        private List<KeyValuePair<string, string>> ReadParameters(CGateConnection connection, List<string> names)
        {
            var values = new List<KeyValuePair<string, string>>();
            foreach (var name in names)
            {
                var result = connection.PPGet(ProgName, name);
                if (!Check(result, "pp get " + name))
                    return null;
                string value;
                result.Dict.TryGetValue(name, out value);
                values.Add(new KeyValuePair<string, string>(name, value));
            }
            return values;
        }

        private void ReportProgress(string percent)
        {
            int value;
            if (int.TryParse(percent, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                LoadSaveProgress.Progress = value;
        }

        private bool Check(CGateRspResult result, string step)
        {
            if (result.Status == ResultStatus.Succ)
                return true;
            Log.Debug("{0} for {1} failed:{2}", step, UnitPath, result.GetErrorStr());
            return false;
        }

        #endregion
    }
}
