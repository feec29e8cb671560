/*
 * Holds process-wide settings. These are a platform value that defaults to WinCE and can be
 * reassigned, flags derived from it, a check for a 640×480 primary screen, and a settable
 * main-assembly reference.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace GenLib
{
    public class Environment
    {
        public enum PlatformEnum
        {
            WinCE = 0,
            PPC = 1,
            /// <summary>
            /// An alias with the same value, so PlatformWinCE is true for either name.
            /// </summary>
            WindowsCE = WinCE
        }

        public static bool PlatformWinCE
        {
            get { return Platform == PlatformEnum.WinCE; }
        }

        public static bool PlatformPPC
        {
            get { return Platform == PlatformEnum.PPC; }
        }

        public static bool Screen640x480
        {
            get
            {
                // Both dimensions must match exactly; 640×400 gives false.
                if (Screen.PrimaryScreen.Bounds.Width == 640)
                {
                    if (Screen.PrimaryScreen.Bounds.Height == 480) return true;
                }
                return false;
            }
        }

        public static PlatformEnum Platform = PlatformEnum.WinCE;

        private static Assembly _assMain;
        public static Assembly MainAssembly
        {
            get { return _assMain; }
            set { _assMain = value; }
        }
    }
}
