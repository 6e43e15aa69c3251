/*
 * Reads and writes security settings that are kept in the registry as encrypted Unicode strings:
 * the logon way and three print security switches. Every call derives the same key by hashing the
 * DECRYPT_KEY constant with MD5 and wraps it in a TripleDESWrapper, so values written by
 * SavePrintingSecuritySettings can be read back by GetPrintingSecuritySettings. The settings sit
 * under the SecuritySettings key, and the print switches sit in its PrintSecuritySettings subkey.
 */
using Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace TELLENOR
{
    /// <summary>
    /// Encapsulates security configuration (logon ways, etc...)
    /// </summary>
    public class SecurityConfiguration
    {
        public const string DECRYPT_KEY = "<DECRYPT_KEY>";
        public const string SECURITY_SETTINGS_KEY = "SecuritySettings";
        public const string LOGON_WAY_KEY = "LogonWay";
        public const string PRINT_SECURITY_SETTINGS_KEY = "PrintSecuritySettings";

        public const string PRINT_SECURITY_ENABLE_MAGNETIC_KEY = "MagneticField";
        public const string PRINT_SECURITY_ENABLE_SMART_CARD_KEY = "SmartCardField";
        public const string PRINT_SECURITY_ENABLE_SPOOLER_KEY = "PrintSpoolerField"; 


        private static byte[] GetEncryptionKey()
        {
            var cryptoServiceProvider = new
            System.Security.Cryptography.MD5CryptoServiceProvider();
            // MD5 of the constant's UTF-16 bytes gives a fixed 16-byte key, so changing
            // DECRYPT_KEY makes the key stop matching values that are already stored.
            return cryptoServiceProvider.ComputeHash(Encoding.Unicode.GetBytes(DECRYPT_KEY));
        }

        internal static LogonWays GetLogonWay()
        {
            TripleDESWrapper encryptor = new TripleDESWrapper(GetEncryptionKey());
            object logonWay = RegistrySettingsProvider.GetKeyValue(SECURITY_SETTINGS_KEY, LOGON_WAY_KEY, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            // With no stored value, the logon way defaults to Application. Otherwise the decrypted
            // text is parsed with letter case ignored.
            if (logonWay == null)
            {
                return LogonWays.Application;
            }
            return (LogonWays)Enum.Parse(typeof(LogonWays), Encoding.Unicode.GetString(encryptor.Decrypt((byte[])logonWay)), true);
        }

        //In this function we read from the registry the settings (if the exists) of the printing options
        public static Dictionary<string,bool> GetPrintingSecuritySettings()
        {
            TripleDESWrapper encryptor = new TripleDESWrapper(GetEncryptionKey());

            Dictionary<string,bool> booleanDic = new Dictionary<string,bool>();
            object readBool = RegistrySettingsProvider.GetKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_MAGNETIC_KEY, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            // The magnetic value alone decides whether anything was saved. If it is absent, an
            // empty dictionary is returned; otherwise the smart card and spooler values are read
            // and decrypted as well.
            if (readBool == null)
            {
                return booleanDic;
            }

            // Each flag is stored as the text from bool.ToString, "True" or "False", so bool.Parse
            // restores it.
            booleanDic.Add(PRINT_SECURITY_ENABLE_MAGNETIC_KEY, bool.Parse(Encoding.Unicode.GetString(encryptor.Decrypt((byte[])readBool))));

            readBool = RegistrySettingsProvider.GetKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_SMART_CARD_KEY, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            booleanDic.Add(PRINT_SECURITY_ENABLE_SMART_CARD_KEY, bool.Parse(Encoding.Unicode.GetString(encryptor.Decrypt((byte[])readBool))));

            readBool = RegistrySettingsProvider.GetKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_SPOOLER_KEY, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
            booleanDic.Add(PRINT_SECURITY_ENABLE_SPOOLER_KEY, bool.Parse(Encoding.Unicode.GetString(encryptor.Decrypt((byte[])readBool))));

            return booleanDic;
        }

        //This function writes to the registry printing settings
        public static void SavePrintingSecuritySettings(Dictionary<string,bool> arr)
        {
            TripleDESWrapper encryptor = new TripleDESWrapper(GetEncryptionKey());
            // The dictionary must hold all three keys. A missing key throws KeyNotFoundException,
            // and any flags written before it stay saved.
            object encryptedValue = encryptor.Encrypt(Encoding.Unicode.GetBytes(arr[PRINT_SECURITY_ENABLE_MAGNETIC_KEY].ToString()));
            // Values are written at the MachineOrUser level, the same level the getter reads from.
            RegistrySettingsProvider.SaveKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_MAGNETIC_KEY, encryptedValue, RegistrySettingsProvider.SettingsLevel.MachineOrUser);

            encryptedValue = encryptor.Encrypt(Encoding.Unicode.GetBytes(arr[PRINT_SECURITY_ENABLE_SMART_CARD_KEY].ToString()));
            RegistrySettingsProvider.SaveKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_SMART_CARD_KEY, encryptedValue, RegistrySettingsProvider.SettingsLevel.MachineOrUser);

            encryptedValue = encryptor.Encrypt(Encoding.Unicode.GetBytes(arr[PRINT_SECURITY_ENABLE_SPOOLER_KEY].ToString()));
            RegistrySettingsProvider.SaveKeyValue(SECURITY_SETTINGS_KEY + "\\" + PRINT_SECURITY_SETTINGS_KEY, PRINT_SECURITY_ENABLE_SPOOLER_KEY, encryptedValue, RegistrySettingsProvider.SettingsLevel.MachineOrUser);
        }
    }
}
