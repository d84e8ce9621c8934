/*
 * A unit class for the eDLT type that passes all seven constructor arguments unchanged to
 * CBusBaseUnit and takes the rest of its behaviour from that base.
 */
namespace CBusLogicModel.Units.EDLT
{
    /// <summary>
    /// An eDLT key unit.
    /// </summary>
    public class EDLTUnit : CBusBaseUnit
    {
        public EDLTUnit(string projectName, string networkAddress, string unitAddress, string progName,
            bool databaseUnit, CBusNetwork network, string unitCaption)
            : base(projectName, networkAddress, unitAddress, progName, databaseUnit, network, unitCaption)
        {
        }
    }
}
