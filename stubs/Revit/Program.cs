// Stand-in for the host CAD program, which can't run here: it reads one add-in manifest as the
// host does and plays the host's part for it (start-up, the initialized event, the commands named
// on its command line, shutdown), and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit
{
    /// <summary>
    /// Plays the host for the one add-in manifest named first on its command line: it starts each
    /// application entry, raises the initialized event with that entry's id as the active add-in,
    /// runs the command entries whose Text matches the later arguments, then shuts the applications
    /// down. Revit itself finds its manifests and runs commands from its ribbon.
    /// </summary>
    static class Program
    {
        class AddInEntry
        {
            public string Type, AssemblyPath, FullClassName, Text;
            public AddInId Id;

            public object CreateInstance()
            {
                return Assembly.LoadFrom(AssemblyPath).CreateInstance(FullClassName);
            }
        }

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Revit.exe <manifest.addin> [command text ...]");
                return 2;
            }
            string manifest = Path.GetFullPath(args[0]);
            List<AddInEntry> addIns = XDocument.Load(manifest).Root.Elements("AddIn").Select(e => new AddInEntry
            {
                Type = (string)e.Attribute("Type"),
                AssemblyPath = Path.Combine(Path.GetDirectoryName(manifest), (string)e.Element("Assembly")),
                FullClassName = (string)e.Element("FullClassName"),
                Text = (string)e.Element("Text"),
                Id = new AddInId(new Guid((string)e.Element("AddInId"))),
            }).ToList();

            var session = new Application();
            var started = new List<KeyValuePair<IExternalApplication, UIControlledApplication>>();
            foreach (AddInEntry entry in addIns.Where(a => a.Type == "Application"))
            {
                var application = (IExternalApplication)entry.CreateInstance();
                var uiCtrApp = new UIControlledApplication(entry.Id);
                Console.WriteLine("OnStartup: " + application.OnStartup(uiCtrApp));
                started.Add(new KeyValuePair<IExternalApplication, UIControlledApplication>(application, uiCtrApp));
            }
            foreach (var pair in started)
            {
                session.ActiveAddInId = pair.Value.ActiveAddInId;
                pair.Value.ControlledApplication.RaiseApplicationInitialized(session);
            }
            Console.WriteLine("SharedParametersFilename: " + session.SharedParametersFilename);

            foreach (string text in args.Skip(1))
            {
                AddInEntry entry = addIns.FirstOrDefault(a => a.Type == "Command" && a.Text == text);
                if (entry == null)
                {
                    Console.WriteLine(text + ": no such command in " + manifest);
                    continue;
                }
                session.ActiveAddInId = entry.Id;
                string message = string.Empty;
                Result result = ((IExternalCommand)entry.CreateInstance()).Execute(new ExternalCommandData(), ref message, new ElementSet());
                Console.WriteLine(text + ": " + result + (string.IsNullOrEmpty(message) ? string.Empty : " (" + message + ")"));
            }

            foreach (var pair in started)
            {
                Console.WriteLine("OnShutdown: " + pair.Key.OnShutdown(pair.Value));
            }
            return 0;
        }
    }
}
