/*
 * Abstract holder of unit-related constants as readonly instance fields, reachable only through a
 * subclass instance.
 */
namespace MVVMBase.Mapping
{
    public abstract class UnitConst
    {
        public readonly int UnusedAddrInt = 255;
        public readonly int UnusedBoolInt = -1;
        public readonly string UnusedAddrTag = "<Unused>";
        public readonly string UnassignedAddrTag = "<Unassigned>";

        public readonly int TriggerControlAddrInt = 202;
        public readonly int EnableControlAddrInt = 203;
        public readonly int TelephonyAddrInt = 224;

        public readonly int MaxLevel = 255;
        /// <summary>
        /// 30 * 1000 gives 30000.
        /// </summary>
        public readonly long MaxDelayCreatePrjObj = 30 * 1000;
        /// <summary>
        /// 100 percent times 2.55 gives the maximum level of 255.
        /// </summary>
        public readonly double PercentLevelScale = 2.55;

        protected UnitConst()
        {
        }
    }
}
