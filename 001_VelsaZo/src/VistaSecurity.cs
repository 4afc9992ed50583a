/*
 * Detects whether the process holds administrator rights, relaunches the executable through the
 * shell's "runas" verb to request elevation, and puts the elevation shield on a button. IsAdmin
 * tests the current Windows identity's token, so under User Account Control a non-elevated session
 * reports false even for an administrator account. RestartElevated rebuilds the command line from
 * the original arguments and hands it to StartElevated, which starts the new process. Program.Main
 * calls IsAdmin and then RestartElevated with wait false, and returns straight after.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Diagnostics;

namespace VelsaZo
{
    public class VistaSecurity
    {
        [DllImport("user32")]
        public static extern UInt32 SendMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);

        internal const int BCM_FIRST = 0x1600;
        internal const int BCM_SETSHIELD = BCM_FIRST + 0x000C;

        public static bool IsAdmin
        {
            get
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal p = new WindowsPrincipal(id);
                return p.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static void SetButtonShield(Button b, bool isSet)
        {
            // The shield is drawn only on buttons using the system flat style.
            b.FlatStyle = FlatStyle.System;
            // A nonzero lParam shows the shield and 0 hides it. Reading b.Handle creates the
            // window handle if the button has none yet.
            VistaSecurity.SendMessage(b.Handle, VistaSecurity.BCM_SETSHIELD, 0, isSet ? 0xFFFFFFFF : 0x0);
        }

        public static void RestartElevated(string[] args, bool wait)
        {
            string argumentString = "";

            foreach (string arg in args)
            {
                // Backslashes before a quote or the closing quote are doubled and each quote escaped,
                // so the restarted process receives every argument as it was given.
                string quoted = Regex.Replace(Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1");
                // Each argument is wrapped in quotes and separated by single spaces. For example,
                // the arguments a and b"c give the string "a" "b\"c".
                if (argumentString.Equals(""))
                    argumentString += "\"" + quoted + "\"";
                else
                    argumentString += " \"" + quoted + "\"";
            }

            StartElevated(Application.ExecutablePath, argumentString, wait);
        }

        public static void StartElevated(string fileName, string arguments, bool wait)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            // Verb only takes effect through shell execution, so "runas" needs UseShellExecute set
            // to true.
            info.UseShellExecute = true;
            info.WorkingDirectory = Environment.CurrentDirectory;
            info.FileName = fileName;
            info.Arguments = arguments;
            info.Verb = "runas";

            try
            {
                Process p = Process.Start(info);
                if (wait)
                    p.WaitForExit();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return;
            }
        }
    }
}
