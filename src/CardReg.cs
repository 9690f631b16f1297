/*
 * Reads, writes and deletes values under three fixed subkeys of HKEY_LOCAL_MACHINE. The record key
 * holds the last card, time, result and user; the config key holds the server address, group and
 * option numbers; the card key holds one binary blob per card number. Every helper opens the base
 * key in the 64-bit view on a 64-bit OS and in the 32-bit view otherwise, so 32-bit and 64-bit
 * processes share one location. Failures are swallowed and reported as false, an empty string,
 * null or zeros rather than as exceptions.
 */
using System;
using Microsoft.Win32;

namespace ClientConfig
{
    class CardReg
    {
        /// <summary>
        /// Holds the CardNo, DateTime, Result and UserName values that ClearValues removes;
        /// GetRecordDateTime reads DateTime from here.
        /// </summary>
        static string SoftKey = @"Software\MIREVIK\WinLogon\Record";
        /// <summary>
        /// Config values stored here: SeverUrl, GroupID, Edition, OutofTime and CardLeave.
        /// </summary>
        static string WinKey = @"Software\MIREVIK\WinLogon\WinConfig";
        /// <summary>
        /// Binary values named by card number, written by WriteValue_CardKey, read by GetbytesValue
        /// and removed by DelValue_Card.
        /// </summary>
        static string CardKey = @"Software\MIREVIK\WinLogon\Config";

        /// <summary>
        /// 将二进制保存到WinLogon的WinConfig目录
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteValue_WinConfig(string key, byte[] Data)
        {
            return WriteValue(key, Data, WinKey);
        }
        /// <summary>
        /// 将二进制保存到cardKey目录
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteValue_CardKey(string key, byte[] Data)
        {
            return WriteValue(key, Data, CardKey);
        }
        /// <summary>
        /// 将二进制保存到WinLogon
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteValue(string Key, byte[] Data,string path)
        {
           
            bool result = false;
            // Choosing the view from the OS bitness keeps a 32-bit process from being redirected
            // to the WOW6432Node copy on a 64-bit system.
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            try
            {
                // CreateSubKey opens the key or creates the whole path if it is missing. Without
                // write access to HKLM it throws, and the method returns false.
                RegistryKey regkey = hklm.CreateSubKey(path);
                // An existing value with the same name is replaced. Binary kind is what the byte[]
                // cast in GetbytesValue needs.
                regkey.SetValue(Key, Data, RegistryValueKind.Binary);
                regkey.Close();
                result = true;
            }
            catch
            {
                
            }
            return result;
        }
        /// <summary>
        /// 将int保存到WinConfig下
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteValue_WinConfig(string key, int Data)
        {

            return WriteIntValue(key, Data, WinKey);
        }
        /// <summary>
        /// 将Int型写到指定目录
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteIntValue(string Key, int Data,string path)
        {
            bool result = false;
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            
            try
            {
                RegistryKey regkey = hklm.CreateSubKey(path);
                // Stored as a DWord so that GetValue(out ...) reads it back as an int.
                regkey.SetValue(Key, Data, RegistryValueKind.DWord);
                regkey.Close();
                result = true;
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// 将string型保存到WinConfig键
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteValue_WinConfig(string key, string Data)
        {
            return WriteValue(key, Data, WinKey);
        }
        /// <summary>
        /// Same flow as the binary overload but stores a string value. A null Data makes SetValue
        /// throw, so false is returned.
        /// </summary>
        public static bool WriteValue(string Key, string Data,string path)
        {            
            bool result = false;
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            
            try
            {
                RegistryKey regkey = hklm.CreateSubKey(path);
                regkey.SetValue(Key, Data, RegistryValueKind.String);
                regkey.Close();
                result = true;
            }
            catch
            {
            }
            return result;
        }
        public static void ClearValues()
        {
            // Each deletion runs even when an earlier one fails, because DelValue reports a
            // missing value by returning false.
            DelValue("CardNo", SoftKey);
            DelValue("DateTime", SoftKey);
            DelValue("Result", SoftKey);
            DelValue("UserName", SoftKey);
        }
        /// <summary>
        /// 得到服务器的Url
        /// </summary>
        /// <returns></returns>
        public static string GetUrl()
        {
            // The value name is spelled SeverUrl here and in SetUrl; both must match for a stored
            // address to be read back.
            return GetValue_WinConfig("SeverUrl");
        }

        public static bool SetUrl(string url)
        {
          return  WriteValue_WinConfig("SeverUrl", url);
        }

        /// <summary>
        /// 得到GroupID
        /// </summary>
        /// <returns></returns>
        public static string GetGroupID()
        {
            return GetValue_WinConfig("GroupID");
        }

        public static bool SetGroupID(string GroupID)
        {
           return WriteValue_WinConfig("GroupID", GroupID);
        }

        public static string GetRecordDateTime( )
        {
            return GetValue("DateTime", SoftKey);
        }
       
        public static bool DelValue_Card(string CardNo)
        {
            return DelValue(CardNo, CardKey);
        }
        public static bool DelValue( string ValueName,string path)
        {
            bool result = false;
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            
            try
            {
                RegistryKey regkey = hklm.CreateSubKey(path);
                // DeleteValue throws when the value does not exist, so a missing value returns
                // false. The key path is still created by CreateSubKey even for a delete.
                regkey.DeleteValue(ValueName);
                regkey.Close();
                result = true;
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// 从WinConfig目录读取String型的值
        /// </summary>
        /// <param name="ValueName"></param>
        /// <returns></returns>
        public static string GetValue_WinConfig(string ValueName)
        {
            return GetValue(ValueName, WinKey);
        }

        public static string GetValue(string ValueName,string path)
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            try
            {
                // Reading through CreateSubKey creates the key if it is absent and requests write
                // access, so a process without HKLM write rights lands in the catch and gets "".
                RegistryKey regkey = hklm.CreateSubKey(path);
                object o = regkey.GetValue(ValueName);
                regkey.Close();
                // A missing value and any error both return "", so callers cannot tell them apart.
                if (o == null)
                {
                    return "";
                }
                
                return Convert.ToString(o);
            }
            catch
            {
                return "";
            }
        }
        public static byte[] GetbytesValue(string CardNo)
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            try
            {
                RegistryKey regkey = hklm.CreateSubKey(CardKey);
                object o = regkey.GetValue(CardNo);
                regkey.Close();

                if (o == null)
                {
                    return null;
                }
                // The cast throws for a non-binary value, which the catch turns into null. Null
                // therefore means a missing value, a wrong kind or an error.
                return (byte[])o;
            }
            catch (Exception)
            {
                return null;
            }
            
        }

        /// <summary>
        /// 得到WinConfig下的配置密码匹配方式
        /// </summary>
        /// <param name="Edition"></param>
        /// <param name="Method1"></param>
        /// <param name="Method2"></param>
        public static void GetValue(out int Edition, out int Method1, out int Method2)
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));
            try
            {
                RegistryKey regkey = hklm.CreateSubKey(WinKey);
                // Edition, OutofTime and CardLeave map to Edition, Method1 and Method2 in that
                // order; a missing value gives 0.
                object o = regkey.GetValue("Edition");
                if (o == null)
                {
                    Edition = 0;
                }
                else
                {
                    // Convert.ToInt32 accepts a DWord or a numeric string. A non-numeric string
                    // throws, and the catch then sets all three outputs to 0, including ones
                    // already read.
                    Edition = Convert.ToInt32(o);
                }

                o = regkey.GetValue("OutofTime");
                if (o == null)
                {
                    Method1 = 0;
                }
                else
                {
                    Method1 =Convert.ToInt32(o);
                }

                o = regkey.GetValue("CardLeave");
                regkey.Close();
                if (o == null)
                {
                    Method2 = 0;
                }
                else
                {
                    Method2 = Convert.ToInt32(o);
                }
            }
            catch
            {
                Edition = 0;
                Method1 = 0;
                Method2 = 0;
            }
        }


    }
}
