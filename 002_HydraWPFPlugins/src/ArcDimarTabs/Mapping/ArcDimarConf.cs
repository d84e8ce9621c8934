/*
 * Describes, for each ArcDimmer model, which unit parameters each tab edits. The base class stores
 * the channel count and builds one group-address parameter name per channel, while every other tab
 * list is the same for all models. Three subclasses fix the count at 3, 6 and 12, and each exposes
 * one shared instance through Ins. A mapper receives that instance as its Conf and uses it to
 * choose the parameter names it reads and writes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ArcDimarTabs.Mapping
{
    /// <summary>
    /// What differs between the ArcDimmer models: the channel count, and through it the unit
    /// parameters each tab edits.
    /// </summary>
    public abstract class ArcDimarConf
    {
        /// <summary>
        /// The unit's identification parameters; a template leaves them out.
        /// </summary>
        public static readonly IList<string> IdentificationParameters =
            new[] { "PartName", "SerialNumber", "CatalogNumber", "FirmwareVersion", "Type" };

        protected ArcDimarConf(int channelCount)
        {
            ChannelCount = channelCount;
            // Names are 1-based: a count of 3 gives Channel1GroupAddress, Channel2GroupAddress and
            // Channel3GroupAddress, and a count of 0 would give an empty list.
            ChannelsTabParameters = Enumerable.Range(1, channelCount)
                                              .Select(channel => "Channel" + channel + "GroupAddress")
                                              .ToList();
        }

        public int ChannelCount { get; private set; }

        #region Parameters of each tab

        // One group address for each channel
        public IList<string> ChannelsTabParameters { get; private set; }

        public IList<string> CBusDisableTabParameters
        {
            // Each get builds a new one-element array, so callers never share it; being an array,
            // it is a fixed-size IList, and Add or Remove on it throws NotSupportedException.
            get { return new[] { "DisableGroupAddress" }; }
        }

        public IList<string> DMXTabParameters
        {
            get { return new[] { "DMXStartAddress" }; }
        }

        public IList<string> LogicTabParameters
        {
            get { return new[] { "LogicMode" }; }
        }

        public IList<string> RecoveryTabParameters
        {
            get { return new[] { "RecoveryMode" }; }
        }

        public IList<string> SpecialScenesTabParameters
        {
            get { return new[] { "SpecialSceneGroupAddress" }; }
        }

        public IList<string> StatusTabParameters
        {
            get { return new[] { "StatusReportInterval" }; }
        }

        public IList<string> DiagnosticTabParameters
        {
            get { return new[] { "DiagnosticMode" }; }
        }

        public IList<string> CBusFadeTimesTabParameters
        {
            get { return new[] { "FadeTime" }; }
        }

        public IList<string> ErrorReportingTabParameters
        {
            get { return new[] { "ErrorReportingEnabled" }; }
        }

        public IList<string> ScenesTabParameters
        {
            get { return new[] { "SceneGroupAddress" }; }
        }

        public IList<string> GlobalTabParameters
        {
            get { return new[] { "PrimaryApplication" }; }
        }

        #endregion
    }

    public class ArcDimar3Conf : ArcDimarConf
    {
        /// <summary>
        /// Created once when the type is initialised; the private constructor leaves Ins as the
        /// only way to obtain a 3-channel configuration.
        /// </summary>
        private static readonly ArcDimar3Conf _instance = new ArcDimar3Conf();

        private ArcDimar3Conf() : base(3)
        {
        }

        /// <summary>
        /// Returns the same instance on every call, so all mappers of 3-channel units share one
        /// ChannelsTabParameters list.
        /// </summary>
        public static ArcDimar3Conf Ins()
        {
            return _instance;
        }
    }

    public class ArcDimar6Conf : ArcDimarConf
    {
        private static readonly ArcDimar6Conf _instance = new ArcDimar6Conf();

        private ArcDimar6Conf() : base(6)
        {
        }

        public static ArcDimar6Conf Ins()
        {
            return _instance;
        }
    }

    public class ArcDimar12Conf : ArcDimarConf
    {
        private static readonly ArcDimar12Conf _instance = new ArcDimar12Conf();

        private ArcDimar12Conf() : base(12)
        {
        }

        public static ArcDimar12Conf Ins()
        {
            return _instance;
        }
    }
}
