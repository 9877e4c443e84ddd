using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace NorleRio
{
    /// <summary>   
    /// C# wrapper for Win32 API functions regarding registry read and write.   
    /// </summary>   
    public static class MyRegistry
    {
        /// <summary>   
        /// Constants for the root keys of the registry.   
        /// Use the following registry root folders.   
        /// </summary> 
        public enum RegistryRoot : uint
        {
            /// <summary>
            /// These are the Win32 predefined root-key handle values.
            /// </summary>
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_CURRENT_USER = 0x80000001,
        }


        /// <summary>   
        /// Constants for desired read/write operations on the registry.   
        /// Use the following constants to set your operations on the specified registry key.   
        /// You may find a complete list of RegOpenKeyEx access rights at:   
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/registry_key_security_and_access_rights.asp   
        /// </summary>   
        public enum SamDesiredFlag : int
        {
            KEY_ALL_ACCESS = 0x3F,
            /// <summary>
            /// Each combines a WOW64 view bit with query access: 0x0101 is 0x0100 plus 0x0001.
            /// </summary>
            KEY_WOW64_64KEY = 0x0101,
            KEY_WOW64_32KEY = 0x0201,
        }


        /// <summary>   
        /// Windows API .dll function from advapi32.dll for opening the specified registry key.   
        /// </summary>   
        /// <param name="hKey">Handler of the currently open key or any of the predefined reserved handle values.</param>   
        /// <param name="lpSubKey">Address of a null-terminated string that contains the name of the subkey to open.</param>   
        /// <param name="ulOptions">This parameter is reserved and must be zero.</param>   
        /// <param name="samDesired"> Mask that specifies the access rights for the key to be opened.</param>   
        /// <param name="phkResult">Address of a variable that receives a handle to the opened key. </param>   
        /// <returns>0 == ERROR_SUCCESS, 1 == ERROR_OPEN_FAILED</returns>   
        [DllImport("advapi32.dll")]
        private static extern int RegOpenKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out UIntPtr phkResult);


        /// <summary>   
        /// Windows API .dll function from advapi32.dll for querying a value from the specified key of opened registry.   
        /// </summary>   
        /// <param name="hKey">Handler of the currently open key or any of the predefined reserved handle values.</param>   
        /// <param name="lpValueName">Address of a null-terminated string containing the name of the value to query. </param>   
        /// <param name="lpReserved">Reserved; must be NULL.</param>   
        /// <param name="lpType">Address of a variable that receives a code indicating the type of data stored in the specified value.</param>   
        /// <param name="lpData">A buffer that receives the value’s data.</param>   
        /// <param name="lpcbData">Address of a variable that specifies the size, in bytes, of the buffer pointed to by the lpData parameter.</param>   
        /// <returns>0 == ERROR_SUCCESS, 2 == ERROR_FILE_NOT_FOUND</returns>   
        [DllImport("advapi32.dll")]
        private static extern int RegQueryValueEx(
            UIntPtr hKey,
            string lpValueName,
            int lpReserved,
            out uint lpType,
            StringBuilder lpData,
            ref int lpcbData);


        /// <summary>   
        /// Windows API .dll function from advapi32.dll for closing a key opened by RegOpenKeyEx.   
        /// </summary>   
        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(UIntPtr hKey);


        /// <summary>   
        /// Reads a string from windows registry for the given registry folder, path and key name.   
        /// </summary>   
        /// <param name="rootFolder">Use MyRegistry.RegistryRoot constants.</param>   
        /// <param name="path">registry path, e.g. C:\</param>   
        /// <param name="keyName">registry key name.</param>   
        /// <param name="samDesired">Use MyRegistry.SamDesiredFlag constants.</param>   
        /// <returns>returns the string from windows registry for the given registry folder, path and key name</returns>   
        public static string GetRegistryValue(RegistryRoot rootFolder, string path, string keyName, SamDesiredFlag samDesired)
        {
            // Reads a string value, trying the managed registry API first and the Win32 calls
            // second.
            UIntPtr registryHandle;
            int rk;
            uint type;
            // The Win32 read starts with this 100-character buffer and grows it when the value is longer.
            StringBuilder returnedData = new StringBuilder(100); // Receives the string.
            int returnedDataLen = returnedData.Capacity;
            // The full path is only used to build the exception messages.
            string fullPath = rootFolder.ToString() + "\\" + path;

            // The managed read looks under the root and in the view that samDesired asks for (the
            // RegistryHive and RegistryView values are the same numbers), with the value name
            // upper-cased.
            string res = Read32(path, keyName, (RegistryHive)rootFolder, (RegistryView)((int)samDesired & 0x0300));
            // A missing key or value gives an empty or null result, and only then does the Win32
            // path run.
            if (!string.IsNullOrEmpty(res))
                return res;

            rk = RegOpenKeyEx(new UIntPtr((uint)rootFolder), path, 0U, (int)samDesired, out registryHandle);
            if (rk != 0)
            {
                // A non-zero return is a Win32 error code, which is put into the message.
                throw new Exception(String.Format("Opening path {0} failed with error code {1}", fullPath, rk));
            }

            // On entry returnedDataLen holds the buffer size, and the call updates it with the
            // size of the data.
            rk = RegQueryValueEx(registryHandle, keyName, 0, out type, returnedData, ref returnedDataLen);
            // 234 is ERROR_MORE_DATA: returnedDataLen now holds the size the value needs.
            if (rk == 234)
            {
                returnedData.Capacity = returnedDataLen;
                rk = RegQueryValueEx(registryHandle, keyName, 0, out type, returnedData, ref returnedDataLen);
            }
            RegCloseKey(registryHandle);
            if (rk != 0)
            {
                throw new Exception(String.Format("Opening value {0} from {1} failed with error code {2}", keyName, fullPath, rk));
            }
            return returnedData.ToString();
        }

        /// <summary>
        /// Reads a string value from HKEY_LOCAL_MACHINE, or the hive given, in the process's
        /// default registry view, or the view given.
        /// </summary>
        public static string Read32(string subKey, string KeyName, RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Default)//32 bit
        {

            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view);
            // OpenSubKey returns null when the key does not exist, which the branch below turns
            // into an empty string.
            Microsoft.Win32.RegistryKey myKey = regKey.OpenSubKey(subKey);
            object myObject = null;
            try
            {
                if (myKey != null)
                {
                    // GetValue returns null when the value is missing, so the result can be null
                    // rather than empty.
                    myObject = myKey.GetValue(KeyName.ToUpper());
   
                }
                else
                    myObject = string.Empty;
            }
            catch
            {
                // Any error while reading yields an empty string, which sends the caller to the
                // Win32 path.
                myObject = string.Empty;
            }
            if (myKey != null)
                myKey.Close();
            // A value that is not a string, such as a DWORD, makes this cast throw
            // InvalidCastException.
            return (string)myObject;
        }
    }
}
