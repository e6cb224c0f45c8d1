/*
 * Declares the kernel32 INI reader that GrabberControl.UserSet calls to find the settings file
 * name.
 */
using System.Runtime.InteropServices;
using System.Text;

internal static class NativeMethods
{
    [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto)]
    public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
}
