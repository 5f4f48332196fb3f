// Stand-in for the host CAD program's API (RevitAPI, RevitAPIUI and AdWindows), which can't run
// here: only the types and members that the add-in calls, plus what the stand-in host needs to
// play the host's part. It does no CAD work.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        private readonly Guid m_guid;
        public AddInId(Guid guid) { m_guid = guid; }
        public Guid GetGUID() { return m_guid; }
    }

    public class ElementSet { }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;

    /// <summary>The running host session; the host sets the add-in that is active.</summary>
    public class Application
    {
        public AddInId ActiveAddInId { get; set; }
        public string SharedParametersFilename { get; set; } = string.Empty;
    }

    public class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        /// <summary>Host side: raised once the host has started, with the session as sender.</summary>
        public void RaiseApplicationInitialized(Application application)
        {
            ApplicationInitialized?.Invoke(application, new ApplicationInitializedEventArgs());
        }
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;

    public enum Result { Succeeded, Failed }

    public class ExternalCommandData { }

    public class AddInCommandBinding { }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What an application add-in gets at start-up, before the host has finished starting.</summary>
    public class UIControlledApplication
    {
        public UIControlledApplication(AddInId addInId) { ActiveAddInId = addInId; }
        public AddInId ActiveAddInId { get; }
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
    }

    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
    }

    /// <summary>The host's message dialog; the stand-in prints it instead.</summary>
    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : EventArgs { }
}

namespace Autodesk.Windows
{
    public class RibbonTab
    {
        public string Title { get; set; }
        public bool IsActive { get; set; }
        public bool IsVisible { get; set; }
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public RibbonTab FindTab(string title) { return Tabs.FirstOrDefault(t => t.Title == title); }
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }
}
