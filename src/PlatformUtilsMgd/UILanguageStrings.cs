using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// The UI strings of the current UI language, from resources\UILanguage_&lt;xx&gt;.xml in the
    /// add-in's folder, with English where that language has no file.
    /// </summary>
    public static class UILanguageStrings
    {
        static readonly Dictionary<string, string> sm_strings = new Dictionary<string, string>();

        /// <summary>A missing file leaves no strings and is not an error.</summary>
        public static void ReadLanguageFile()
        {
            sm_strings.Clear();
            string prefix = CPitPlatformUtilsMgd.AddinDataPath() + @"\resources\UILanguage_";
            string file = prefix + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".xml";
            if (!File.Exists(file))
            {
                file = prefix + "en.xml";
                if (!File.Exists(file))
                {
                    return;
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement str in doc.SelectNodes("/UILanguageStrings/String"))
            {
                sm_strings[str.GetAttribute("key")] = str.InnerText;
            }
        }

        public static string GetUiString(string key)
        {
            string str;
            return sm_strings.TryGetValue(key, out str) ? str : string.Empty;
        }
    }
}
