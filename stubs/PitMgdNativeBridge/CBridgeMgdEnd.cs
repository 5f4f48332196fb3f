// Stand-in for the managed end of the native command framework, which runs every command and
// can't be had here. It keeps which of its start steps ran and, for a command, only prints the
// command code; it knows no command names.
using System;
using System.Runtime.InteropServices;

namespace PitMgdNativeBridge
{
    public class CBridgeMgdEnd : IDisposable
    {
        static CBridgeMgdEnd sm_instance;
        bool m_bInit;
        bool m_bFrameworkInit;
        bool m_bAppsLoaded;

        /// <summary>One instance per process until it is disposed.</summary>
        public static CBridgeMgdEnd s_GetInstance(object application)
        {
            if (sm_instance == null)
            {
                sm_instance = new CBridgeMgdEnd();
            }
            return sm_instance;
        }

        public void Init() { m_bInit = true; }

        public void InitFramework() { m_bFrameworkInit = m_bInit; }

        public void LoadApps() { m_bAppsLoaded = m_bFrameworkInit; }

        public void UnloadApps() { m_bAppsLoaded = false; }

        public void ShutdownFramework() { m_bFrameworkInit = false; }

        public void Shutdown() { m_bInit = false; }

        public void Dispose()
        {
            if (sm_instance == this)
            {
                sm_instance = null;
            }
        }

        /// <summary>
        /// The command name is the last part of the code (menu.group.command). The last argument's
        /// meaning is not known from the callers; the stand-in does not use it.
        /// </summary>
        public bool ExecuteCommand2(ref string strMessage, string strCommandCode, GCHandle commandData, bool bOption)
        {
            if (!m_bAppsLoaded)
            {
                strMessage = "The apps are not loaded.";
                return false;
            }
            if (!commandData.IsAllocated || commandData.Target == null)
            {
                strMessage = "No command data.";
                return false;
            }
            if (string.IsNullOrEmpty(strCommandCode) || strCommandCode.EndsWith("."))
            {
                strMessage = "No command name in '" + strCommandCode + "'.";
                return false;
            }
            Console.WriteLine(strCommandCode);
            return true;
        }
    }
}
