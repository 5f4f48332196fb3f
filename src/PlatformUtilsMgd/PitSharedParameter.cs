using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    public static class PitSharedParameter
    {
        /// <summary>
        /// Points the host at data\PitSharedParameters.txt in the add-in's folder when it has no
        /// usable shared parameter file; a valid file that the user set is kept. Returns whether
        /// a shared parameter file is set afterwards.
        /// </summary>
        public static bool PitSharedParameterFileIsSet(UIApplication uiApp)
        {
            Application app = uiApp.Application;
            if (!File.Exists(app.SharedParametersFilename))
            {
                string file = CPitPlatformUtilsMgd.AddinDataPath() + @"\data\PitSharedParameters.txt";
                if (File.Exists(file))
                {
                    app.SharedParametersFilename = file;
                }
            }
            return File.Exists(app.SharedParametersFilename);
        }
    }
}
