/*
 * Exposes a fixed built-in firmware version string, readable without creating an instance.
 */
namespace MelmeDex
{
    public class ALRELORFwUpdate
    {
        public ALRELORFwUpdate()
        {
        }
        //固件版本号
        public static readonly string BuildInFwVer = "1.4.0";
    }
}
