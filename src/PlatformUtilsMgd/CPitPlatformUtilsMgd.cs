using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

[assembly: CompanyNameDirectory("pit")]
[assembly: ProductNameDirectory("PitAppsContainer")]

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Reads the install's folders from HKEY_CURRENT_USER\Software\&lt;company&gt;\&lt;product&gt;,
    /// the names coming from this assembly's directory attributes.
    /// </summary>
    internal class CPitPlatformUtilsMgd : IPitPlatformUtilsMgd
    {
        /// <summary>The code of the ribbon element that started the current command.</summary>
        public string ActivatedUiElement { get; private set; }

        public string GetDataPathFromRegistry()
        {
            return ReadRegistryValue("DataPath");
        }

        public string GetUserPathFromRegistry()
        {
            return ReadRegistryValue("UserPath");
        }

        public string GetCurrentAddinDataPath()
        {
            return AddinDataPath();
        }

        public string GetPitISRevitInterfaceVersion()
        {
            Assembly addin = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "PitISRevitInterfaceAddin");
            return addin == null ? string.Empty : addin.GetName().Version.ToString();
        }

        public void SetActivatedUiElement(string strUiElement)
        {
            ActivatedUiElement = strUiElement;
        }

        /// <summary>The add-in's own folder in the user path.</summary>
        internal static string AddinDataPath()
        {
            return ReadRegistryValue("UserPath") + @"\apps\PitAppISRevitInterface";
        }

        /// <summary>A missing key or value gives null.</summary>
        static string ReadRegistryValue(string strName)
        {
            Assembly assembly = typeof(CPitPlatformUtilsMgd).Assembly;
            string company = assembly.GetCustomAttribute<CompanyNameDirectoryAttribute>().CompanyNameDirectory;
            string product = assembly.GetCustomAttribute<ProductNameDirectoryAttribute>().ProductNameDirectory;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + company + @"\" + product))
            {
                return key == null ? null : key.GetValue(strName) as string;
            }
        }
    }
}
