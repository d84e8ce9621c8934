// Stand-in for the Hydra framework's marker of interfaces shared between a (Delphi) host and its
// .NET plug-ins (RemObjects.Hydra.CrossPlatform.IHYCrossPlatformInterface).
namespace RemObjects.Hydra.CrossPlatform
{
    public interface IHYCrossPlatformInterface
    {
    }
}
