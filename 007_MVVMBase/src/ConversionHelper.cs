using System;
using System.Collections.Generic;

namespace MVVMBase
{
    /// <summary>
    /// Converts between percentage 0-100, level 0-255 and lamp RMS voltage. The nearest-entry scans
    /// assume the table enumerates in ascending order, as written.
    /// </summary>
    public class ConversionHelper
    {
        /// <summary>
        /// Scale between 0 - 255 to 0 - 100
        /// </summary>
        private const double Scale = 2.55;

        /// <summary>
        /// Level and RMS Voltage lookup table
        /// Item Key : RMS Voltage, scaled to 0 - 255
        /// Item Value : Level
        /// </summary>
        private static readonly Dictionary<int, int> RMSVoltageLevelLookupTable = new Dictionary<int, int>
            {
                { 55,20}, {60,25}, {64,28}, {69,32}, {73,36}, {78,40}, {83,44}, {88, 48}, {92, 52}, {97,56}, 
                {102, 60}, {107,64}, {112,69}, {117, 72}, {121, 77}, {126, 81}, {131, 84}, {136, 89}, {140, 92}, 
                {145, 97}, {149,101}, {154,104}, {158,108}, {163,111}, {167,115}, {171,120}, {175,125}, {180,132}, 
                {184,136}, {187,140}, {191,142}, {195,144}, {199,147}, {202,152}, {207,156}, {213,163}, {221,169}, 
                {228,179}, {236,189}, {239,195}, {253,230}, {255,255}
            };

        #region PercentageToLevel
        /// <summary>
        /// Convert Percentage to Level
        /// Level is between 0 - 255
        /// Percentage is between 0 - 100
        /// </summary>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static int PercentageToLevel(int percentage)
        {
            // Rounding is needed here. In double, 100 * 2.55 is 254.99999999999997, which a plain
            // cast would cut to 254; rounded, it gives 255.
            return (int)Math.Round(percentage * Scale, 0);
        }
        #endregion

        #region LevelToPercentage
        /// <summary>
        /// Convert Level to Percentage
        /// Level is between 0 - 255
        /// Percentage is between 0 - 100
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static int LevelToPercentage(int level)
        {
            // For example, 255 gives 100 and 128 gives 50.
            return (int)Math.Round(level / Scale, 0);
        }
        #endregion

        #region GetClosestRMSVoltage
        /// <summary>
        /// Get the closet RMSVoltage base on the given level
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private static int GetClosestRMSVoltage(int level)
        {
            // Finds the entry whose value is nearest the argument and returns that entry's key. A
            // tie goes to the lower entry, and an argument above 255 returns -1. For example, 100
            // lies between values 97 and 101, so key 149 is returned.
            KeyValuePair<int, int>? previousItem = null;
            foreach (var item in RMSVoltageLevelLookupTable)
            {
                var itemLevel = item.Value;
                var previousLevel = previousItem != null ? previousItem.Value.Value : -1;

                if (itemLevel >= level)
                {
                    return previousLevel == -1 || (itemLevel - level) < (level - previousLevel)
                            ? item.Key
                            : previousItem.Value.Key;
                }

                previousItem = item;
            }

            return -1;
        }
        #endregion

        #region GetClosestLevel
        /// <summary>
        /// Get the closet level base on the given RMSVoltage
        /// </summary>
        /// <param name="rmsVoltage"></param>
        /// <returns></returns>
        private static int GetClosestLevel(int rmsVoltage)
        {
            // Finds the key nearest the argument and returns its value. A tie goes to the higher
            // key, anything up to 55 gives the first entry, and anything above 255 gives -1.
            var previousItem = -1;
            foreach (var item in RMSVoltageLevelLookupTable.Keys)
            {
                if (item >= rmsVoltage)
                {
                    return previousItem == -1 || (item - rmsVoltage) <= (rmsVoltage - previousItem)
                            ? RMSVoltageLevelLookupTable[item]
                            : RMSVoltageLevelLookupTable[previousItem];
                }

                previousItem = item;
            }

            return -1;
        }
        #endregion

        #region RMSVoltageToLevel
        /// <summary>
        /// Convert RMS Voltage to Level
        /// Level is between 0 - 255
        /// RMS Voltage is between 20 - 240 (configurable)
        /// </summary>
        /// <param name="nominalRMSVoltage"></param>
        /// <param name="maxRMSVoltage"></param>
        /// <returns></returns>
        public static int RMSVoltageToLevel(int nominalRMSVoltage, int maxRMSVoltage)
        {
            //round( (((<Maximum Lamp RMS Voltage> / <Nominal Lamp RMS Voltage>) x 255): up to the nearest value point in the lamp feedback voltage table

            var feedbackVoltage = (int)Math.Round(255.0 * maxRMSVoltage / nominalRMSVoltage, 0);
            // Example: nominal 240 and max 120 give 255*120/240 = 127.5, which Math.Round takes to
            // the even 128. Key 126 is closer than 131, so 81 is returned.
            return GetClosestLevel(feedbackVoltage);
        }
        #endregion

        #region LevelToRMSVoltage
        /// <summary>
        /// Convert Level to RMS Voltage
        /// RMS Voltage is between 20 - 240 (configurable)
        /// Level is between 0 - 255
        /// </summary>
        /// <param name="nominalRMSVoltage"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static int LevelToRMSVoltage(int nominalRMSVoltage, int level)
        {
            //round ( ((<Targeted Strike Feedback Voltage> / 255) x <Nominal Lamp RMS Voltage>): up to the nearest 5

            var feedbackVoltage = GetClosestRMSVoltage(level);
            // Example: nominal 240 and level 100 give table key 149. Then 149/255*240 = 140.2, and
            // 140.2/5 = 28.05 rounds to 28, so the result is 140.
            return 5 * (int)Math.Round(((feedbackVoltage * 1.0) / 255 * nominalRMSVoltage) / 5, 0);
        }
        #endregion
    }
}
