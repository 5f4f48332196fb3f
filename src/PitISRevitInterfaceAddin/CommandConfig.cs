/*
 * Declares the add-in's Revit commands as empty subclasses of CPITExternalCommand. Each one is
 * tagged with the command name that the base Execute appends to the menu and group names to form
 * the code sent to the native bridge. Implementing IExternalCommand lets Revit create and run each
 * class, while all behaviour comes from the base class. Every command uses manual transaction and
 * regeneration modes, so Revit does not open a transaction around it.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace PitISRevitInterfaceAddin
{
    /// <summary>
    /// This resolves to the code "&lt;menu&gt;.&lt;group&gt;.AppCtrlConfig". The class name plays
    /// no part in choosing what the bridge runs.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("AppCtrlConfig")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DebugOptionsCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("AppCtrlInfo")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DebugInfoCommand : CPITExternalCommand, IExternalCommand
    {
    }


    /// <summary>
    /// Each command needs its own class because Revit identifies an external command by its full
    /// type name; the bodies stay empty because Execute is inherited.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("Connect")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ConnectCommand : CPITExternalCommand, IExternalCommand
    {
    }    
    

    [PlatformUtilsMgd.CPITCommandNameAttribute("Disconnect")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DisconnectCommand : CPITExternalCommand, IExternalCommand
    {
    }   
    
    /// <summary>
    /// Only the attribute string "DataXchg" reaches the bridge, so renaming the class does not
    /// change the code that is sent.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("DataXchg")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DataSynchCommand : CPITExternalCommand, IExternalCommand
    {
    }   

    [PlatformUtilsMgd.CPITCommandNameAttribute("XchgMap")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DataSynchMapCommand : CPITExternalCommand, IExternalCommand
    {
    }  
    
    /// <summary>
    /// The single-element and all-elements metadata deletions are separate classes with separate
    /// names, so each has its own entry point and bridge code.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("DeleteMetadata")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DeleteMetaDataCommand : CPITExternalCommand, IExternalCommand
    {
    }  
    
    [PlatformUtilsMgd.CPITCommandNameAttribute("ShowMetadata")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowMetaDataCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("DeleteAllMetadata")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DeleteAllMetaDataCommand : CPITExternalCommand, IExternalCommand
    {
    }    
    
    [PlatformUtilsMgd.CPITCommandNameAttribute("ShowInFM")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowInFmCommand : CPITExternalCommand, IExternalCommand
    {
    }


    /// <summary>
    /// Manual transaction mode means any model change made for this command must be wrapped in a
    /// transaction by the code the bridge calls.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("InkArea")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InkAreaCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("FilterElements")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FilterElementsCommand : CPITExternalCommand, IExternalCommand
    {
    }


    /// <summary>
    /// Only this attribute string, exactly as written, becomes the last segment of the bridge code.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("CreateArePlan")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CreateAreaPlanCommand : CPITExternalCommand, IExternalCommand
    {
    }

    /// <summary>
    /// The import and export commands follow the same pattern; the format is expressed solely
    /// through the attribute string, e.g. "CSVImport" versus "XMLImport".
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("CSVImport")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportCsvCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("XMLImport")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ImportXmlCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("CSVExport")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportCsvCommand : CPITExternalCommand, IExternalCommand
    {
    }

    [PlatformUtilsMgd.CPITCommandNameAttribute("XMLExport")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportXmlCommand : CPITExternalCommand, IExternalCommand
    {
    }


    /// <summary>
    /// Changing any of these attribute strings changes the code passed to the bridge and to
    /// SetActivatedUiElement.
    /// </summary>
    [PlatformUtilsMgd.CPITCommandNameAttribute("Config")]
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowConfigDialogCommand : CPITExternalCommand, IExternalCommand
    {
    }

}
