/*
 * Stores and reads one value, the first-startup date, under a fixed subkey of HKEY_CURRENT_USER.
 * The value is encrypted with CryptoHandler.EncryptAES and the class password before writing and
 * decrypted on reading. Every write deletes and recreates the subkey, so it holds only the last
 * value written. GetFirstStartupDate returns null when the value is absent and turns any read or
 * decrypt failure into an exception saying the registry was changed.
 */
using System;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;


namespace dorlaVik
{
    class RegistryHandler
    {
        private const string MS_P = "at!&uiB2B/3/r5r9ElX9Z0Z";
        /// <summary>
        /// Name of the registry value that holds the encrypted text.
        /// </summary>
        private const string MS_Key = "2EBC6CF2-0D6B-4CA0-9C67-E05A75EC6D7C";
        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER, passed unchanged to every open, create and delete
        /// call.
        /// </summary>
        private const string MS_RegPath = @"Software\VB and VBA Program Settings\c4d59116-2dz45-419d-b4e3-734a17da5f1c\";

        private HashHandler moHash;

        public RegistryHandler()
        {
            moHash = new HashHandler();
        }

        private void SetHashValue(string psKey, string psValue)
        {
            string lsValue = moHash.Sha256FromStringAsString(psValue);
            SetStringValue(lsValue);
        }

        private void SetStringValue(string psValue)
        {
            string lsNewValue = CryptoHandler.EncryptAES(psValue, MS_P);
            SetRegValue(MS_Key, lsNewValue);
        }

        /// <summary>
        /// DateTime.ToString() follows the current culture, so the stored text and the text
        /// GetFirstStartupDate returns are in that culture's format.
        /// </summary>
        public void SetFirstStartupDate(DateTime poDate)
        {
            SetStringValue(poDate.ToString());
        }

        public string GetFirstStartupDate()
        {
            try
            {
                // A missing subkey or value returns null. A value that is present but fails to
                // decrypt throws.
                if (RegKeyExist(MS_RegPath, MS_Key))
                {
                    return CryptoHandler.DecryptAES(GetValue(MS_Key), MS_P);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: Registry has been changed!");
            }
        }

        private void SetRegValue(string psKey, string psValue)
        {
            RegistryKey NewKey = null;
            try
            {
                if (DirExists(MS_RegPath))
                {
                    // DeleteSubKey throws if the subkey has child subkeys. Deleting first leaves
                    // the new value as the only one.
                    Registry.CurrentUser.DeleteSubKey(MS_RegPath);
                }
                NewKey = Registry.CurrentUser.CreateSubKey(MS_RegPath);
                NewKey.SetValue(psKey, psValue);
                return;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: Could not write to Registry");
            }
            finally
            {
                NewKey.Close();
            }
        }

        private string GetValue(string psKey)
        {
            // Assumes the subkey exists; GetFirstStartupDate checks this with RegKeyExist before
            // calling.
            RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(MS_RegPath);
            object vlRet = RegKey.GetValue(psKey, null);
            RegKey.Close();
            return Conversions.ToString(vlRet);
        }

        public bool DirExists(string psDir)
        {
            RegistryKey oKey = Registry.CurrentUser.OpenSubKey(psDir);
            if (oKey is not null)
            {
                oKey.Close();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True only when the subkey exists and holds a value named psName. The subkey is opened
        /// once in DirExists and again here.
        /// </summary>
        private bool RegKeyExist(string psDir, string psName)
        {
            if (DirExists(psDir) == false)
            {
                return false;
            }
            RegistryKey oKey = Registry.CurrentUser.OpenSubKey(psDir);
            object Tmp = oKey.GetValue(psName);
            oKey.Close();
            if (Tmp is null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool KeyExists(string psKey)
        {
            return RegKeyExist(MS_RegPath, psKey);
        }
    }
}
