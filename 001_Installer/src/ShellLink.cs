using System;
using System.IO;

namespace Installer
{
    /// <summary>
    /// Windows shortcuts, written through the shell's scripting object.
    /// </summary>
    public static class ShellLink
    {
        /// <summary>
        /// Writes name.lnk on the user's desktop, pointing at target.
        /// </summary>
        public static void CreateLinkOnDesktop(string name, string description, string target)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var link = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk"));
            link.TargetPath = target;
            link.WorkingDirectory = Path.GetDirectoryName(target);
            link.Description = description;
            link.Save();
        }
    }
}
