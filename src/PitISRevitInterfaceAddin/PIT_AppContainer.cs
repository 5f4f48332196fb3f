/*
 * Revit application entry point that prepares assembly loading at startup and defers the real
 * setup until Revit has finished initializing. OnStartup hooks an AssemblyResolve handler, eagerly
 * loads the references of assemblies already in the domain, and subscribes to
 * ApplicationInitialized. For this add-in's own id, that handler creates the platform utilities,
 * copies shared config, data and resources into the user folder, rebuilds a merged mapping index
 * XML, loads language strings, starts the native bridge and reveals the ribbon tab on first use.
 * The static bridge and utilities set here are what CPITExternalCommand.Execute relies on;
 * OnShutdown tears the bridge down in reverse order.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PlatformUtilsMgd;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows;
using Autodesk.Windows;

namespace PitISRevitInterfaceAddin
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PIT_AppContainer : IExternalApplication
    {
        /// <summary>
        /// This tab title is used both to find the ribbon tab on first use and as the caption of
        /// error dialogs.
        /// </summary>
        static string sm_cTabName = "pit - FM";
        /// <summary>
        /// Both statics stay null until setup in ApplicationInitialized succeeds. A command run
        /// before then fails inside Execute's catch, and OnShutdown skips the bridge teardown.
        /// </summary>
        public static PitMgdNativeBridge.CBridgeMgdEnd sm_BridgeMgdEnd = null;
        public static IPitPlatformUtilsMgd sm_RvtUtils = null;
        public static AddInCommandBinding colorSchemesCmdBind = null;
        private static UIControlledApplication sm_cachedUiCtrApp;
        private static UIApplication sm_cachedUiApp;
        
        /// <summary>
        /// The add-in id is captured in OnStartup and compared in the initialized handler, so setup
        /// runs only when the event reports this add-in's id.
        /// </summary>
        public static Guid sm_aID;

        private static Dictionary<string, Assembly> _assemblies =
        new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /*Eventhandler to resolve all dll content*/
        public static Assembly ResolveEventHandler_RevitUtilsMgd(object sender, ResolveEventArgs args)
        {
            
            var an = new AssemblyName(args.Name);
            Assembly resolvedAssembly = null;

            try
            {
                // The handler is unhooked while Assembly.Load runs so that the load cannot
                // re-enter this handler for the same name. It is re-hooked on both success and
                // failure.
                AppDomain.CurrentDomain.AssemblyResolve -= ResolveEventHandler_RevitUtilsMgd;
                resolvedAssembly = Assembly.Load(an);
                AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler_RevitUtilsMgd;
            }
            catch (Exception)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler_RevitUtilsMgd;
                resolvedAssembly = null;
            }
  
            // The fallback applies only to names containing "pit", compared case-insensitively. It
            // first looks for an already loaded assembly with a matching file name ("PitFoo"
            // becomes "pitfoo.dll"), then for a file of that name beside this add-in's assembly.
            // Dynamic assemblies are skipped because they have no file location.
            if (an.Name.ToLower().Contains("pit") && resolvedAssembly == null)
            {
                string dllname = an.Name.ToLower() + ".dll";

                resolvedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && Path.GetFileName(a.Location).ToLower() == dllname);
                
                if (resolvedAssembly == null)
                {
                    string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + dllname;
                    if (File.Exists(dllPath))
                    {
                        resolvedAssembly = Assembly.LoadFile(dllPath);
                    }
                }
            }

            if (resolvedAssembly != null)
            {
                // The resolved assembly's references are loaded up front, so later lookups find
                // them already in the domain.
                LoadReferencedAssembly(resolvedAssembly);
            }
            
            return resolvedAssembly;
        }

        /// <summary>
        /// Recursively loads, depth first, every referenced assembly whose full name is not yet in
        /// the AppDomain. Recursion stops at assemblies that are already loaded, which also ends
        /// cycles. Load failures are ignored, so one missing reference does not stop the others.
        /// </summary>
        public static void LoadReferencedAssembly(Assembly assembly )
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                try
                {
                    if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName == name.FullName))
                    {
                        LoadReferencedAssembly(Assembly.Load(name));
                    }
                }
                catch (Exception)
                {
                }    
            }

        }

        /// <summary>
        /// Only caches the controlled application and the add-in id, then leaves the real setup to
        /// ApplicationInitialized, where a UIApplication is built from the initialized application.
        /// </summary>
        public Result OnStartup(UIControlledApplication uiCtrApp)
        {
            sm_cachedUiCtrApp = uiCtrApp;
            sm_aID = uiCtrApp.ActiveAddInId.GetGUID();
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveEventHandler_RevitUtilsMgd);

                // Preloads the references of every assembly already in the domain; anything that
                // still fails to resolve later goes through the resolve handler.
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    LoadReferencedAssembly(a);
                }

                sm_cachedUiCtrApp.ControlledApplication.ApplicationInitialized += new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(ControlledApplication_ApplicationInitialized);
            
                return Result.Succeeded;
            }
            catch (Exception e )
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
                return Result.Failed;
            }    

        }

        public void sm_cachedUiCtrApp_DialogBoxShowing(Object sender, DialogBoxShowingEventArgs e)
        {
                foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
                {
                    string title = w.Title;
                }

            return;
        }

        //IExternalApplication member to handle Revit stop
        public Result OnShutdown(UIControlledApplication uictrApp)
        {
            try
            {
                // The bridge exists only if initialization got at least as far as creating it.
                if (sm_BridgeMgdEnd != null)
                {
                    // Undoes LoadApps, InitFramework and Init in the reverse of the order they ran
                    // in setup, then disposes the bridge.
                    sm_BridgeMgdEnd.UnloadApps();
                    sm_BridgeMgdEnd.ShutdownFramework();
                    sm_BridgeMgdEnd.Shutdown();
                    sm_BridgeMgdEnd.Dispose();

                }

                // If setup succeeded, the handler was already removed, and removing it again has
                // no effect.
                sm_cachedUiCtrApp.ControlledApplication.ApplicationInitialized -= ControlledApplication_ApplicationInitialized;

                return Result.Succeeded;
            }
            catch (Exception)
            {
                return Result.Failed;
            }
        }


        private void ControlledApplication_ApplicationInitialized(
            object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            Autodesk.Revit.ApplicationServices.Application revitapp = sender as Autodesk.Revit.ApplicationServices.Application;
            Guid appcurrentid = revitapp.ActiveAddInId.GetGUID();

            if (sm_aID.Equals(appcurrentid))
            {
                try
                {
                    // Both the UIApplication and the utilities must exist before PatchMappingFiles
                    // and CheckFirstUse, which get their registry and add-in paths through
                    // sm_RvtUtils.
                    sm_cachedUiApp = new UIApplication(revitapp);

                    // Init Revit Utilities based on Revit UIApplication
                    sm_RvtUtils = PlatformUtilsMgdFactory.GetPlatformUtilsMgd(sm_cachedUiApp);

                    //Read version of Revit Interface
                    sm_RvtUtils.GetPitISRevitInterfaceVersion();

                    // Runs before the bridge is started, so files are copied and the merged index
                    // is written before any app is loaded.
                    PatchMappingFiles();


                    //Read current Language Strings
                    UILanguageStrings.ReadLanguageFile();

                    // Gets the bridge instance bound to this container. Init, InitFramework and
                    // LoadApps run in this order, and OnShutdown reverses them.
                    sm_BridgeMgdEnd = PitMgdNativeBridge.CBridgeMgdEnd.s_GetInstance(this);
                    sm_BridgeMgdEnd.Init();
                    sm_BridgeMgdEnd.InitFramework();
                    sm_BridgeMgdEnd.LoadApps();

                    CheckFirstUse();

                    // Detached after success so setup runs once; if any step throws, the handler
                    // stays attached and the error is shown.
                    sm_cachedUiCtrApp.ControlledApplication.ApplicationInitialized -= new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(ControlledApplication_ApplicationInitialized);
                }
                catch (System.Exception ex)
                {
                    // Setup errors appear in a dialog instead of being passed on to Revit.
                    TaskDialog.Show(sm_cTabName, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Uses a marker file in the add-in data folder to detect the first run across Revit
        /// sessions. Only on that run is the tab activated and made visible; the marker is created
        /// even if the tab is not found.
        /// </summary>
        void CheckFirstUse()
        {
            string currentaddinspace = sm_RvtUtils.GetCurrentAddinDataPath();
            string filename = currentaddinspace + @"\PitAppsContainerStartedBefore.txt";
            // If directory does not exist, create it
            if (!Directory.Exists(currentaddinspace))
            {
                Directory.CreateDirectory(currentaddinspace);
            }

            // Test if file exist, so no other instance of Revit started PAC before
            if (!File.Exists(filename))
            {
                var pitTab = ComponentManager.Ribbon.FindTab(sm_cTabName);
                if (pitTab != null)
                {
                    pitTab.IsActive = true;
                    pitTab.IsVisible = true;
                }

                // "Create" the file
                File.CreateText(filename).Dispose();

            }
        }

        /// <summary>
        /// Writes DigitalModel_Mappings.xml into the user data folder as an index of every
        /// DigiModMapping* file there. Each file gets one Mapping element holding its project,
        /// exchange_ruleset and db_instance attributes plus its full path. Any error is shown in a
        /// dialog and skips the remaining steps, including the shared parameter check.
        /// </summary>
        private void PatchMappingFiles()
        {
            try
            {
                // Copy configs to UserData
                string userDataDir;
                CopyStuff2UserData(out userDataDir);

                // The file list is taken before the old merged file is deleted. Its name does not
                // start with DigiModMapping, so it is never merged into itself.
                List<string> files = new List<string>(Directory.GetFiles(userDataDir));

                if (Directory.Exists(userDataDir))
                {
                    string mergefilenamepath = userDataDir + @"\DigitalModel_Mappings.xml";
                    if (File.Exists(mergefilenamepath))
                    {
                        File.Delete(mergefilenamepath);
                    }

                    XmlDocument mergefile = new XmlDocument();
                    XmlElement newRoot = mergefile.CreateElement("DigitalModelMappings");

                    foreach (string file in files)
                    {
                        string strfilename = Path.GetFileNameWithoutExtension(file);
                        if (strfilename.StartsWith("DigiModMapping"))
                        {

                            XmlDocument doc = new XmlDocument();
                            // Mapping files are read as Windows-1252 text, while the merged index
                            // is written as UTF-8.
                            StreamReader sr = new StreamReader(file, System.Text.Encoding.GetEncoding(1252));
                            string fileContents = sr.ReadToEnd();
                            sr.Dispose();

                            doc.LoadXml(fileContents);
                            // Only the first DigitalModelMapping element is read. A missing
                            // attribute yields an empty string, but a file without that element
                            // leaves root null and ends the whole merge through the catch.
                            XmlElement root = (XmlElement)doc.SelectSingleNode("//DigitalModelMapping");
                            string project = root.GetAttribute("project");
                            string exrule = root.GetAttribute("exchange_ruleset");
                            string dbinstance = root.GetAttribute("db_instance");

                            XmlElement newElem = mergefile.CreateElement("Mapping");
                            XmlAttribute projectAttr = mergefile.CreateAttribute("project");
                            projectAttr.Value = project;
                            XmlAttribute exchangeRulesetAttr = mergefile.CreateAttribute("exchange_ruleset");
                            exchangeRulesetAttr.Value = exrule;
                            XmlAttribute mappingFileAttr = mergefile.CreateAttribute("mapping_file");
                            mappingFileAttr.Value = file;
                            XmlAttribute dbInstanceAttr = mergefile.CreateAttribute("db_instance");
                            dbInstanceAttr.Value = dbinstance;
                            newElem.Attributes.Append(projectAttr);
                            newElem.Attributes.Append(exchangeRulesetAttr);
                            newElem.Attributes.Append(mappingFileAttr);
                            newElem.Attributes.Append(dbInstanceAttr);
                            newRoot.AppendChild(newElem);
                        }
                    }
                    mergefile.AppendChild(newRoot);

                    var sw = new StringWriter();
                    var xw = new XmlTextWriter(sw);
                    mergefile.WriteTo(xw);
                    // No declaration node was added to the document, so the UTF-8 declaration is
                    // prepended as text.
                    System.IO.File.WriteAllText(mergefilenamepath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sw.ToString(), System.Text.Encoding.UTF8);

                    PitSharedParameter.PitSharedParameterFileIsSet(sm_cachedUiApp);
                 }
            }
            catch (Exception ex)
            {
                TaskDialog.Show(sm_cTabName, ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors the config, data and resources folders from the shared data path into the user
        /// path, creating target folders as needed, and returns the user data folder. Exceptions
        /// are swallowed; if one occurs before the data folder is set, userDataDir stays empty and
        /// the caller's GetFiles fails inside its own catch.
        /// </summary>
        private void CopyStuff2UserData(out string userDataDir)
        {
            userDataDir = String.Empty;
            try
            {
                var dataPath = sm_RvtUtils.GetDataPathFromRegistry();
                var source = dataPath + @"\Shared";
                DirectoryInfo sourcedata = new DirectoryInfo(source);

                DirectoryInfo targetdata = new DirectoryInfo(sm_RvtUtils.GetUserPathFromRegistry());

                DirectoryInfo sourceconfig = new DirectoryInfo(sourcedata.FullName + @"\apps\PitAppISRevitInterface\config");
                DirectoryInfo targetconfig = new DirectoryInfo(targetdata.FullName + @"\apps\PitAppISRevitInterface\config");

                if (!targetconfig.Exists)
                {
                    targetconfig.Create();
                }

                if (sourceconfig.Exists)
                {
                    CopyOrUpdateFiles(sourceconfig, targetconfig);
                }

                DirectoryInfo sourcedatadata = new DirectoryInfo(sourcedata.FullName + @"\apps\PitAppISRevitInterface\data");
                DirectoryInfo targetdatadata = new DirectoryInfo(targetdata.FullName + @"\apps\PitAppISRevitInterface\data");
                if (!targetdatadata.Exists)
                {
                    targetdatadata.Create();
                }

                if (sourcedatadata.Exists)
                {
                    CopyOrUpdateFiles(sourcedatadata, targetdatadata);
                }

                // Set after the data folder sync and before the resources step, so a failure while
                // copying resources still returns this path.
                userDataDir = targetdatadata.FullName;

                DirectoryInfo sourceresources = new DirectoryInfo(sourcedata.FullName + @"\apps\PitAppISRevitInterface\resources");
                DirectoryInfo targetresources = new DirectoryInfo(targetdata.FullName + @"\apps\PitAppISRevitInterface\resources");
                if (!targetresources.Exists)
                {
                    targetresources.Create();
                }

                if (sourceresources.Exists)
                {
                    CopyOrUpdateFiles(sourceresources, targetresources);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Copies only the top level of the folder; subfolders are not visited. A missing target
        /// file is copied in. An existing one is overwritten only when the source was written
        /// later, so a user copy edited after the shared file is kept.
        /// </summary>
        private void CopyOrUpdateFiles(DirectoryInfo source, DirectoryInfo target)
        {
            if (!target.Exists)
            {
                target.Create();
            }

            foreach (FileInfo sourceFile in source.GetFiles())
            {
                FileInfo targetFile = new FileInfo(target.FullName + Path.DirectorySeparatorChar + sourceFile.Name);
                if (!targetFile.Exists)
                    sourceFile.CopyTo(targetFile.FullName);
                else
                {

                    if (sourceFile.LastWriteTime > targetFile.LastWriteTime)
                    {
                        sourceFile.CopyTo(targetFile.FullName, true);
                    }


                }
            }

        }
    }
}
