using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    /// <summary>The add-in's view of its install: folders, version and the command being run.</summary>
    public interface IPitPlatformUtilsMgd
    {
        string GetDataPathFromRegistry();
        string GetUserPathFromRegistry();
        string GetCurrentAddinDataPath();
        string GetPitISRevitInterfaceVersion();
        void SetActivatedUiElement(string strUiElement);
    }

    public static class PlatformUtilsMgdFactory
    {
        public static IPitPlatformUtilsMgd GetPlatformUtilsMgd(UIApplication uiApp)
        {
            return new CPitPlatformUtilsMgd();
        }
    }
}
