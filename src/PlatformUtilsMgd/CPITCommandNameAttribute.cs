using System;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Names the command that a ribbon command class runs; the name is the last part of the
    /// command code that goes to the bridge.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CPITCommandNameAttribute : Attribute
    {
        public CPITCommandNameAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
