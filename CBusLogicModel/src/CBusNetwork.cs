/*
 * Loads one C-Bus network from C-Gate's database XML into a tree of applications, groups and
 * levels, and keeps a table of unit elements for parameter-name lookups. It can also hold the
 * project images. The constructor loads at once, and RefreshData reloads and then raises
 * PropertyChanged for Applications. Each load merges into the existing objects rather than
 * replacing them. The Request methods forward dialog requests to whatever host handlers are
 * subscribed. syncRoot is shared by loading, unit lookups, FindApplication and Dispose; once
 * disposed, RefreshData does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using CBusLogicModel.CBusObjects;
using SharpCGateCommunicator;
using SharpLogger;

namespace CBusLogicModel
{
    /// <summary>
    /// A C-Bus network of a C-Gate project: its applications, groups and levels as C-Gate's
    /// database holds them, and the requests its dialogs forward to the host.
    /// </summary>
    public class CBusNetwork : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards the merge of Applications, the swap of unitElements and ProjectImages, the unit
        /// lookups, FindApplication and the clearing in Dispose.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly bool includeImages;
        /// <summary>
        /// Set only by Dispose. It makes RefreshData and any later Dispose return at once.
        /// </summary>
        private bool disposed;

        // Unit address -> the unit's database element, from the last load.
        private Dictionary<string, XElement> unitElements = new Dictionary<string, XElement>();

        #endregion

        #region Construction

        /// <summary>
        /// If the first load fails, the object is still usable: the lists are empty, Name is null
        /// and DefaultLanguage stays "0".
        /// </summary>
        public CBusNetwork(string projectName, string networkAddress, bool includeImages)
        {
            ProjectName = projectName;
            NetworkAddress = networkAddress;
            this.includeImages = includeImages;
            Applications = new List<CBusApplication>();
            ProjectImages = new List<KeyValuePair<string, Image>>();
            DefaultLanguage = "0";
            // Runs last because it needs ProjectName, NetworkAddress, includeImages and both lists
            // already set.
            LoadData();
        }

        #endregion

        #region Properties

        public string ProjectName { get; private set; }

        public string NetworkAddress { get; private set; }

        /// <summary>
        /// Same as NetworkAddress.
        /// </summary>
        public string Address
        {
            get { return NetworkAddress; }
        }

        /// <summary>
        /// The network's TagName in the database.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// C-Gate object path of the network, e.g. //HOME/254.
        /// </summary>
        public string ObjectPath
        {
            // With ProjectName "HOME" and NetworkAddress "254" this gives "//HOME/254", the path
            // used for the state read, the database XML read and DBSet.
            get { return "//" + ProjectName + "/" + NetworkAddress; }
        }

        public List<CBusApplication> Applications { get; private set; }

        /// <summary>
        /// The project's images (name, image), loaded when the network was made with includeImages.
        /// </summary>
        public List<KeyValuePair<string, Image>> ProjectImages { get; private set; }

        /// <summary>
        /// Language id that SendSetDefaultLanguageCommand sends; from the database, or the last
        /// one requested through RequestSetDefaultLanguage.
        /// </summary>
        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Asks C-Gate whether the network's state is "ok".
        /// </summary>
        public bool IsNetworkOpen
        {
            get
            {
                try
                {
                    // Each read is a round trip to C-Gate with no caching. A failed result or an
                    // exception reads as not open rather than being thrown.
                    var result = CGateCommunicatorFactory.Connection.Get(ObjectPath, "state");
                    if (result.Status != ResultStatus.Succ)
                    {
                        Log.Debug("Network state of {0} not read:{1}", ObjectPath, result.GetErrorStr());
                        return false;
                    }
                    // Key and value are compared ignoring case, so a reply of State=OK counts as
                    // open.
                    return result.Dict.Any(kv => string.Equals(kv.Key, "state", StringComparison.OrdinalIgnoreCase)
                                                 && string.Equals(kv.Value, "ok", StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                    return false;
                }
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event CBusRequestHandlerString SetDefaultLanguage;
        public event CBusRequestHandlerReturnOneString AddLanguage;
        public event CBusRequestHandlerFiveString dynamicLabelDialogRequest;
        public event CBusRequestHandlerFiveString dynamicLabelDialogHiddenRequest;
        public event CBusRequestHandlerFourString dynamicLabelDialogWithoutTextRequest;
        public event CBusRequestHandlerString showHelp;
        public event CBusRequestHandlerStringReturnString addApplicationEvent;
        public event CBusRequestHandlerString editApplicationEvent;
        public event CBusRequestHandlerTwoStringReturnString addGroupEvent;
        public event CBusRequestHandlerTwoString editGroupEvent;
        public event CBusRequestHandlerThreeStringReturnString addLevelEvent;
        public event CBusRequestHandlerThreeString editLevelEvent;

        #endregion

        #region Data

        /// <summary>
        /// Reloads the network from C-Gate and tells listeners that Applications changed.
        /// </summary>
        public void RefreshData()
        {
            if (disposed) return;
            LoadData();
            // The handler is copied first so that a subscriber leaving between the null check and
            // the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("Applications"));
        }

        /// <summary>
        /// Reads the network from C-Gate's database (and the project images, when asked) and
        /// merges it into Applications: objects already there are kept and updated, so holders of
        /// a group see its new levels.
        /// </summary>
        private void LoadData()
        {
            XElement networkElement;
            try
            {
                var result = CGateCommunicatorFactory.Connection.DBGetXml(ObjectPath);
                // On a failed read, empty XML or an exception, this logs and returns, keeping
                // everything from the previous load. The images are then not reloaded either.
                if (result.Status != ResultStatus.Succ || string.IsNullOrEmpty(result.Dict["XML"]))
                {
                    Log.Debug("Network {0} not loaded:{1}", ObjectPath, result.GetErrorStr());
                    return;
                }
                networkElement = XElement.Parse(result.Dict["XML"]);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return;
            }

            lock (syncRoot)
            {
                // Text gives null when there is no TagName element, so Name can become null.
                Name = Text(networkElement, "TagName");
                var language = Text(networkElement, "DefaultLanguage");
                // An empty or missing DefaultLanguage keeps the current value, so a language
                // recorded through RequestSetDefaultLanguage survives such a reload.
                if (!string.IsNullOrEmpty(language))
                    DefaultLanguage = language;

                // Three nested merges: Application elements into Applications, each application's
                // Group elements into its Groups, and each group's Level elements into its Levels.
                // New objects get their parent (the network, application or group). Levels need no
                // further update because Merge already sets Name.
                Merge(Applications, networkElement.Elements("Application"),
                      e => new CBusApplication(this, Text(e, "Address"), Text(e, "TagName")),
                      (app, e) => Merge(app.Groups, e.Elements("Group"),
                          ge => new CBusGroup(app, Text(ge, "Address"), Text(ge, "TagName")),
                          (group, ge) => Merge(group.Levels, ge.Elements("Level"),
                              le => new CBusLevel(group, Text(le, "Address"), Text(le, "TagName")),
                              (level, le) => { })));

                // Unit elements without an Address are skipped, and for duplicate addresses the
                // first one wins. A new dictionary replaces the old one under the lock.
                unitElements = networkElement.Elements("Unit")
                    .Where(u => Text(u, "Address") != null)
                    .GroupBy(u => Text(u, "Address"))
                    .ToDictionary(g => g.Key, g => g.First());
            }

            // The download runs outside the lock. The old images are disposed only once new ones
            // have arrived, so a failed download keeps the previous images.
            if (includeImages)
            {
                try
                {
                    var images = CGateCommunicatorFactory.Connection.FileDownloadProjectImages(ProjectName);
                    lock (syncRoot)
                    {
                        foreach (var old in ProjectImages)
                            old.Value.Dispose();
                        ProjectImages = images;
                    }
                }
                catch (Exception e)
                {
                    Log.LogException(e);
                }
            }
        }

        // Makes list hold one object per element (by Address), in the elements' order.
        private static void Merge<T>(List<T> list, IEnumerable<XElement> elements, Func<XElement, T> create, Action<T, XElement> update)
            where T : CBusObjects.BaseObjects.CBusBaseObject
        {
            // The result is built in a separate list and then copied into the same list instance,
            // so anyone holding Groups or Levels sees the change. For example, a list of objects 1
            // and 2 with elements 2 and 3 becomes the same object 2 plus a new object 3, and
            // object 1 is dropped.
            var merged = new List<T>();
            foreach (var element in elements)
            {
                var address = Text(element, "Address");
                // Objects are matched by Address, taking the first match. An element without an
                // Address gives a null address, which matches an object whose Address is null.
                var item = list.FirstOrDefault(o => o.Address == address) ?? create(element);
                item.Name = Text(element, "TagName");
                update(item, element);
                merged.Add(item);
            }
            list.Clear();
            list.AddRange(merged);
        }

        private static string Text(XElement element, string name)
        {
            var child = element.Element(name);
            // Null means the child element is absent. An element that is present but empty gives
            // an empty string, and surrounding whitespace is removed.
            return child == null ? null : child.Value.Trim();
        }

        /// <summary>
        /// The unit's parameter names in the database, null when the network has no such unit.
        /// </summary>
        internal List<string> GetUnitParameterNames(string unitAddress)
        {
            lock (syncRoot)
            {
                XElement unit;
                // Null means the network has no such unit, while an empty list means the unit
                // exists with no named parameters.
                if (!unitElements.TryGetValue(unitAddress, out unit))
                    return null;
                // Reads the Name attribute of each PP child; PP elements with a missing or empty
                // Name are skipped.
                return unit.Elements("PP").Select(pp => (string)pp.Attribute("Name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
            }
        }

        /// <summary>
        /// Sends DefaultLanguage to C-Gate's database as the network's default language.
        /// </summary>
        public bool SendSetDefaultLanguageCommand()
        {
            try
            {
                // Sends the in-memory DefaultLanguage, e.g. to //HOME/254/DefaultLanguage.
                // Failures are logged and reported as false, never thrown.
                var result = CGateCommunicatorFactory.Connection.DBSet(ObjectPath + "/DefaultLanguage", DefaultLanguage);
                if (result.Status == ResultStatus.Succ)
                    return true;
                Log.Debug("Default language of {0} not set:{1}", ObjectPath, result.GetErrorStr());
            }
            catch (Exception e)
            {
                Log.LogException(e);
            }
            return false;
        }

        #endregion

        #region Requests to the host

        public string RequestAddApplication(string application)
        {
            // The Request methods that return a value give null when no host handler is
            // subscribed; otherwise the handler fills the out value.
            string result = null;
            var handler = addApplicationEvent;
            if (handler != null) handler(application, out result);
            return result;
        }

        public void RequestEditApplication(string application)
        {
            var handler = editApplicationEvent;
            if (handler != null) handler(application);
        }

        public string RequestAddGroup(string application, string group)
        {
            string result = null;
            var handler = addGroupEvent;
            if (handler != null) handler(application, group, out result);
            return result;
        }

        public void RequestEditGroup(string application, string group)
        {
            var handler = editGroupEvent;
            if (handler != null) handler(application, group);
        }

        public string RequestAddLevel(string application, string group, string level)
        {
            string result = null;
            var handler = addLevelEvent;
            if (handler != null) handler(application, group, level, out result);
            return result;
        }

        public void RequestEditLevel(string application, string group, string level)
        {
            var handler = editLevelEvent;
            if (handler != null) handler(application, group, level);
        }

        /// <summary>
        /// Records languageId as the network's default language and tells the host.
        /// </summary>
        public void RequestSetDefaultLanguage(string languageId)
        {
            // Recorded before the host is told, even when no handler listens. This does not reach
            // C-Gate; SendSetDefaultLanguageCommand does that.
            DefaultLanguage = languageId;
            var handler = SetDefaultLanguage;
            if (handler != null) handler(languageId);
        }

        public string RequestAddLanguage()
        {
            string result = null;
            var handler = AddLanguage;
            if (handler != null) handler(out result);
            return result;
        }

        public void RequestDynamicLabelDialog(string application, string group, string level, string flavourId, string languageId)
        {
            var handler = dynamicLabelDialogRequest;
            if (handler != null) handler(application, group, level, flavourId, languageId);
        }

        public void RequestDynamicLabelDialogHidden(string application, string group, string level, string flavourId, string languageId)
        {
            var handler = dynamicLabelDialogHiddenRequest;
            if (handler != null) handler(application, group, level, flavourId, languageId);
        }

        public void RequestDynamicLabelDialogWithoutText(string application, string group, string flavourId, string languageId)
        {
            var handler = dynamicLabelDialogWithoutTextRequest;
            if (handler != null) handler(application, group, flavourId, languageId);
        }

        public void RequestShowHelp(string helpId)
        {
            var handler = showHelp;
            if (handler != null) handler(helpId);
        }

        #endregion

        #region Lookups

        public CBusApplication FindApplication(string appAddress)
        {
            lock (syncRoot)
                return Applications.FirstOrDefault(a => a.Address == appAddress);
        }

        public CBusGroup FindGroup(string appAddress, string groupAddress)
        {
            // Null when either the application or the group address is not found.
            var app = FindApplication(appAddress);
            return app == null ? null : app.Groups.FirstOrDefault(g => g.Address == groupAddress);
        }

        #endregion

        /// <summary>
        /// Drops the data, the images and every subscriber.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            // Set before the cleanup so that a repeated call returns at once.
            disposed = true;
            lock (syncRoot)
            {
                // The lists are emptied in place, so anyone holding Applications or ProjectImages
                // afterwards sees empty lists.
                foreach (var image in ProjectImages)
                    image.Value.Dispose();
                ProjectImages.Clear();
                Applications.Clear();
                unitElements.Clear();
            }
            // Dropping every subscriber releases the host's handlers. After this the Request
            // methods find null handlers and do nothing.
            PropertyChanged = null;
            SetDefaultLanguage = null;
            AddLanguage = null;
            dynamicLabelDialogRequest = null;
            dynamicLabelDialogHiddenRequest = null;
            dynamicLabelDialogWithoutTextRequest = null;
            showHelp = null;
            addApplicationEvent = null;
            editApplicationEvent = null;
            addGroupEvent = null;
            editGroupEvent = null;
            addLevelEvent = null;
            editLevelEvent = null;
        }
    }
}
