/*
 * Base class for Revit external commands that hands each invocation to a native bridge. The
 * command is identified by a dotted code made of the localized menu name, the localized group name
 * and the subclass's command-name attribute. Execute pins the command data in a GCHandle, marks
 * the UI element as activated, calls the bridge, frees the handle and turns the bridge's boolean
 * into a Revit Result. It depends on PIT_AppContainer having already set its static utilities and
 * bridge.
 */
using PitMgdNativeBridge;
using PlatformUtilsMgd;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PitISRevitInterfaceAddin
{
    public class CPITExternalCommand
    {
        static string sm_menuName;
        static string sm_groupName;
        string m_strCommandName;

        /// <summary>
        /// Runs once, before the type is first used, so the menu and group names are read a single
        /// time and stay fixed for the rest of the process.
        /// </summary>
        static CPITExternalCommand()
        {
            sm_menuName = string.Empty;
            sm_groupName = string.Empty;
            sm_menuName = UILanguageStrings.GetUiString("MenuName");
            sm_groupName = UILanguageStrings.GetUiString("MenuGroup");
        }

        private string ReadOwnCommandNameAttribute()
        {
            CPITCommandNameAttribute commandNameAttribute =
              GetType().GetCustomAttributes(
                typeof(CPITCommandNameAttribute), true).
              FirstOrDefault()
              as CPITCommandNameAttribute;

            if (null == commandNameAttribute)
            {
                // no command will be executed if name of command is not set
                return null;
            }
            return commandNameAttribute.CommandName;
        }

        /// <summary>
        /// Builds the code from the cached pieces: menu "M", group "G" and attribute "Connect" give
        /// "M.G.Connect". While the attribute lookup yields null or empty, it is retried on each
        /// read, and the code ends in a bare trailing dot ("M.G.").
        /// </summary>
        private string StrCommandCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_strCommandName))
                {
                    m_strCommandName = ReadOwnCommandNameAttribute();
                }
                return sm_menuName + "." + sm_groupName + "." + m_strCommandName;
            }
        }

        public Result Execute(ExternalCommandData _commandData, ref string _strMessage, ElementSet _elements)
        {
            // The handle gives the native side a reference to the managed command data for the
            // duration of the bridge call.
            GCHandle commandDataHandle = GCHandle.Alloc(_commandData);
            try
            {
                commandDataHandle.Target = _commandData;

                PIT_AppContainer.sm_RvtUtils.SetActivatedUiElement(StrCommandCode);
                // StrCommandCode is read twice here. The first read caches the name, so both calls
                // see the same code.
                bool bRes = PIT_AppContainer.sm_BridgeMgdEnd.ExecuteCommand2(ref _strMessage, StrCommandCode, commandDataHandle, true);

                // Free the handle; you do not need the object anymore
                if (commandDataHandle.IsAllocated)
                {
                    commandDataHandle.Free();
                }

                return (bRes ? Result.Succeeded : Result.Failed);
            }
            catch (Exception e)
            {
                // Any exception, including a bridge that is not yet set up, is reported to the
                // host as a failure with the exception as its message.
                commandDataHandle.Free();
                _strMessage = e.ToString();
                return Result.Failed;
            }
        }

    }
}
