/*
 * Reads a single value from an INI file through the Win32 GetPrivateProfileString call. A missing
 * file, section or key yields the empty default.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ZallaVo.Installer.V2 
{
    public static class IniReader
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(
            string lpAppName, string lpKeyName,
            string lpDefault, StringBuilder lpReturnedString,
            int nSize, string lpFileName);

        public static string ReadValue(string section, string key, string filePath)
        {
            // Longer values are cut off, because the 512-character buffer includes the terminator.
            var buffer = new StringBuilder(512);
            GetPrivateProfileString(section, key, "", buffer, buffer.Capacity, filePath);
            return buffer.ToString();
        }
    }
}
