/*
 * A unit class for the ArcDimmer type that passes all seven constructor arguments unchanged to
 * CBusBaseUnit and takes the rest of its behaviour from that base.
 */
namespace CBusLogicModel.Units.ArcDimmer
{
    /// <summary>
    /// An ArcDimmer unit of 3, 6 or 12 channels.
    /// </summary>
    public class ArcDimmerUnit : CBusBaseUnit
    {
        public ArcDimmerUnit(string projectName, string networkAddress, string unitAddress, string progName,
            bool databaseUnit, CBusNetwork network, string unitCaption)
            : base(projectName, networkAddress, unitAddress, progName, databaseUnit, network, unitCaption)
        {
        }
    }
}
