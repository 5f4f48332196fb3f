/*
 * Starts the add-in the way its host does and checks what it leaves behind: files in the user
 * folder, console output, the ribbon tab and the shared parameter file. Each test instance points
 * the registry's DataPath at the test output folder and UserPath at a fresh temporary folder, and
 * captures the console. Startup calls OnStartup, and RaiseInitialized fires the initialized event;
 * the add-in's setup is expected to wait for that event. Dispose puts back the previous registry
 * values and deletes the folder. Parallel runs are off because the tests share the registry key,
 * the console and static state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Microsoft.Win32;
using PlatformUtilsMgd;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PitISRevitInterfaceAddin.Tests
{
    /// <summary>
    /// Runs the add-in as the host joins it, with the shipped data as the shared folder and a user
    /// folder of each test's own; the registry values it points at are restored afterwards.
    /// </summary>
    public class AddinTests : IDisposable
    {
        /// <summary>
        /// This key matches the company and product directory attributes that ReadRegistryValue
        /// reads, so the add-in picks up the values set here.
        /// </summary>
        const string RegistryKeyName = @"Software\pit\PitAppsContainer";
        /// <summary>
        /// A null here means the value did not exist, and Restore then deletes it instead of
        /// writing it back.
        /// </summary>
        readonly object m_oldDataPath, m_oldUserPath;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts without this folder.
        /// </summary>
        readonly string m_userPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Passing another id to RaiseInitialized stands for a different add-in's initialized
        /// event.
        /// </summary>
        readonly AddInId m_id = new AddInId(Guid.NewGuid());
        readonly Application m_session = new Application();
        /// <summary>
        /// Both the bridge and TaskDialog print to the console, so this text holds the command
        /// codes and the dialogs that were shown.
        /// </summary>
        readonly StringWriter m_consoleOutput = new StringWriter();
        UIControlledApplication m_uiCtrApp;

        /// <summary>
        /// This is the folder that AddinDataPath builds from UserPath.
        /// </summary>
        string AddinDir { get { return m_userPath + "/apps/PitAppISRevitInterface"; } }

        public AddinTests()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                m_oldDataPath = key.GetValue("DataPath");
                m_oldUserPath = key.GetValue("UserPath");
                key.SetValue("DataPath", AppDomain.CurrentDomain.BaseDirectory);
                key.SetValue("UserPath", m_userPath);
            }
            Console.SetOut(m_consoleOutput);
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                Restore(key, "DataPath", m_oldDataPath);
                Restore(key, "UserPath", m_oldUserPath);
            }
            if (Directory.Exists(m_userPath))
            {
                Directory.Delete(m_userPath, true);
            }
        }

        /// <summary>
        /// Passing false to DeleteValue means a value that is already missing raises no error.
        /// </summary>
        static void Restore(RegistryKey key, string name, object value)
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }

        /// <summary>
        /// m_uiCtrApp is kept because RaiseInitialized and OnShutdown need the same object that
        /// OnStartup received.
        /// </summary>
        PIT_AppContainer Startup()
        {
            var app = new PIT_AppContainer();
            m_uiCtrApp = new UIControlledApplication(m_id);
            Assert.Equal(Result.Succeeded, app.OnStartup(m_uiCtrApp));
            return app;
        }

        /// <summary>
        /// The add-in is expected to act only when the active id is its own, as the first test
        /// checks.
        /// </summary>
        void RaiseInitialized(AddInId activeAddInId)
        {
            m_session.ActiveAddInId = activeAddInId;
            m_uiCtrApp.ControlledApplication.RaiseApplicationInitialized(m_session);
        }

        PIT_AppContainer Start()
        {
            PIT_AppContainer app = Startup();
            RaiseInitialized(m_id);
            return app;
        }

        /// <summary>
        /// Each command gets fresh data, and the message it returns is dropped.
        /// </summary>
        static Result Run(IExternalCommand command)
        {
            string message = string.Empty;
            return command.Execute(new ExternalCommandData(), ref message, new ElementSet());
        }

        [Fact]
        public void Startup_LeavesSetupToItsOwnInitializedEvent()
        {
            Startup();
            Assert.False(Directory.Exists(m_userPath));
            RaiseInitialized(new AddInId(Guid.NewGuid()));
            Assert.False(Directory.Exists(m_userPath));
            RaiseInitialized(m_id);
            Assert.True(Directory.Exists(AddinDir));
        }

        [Fact]
        public void Initialization_CopiesSharedFilesAndIndexesMappingFiles()
        {
            // Both files have a DigitalModelMapping root, but only DigiModMappingA.xml is expected
            // in the index, which gives the count of 1.
            Directory.CreateDirectory(AddinDir + "/data");
            File.WriteAllText(AddinDir + "/data/DigiModMappingA.xml",
                "<DigitalModelMapping project='P' exchange_ruleset='R' db_instance='D'/>");
            File.WriteAllText(AddinDir + "/data/OtherMapping.xml", "<DigitalModelMapping project='X'/>");

            Start();

            Assert.True(File.Exists(AddinDir + "/data/PitSharedParameters.txt"));
            Assert.True(File.Exists(AddinDir + "/resources/UILanguage_en.xml"));
            var index = new XmlDocument();
            index.Load(AddinDir + "/data/DigitalModel_Mappings.xml");
            XmlNodeList mappings = index.SelectNodes("/DigitalModelMappings/Mapping");
            Assert.Equal(1, mappings.Count);
            var mapping = (XmlElement)mappings[0];
            Assert.Equal("P", mapping.GetAttribute("project"));
            Assert.Equal("R", mapping.GetAttribute("exchange_ruleset"));
            // EndsWith is used because mapping_file may hold a longer path than the bare file
            // name.
            Assert.EndsWith("DigiModMappingA.xml", mapping.GetAttribute("mapping_file"));
            Assert.Equal("D", mapping.GetAttribute("db_instance"));
        }

        [Fact]
        public void Initialization_ShowsTheErrorOfAFailingStep()
        {
            Start();
            // The root element is never closed, so the second start's language read should throw,
            // and the dialog prints as "pit - FM: <exception>".
            File.WriteAllText(AddinDir + "/resources/UILanguage_en.xml", "<UILanguageStrings>");
            Start();
            Assert.Contains("pit - FM: System.Xml.XmlException", m_consoleOutput.ToString());
        }

        [Fact]
        public void Command_HandsItsCodeToTheBridge()
        {
            Start();
            Assert.Equal(Result.Succeeded, Run(new ConnectCommand()));
            // The code is menu.group.command, with the menu name taken from the language strings.
            // Trim removes the line end, and the whole output being this one code shows that
            // start-up printed nothing else.
            Assert.Equal("pit - FM.Interface.Connect", m_consoleOutput.ToString().Trim());
        }

        [Fact]
        public void Shutdown_StopsTheBridge()
        {
            PIT_AppContainer app = Start();
            Assert.Equal(Result.Succeeded, app.OnShutdown(m_uiCtrApp));
            // Shutdown unloads the bridge's apps, so ExecuteCommand2 refuses the command and Run
            // gets Failed.
            Assert.Equal(Result.Failed, Run(new ConnectCommand()));
        }

        [Fact]
        public void AssemblyResolver_FindsPitAssembliesOnly()
        {
            // The resolver then runs while the domain holds an in-memory assembly that has no file
            // behind it.
            AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("InMemory"), AssemblyBuilderAccess.Run);
            Assert.Equal("PitMgdNativeBridge", PIT_AppContainer.ResolveEventHandler_RevitUtilsMgd(
                null, new ResolveEventArgs("PitMgdNativeBridge")).GetName().Name);
            Assert.Null(PIT_AppContainer.ResolveEventHandler_RevitUtilsMgd(null, new ResolveEventArgs("PitNoSuchAssembly")));
        }

        [Fact]
        public void Command_FailsBeforeTheBridgeIsStarted()
        {
            // Started once so that the command codes hold the language strings, then as in a new
            // process where ApplicationInitialized has not come yet.
            Start();
            // Clearing the static bridge should give Failed, not an exception.
            PIT_AppContainer.sm_BridgeMgdEnd = null;
            Assert.Equal(Result.Failed, Run(new ConnectCommand()));
        }

        [Fact]
        public void Restart_OverwritesOnlyCopiesOlderThanTheSource()
        {
            Start();
            string copy = AddinDir + "/data/PitSharedParameters.txt";
            // This write makes the copy newer than the shipped file, so the next start must keep
            // it.
            File.WriteAllText(copy, "the user's");
            Start();
            Assert.Equal("the user's", File.ReadAllText(copy));
            // Once the copy is older than the source, the next start replaces it.
            File.SetLastWriteTime(copy, new DateTime(2000, 1, 1));
            Start();
            Assert.NotEqual("the user's", File.ReadAllText(copy));
        }

        [Fact]
        public void FirstUse_ShowsTheTabOnlyOnce()
        {
            var tab = new RibbonTab { Title = "pit - FM" };
            // The ribbon is static and shared by every test, so the tab is removed again at the
            // end.
            ComponentManager.Ribbon.Tabs.Add(tab);
            Start();
            Assert.True(tab.IsActive && tab.IsVisible);
            // This marker records that the add-in has been used; with it present, the second start
            // must leave the tab as the test set it.
            Assert.True(File.Exists(AddinDir + "/PitAppsContainerStartedBefore.txt"));
            tab.IsActive = tab.IsVisible = false;
            Start();
            Assert.False(tab.IsActive || tab.IsVisible);
            ComponentManager.Ribbon.Tabs.Remove(tab);
        }

        [Fact]
        public void MappingFileWithoutMappingElement_LeavesNoIndex()
        {
            Start();
            // A DigiModMapping file with a different root should leave no index file at all.
            File.WriteAllText(AddinDir + "/data/DigiModMappingB.xml", "<Other/>");
            Start();
            Assert.False(File.Exists(AddinDir + "/data/DigitalModel_Mappings.xml"));
        }

        [Fact]
        public void LanguageStrings_FallBackToEnglish()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // With a German UI culture, the strings are expected to come from the English file.
            // The finally block gives later tests their original culture back.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                Start();
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
            Assert.Equal("pit - FM", UILanguageStrings.GetUiString("MenuName"));
            Assert.Equal(string.Empty, UILanguageStrings.GetUiString("NoSuchKey"));
        }

        [Fact]
        public void SharedParameterFile_IsSetOnlyWhereTheHostHasNone()
        {
            Start();
            // The session's file starts empty, File.Exists fails on it, and the add-in switches to
            // its own copy in the user folder.
            Assert.StartsWith(m_userPath, m_session.SharedParametersFilename);
            Assert.EndsWith(@"\data\PitSharedParameters.txt", m_session.SharedParametersFilename);
            // GetTempFileName creates the file, so it exists and counts as valid.
            string own = Path.GetTempFileName();
            m_session.SharedParametersFilename = own;
            Start();
            Assert.Equal(own, m_session.SharedParametersFilename);
            File.Delete(own);
        }
    }
}
