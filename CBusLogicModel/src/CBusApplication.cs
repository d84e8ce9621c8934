using System.Collections.Generic;
using System.Linq;
using CBusLogicModel.CBusObjects;
using CBusLogicModel.CBusObjects.BaseObjects;
using SharpCGateCommunicator;

namespace CBusLogicModel
{
    public class CBusApplication : CBusBaseObject
    {
        public CBusApplication(CBusNetwork network, string address, string name) : base(address, name)
        {
            Network = network;
            Groups = new List<CBusGroup>();
        }

        public CBusNetwork Network { get; private set; }

        public List<CBusGroup> Groups { get; private set; }

        /// <summary>
        /// Trigger control applications are 202-239; the rest are lighting.
        /// </summary>
        public static bool IsTriggerAddress(int appAddress)
        {
            return appAddress >= 202 && appAddress <= 239;
        }

        /// <summary>
        /// Sends a label: the trigger label command (a level's, by its action selector) when trigger,
        /// else the lighting one; the unicode form when the text has characters beyond ISO-8859-1.
        /// </summary>
        public static CGateRspResult SendLabel(CGateConnection connection, string appAddress, bool trigger, int language,
            int group, int actionSelector, int variant, string text)
        {
            text = text ?? string.Empty;
            var unicode = text.Any(c => c > '\u00FF');
            if (trigger)
                return unicode ? connection.TriggerUnicodeLabel(appAddress, language, group, actionSelector, variant, text)
                               : connection.TriggerLabel(appAddress, language, group, actionSelector, variant, text);
            return unicode ? connection.LightingUnicodeLabel(appAddress, language, group, variant, text)
                           : connection.LightingLabel(appAddress, language, group, variant, text);
        }
    }
}
