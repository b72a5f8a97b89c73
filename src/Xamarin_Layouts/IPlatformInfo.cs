using System.Runtime.InteropServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(Xamarin_Layouts.PlatformInfo))]

namespace Xamarin_Layouts
{
    /// <summary>
    /// Device and app details shown on the Settings page (utilities.getDevice_Info).
    /// </summary>
    public interface IPlatformInfo
    {
        string GetModel();
        string GetVersion();
        string GetAppVersion();
        string GetAppBuild();
    }

    /// <summary>
    /// Reads the device from the runtime and the app version from this assembly.
    /// </summary>
    public class PlatformInfo : IPlatformInfo
    {
        public string GetModel()
        {
            return Device.Idiom + " " + RuntimeInformation.OSArchitecture;
        }

        public string GetVersion()
        {
            return RuntimeInformation.OSDescription;
        }

        public string GetAppVersion()
        {
            return typeof(App).Assembly.GetName().Version.ToString(3);
        }

        public string GetAppBuild()
        {
            return typeof(App).Assembly.GetName().Version.Revision.ToString();
        }
    }
}
