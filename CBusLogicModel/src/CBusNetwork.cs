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

        private readonly object syncRoot = new object();
        private readonly bool includeImages;
        private bool disposed;

        // Unit address -> the unit's database element, from the last load.
        private Dictionary<string, XElement> unitElements = new Dictionary<string, XElement>();

        #endregion

        #region Construction

        public CBusNetwork(string projectName, string networkAddress, bool includeImages)
        {
            ProjectName = projectName;
            NetworkAddress = networkAddress;
            this.includeImages = includeImages;
            Applications = new List<CBusApplication>();
            ProjectImages = new List<KeyValuePair<string, Image>>();
            DefaultLanguage = "0";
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
            get { throw new NotImplementedException(); }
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
            throw new NotImplementedException();
        }

        private void LoadData()
        {
        }

        /// <summary>
        /// Sends DefaultLanguage to C-Gate's database as the network's default language.
        /// </summary>
        public bool SendSetDefaultLanguageCommand()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Requests to the host

        public string RequestAddApplication(string application)
        {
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
            var app = FindApplication(appAddress);
            return app == null ? null : app.Groups.FirstOrDefault(g => g.Address == groupAddress);
        }

        #endregion

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
