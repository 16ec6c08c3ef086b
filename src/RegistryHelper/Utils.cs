/*
 * Supplies the conversions that .reg import and export rely on: hive names to RegistryHyve values
 * and back, full paths to root plus relative path, values to .reg value syntax, and hex text to
 * bytes and unsigned integers. Hex written here is uppercase byte pairs joined by commas, while
 * the parser expects the commas already removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using WP7RootToolsSDK;

namespace RegistryHelper
{
    public static class Utils
    {
        /// <summary>
        /// Only the first backslash-separated segment is examined; any name other than these four
        /// throws NotSupportedException.
        /// </summary>
        public static WP7RootToolsSDK.RegistryHyve GetRoot(string Path)
        {
            string RootText = Path.Split('\\')[0];
            switch (RootText)
            {
                case "HKEY_CLASSES_ROOT":
                    return WP7RootToolsSDK.RegistryHyve.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return WP7RootToolsSDK.RegistryHyve.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return WP7RootToolsSDK.RegistryHyve.LocalMachine;
                case "HKEY_USERS":
                    return WP7RootToolsSDK.RegistryHyve.Users;
                default:
                    throw new NotSupportedException(RootText + " is not a legal HKEY");
            }
        }
        public static WP7RootToolsSDK.RegistryKey GetKeyByPath(string Path)
        {
            WP7RootToolsSDK.RegistryHyve Root = GetRoot(Path);
            // Drops the first segment, e.g. HKEY_USERS\A\B gives root Users and path A\B.
            return new WP7RootToolsSDK.RegistryKey(Root, string.Join("\\",Path.Split('\\').Where((string p, int index) => { if (index == 0) { return false; } return true; })));
        }

        public static string GetName(WP7RootToolsSDK.RegistryHyve Hyve)
        {
            switch (Hyve)
            {
                case WP7RootToolsSDK.RegistryHyve.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";
                case WP7RootToolsSDK.RegistryHyve.CurrentUser:
                    return "HKEY_CURRENT_USER";
                case WP7RootToolsSDK.RegistryHyve.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case WP7RootToolsSDK.RegistryHyve.Users:
                    return "HKEY_USERS";
                default:
                    throw new NotSupportedException(Hyve + " is not a legal Hyve");
            }
        }

        public static string ValueToString(WP7RootToolsSDK.RegistryValue Value)
        {
            // A null payload yields an empty quoted string.
            if(Value.Value == null)
                return @"""""";
            switch(Value.Type)
            {
                case WP7RootToolsSDK.RegistryValueType.Binary:
                    return "hex:" + ByteArrayToHex((byte[])Value.Value);
                case WP7RootToolsSDK.RegistryValueType.DWord:
                    // The x2 format gives at least two lowercase digits. Padding to eight, e.g. 42
                    // to 2a to 0000002a, gives the fixed width that the import side reads back as
                    // big-endian bytes.
                    string s = UIntToHex((uint)Value.Value).Replace(",", "");
                    while (s.Length < 8)
                        s = "0" + s;
                    return "dword:" + s;
                    
                case WP7RootToolsSDK.RegistryValueType.QWord:
                    // BitConverter emits the bytes in the platform's byte order.
                    return "hex(b):" + ByteArrayToHex(BitConverter.GetBytes((ulong)Value.Value));
                case WP7RootToolsSDK.RegistryValueType.MultiString:
                    string[] Values = (string[])Value.Value;
                    StringBuilder sb = new StringBuilder("hex(7):");
                    foreach (string item in Values)
                    {
                        // Each string becomes its UTF-16 bytes plus a two-byte null terminator,
                        // and a final null pair closes the list, e.g. ["a"] gives
                        // hex(7):61,00,00,00,00,00.
                        sb.Append(ByteArrayToHex(Encoding.Unicode.GetBytes(item)) + ",00,00,");
                    }
                    sb.Append("00,00");
                    return sb.ToString();
                case WP7RootToolsSDK.RegistryValueType.ExpandString:
                    return "hex(2):" + ByteArrayToHex(Encoding.Unicode.GetBytes((string)Value.Value));
                case WP7RootToolsSDK.RegistryValueType.String:
                    return "\"" + EscapeString((string)Value.Value) + "\"";

                default:
                    return @""""""""; 
            }
        }

        public static string EscapeString(string Text)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added in front
            // of quotes are not doubled again.
            return Text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        public static string UIntToHex(uint UInt)
        {
            return string.Format("{0:x2}", UInt);
        }

        public static string UIntToHex(ulong UInt)
        {
            return string.Format("{0:x2}", UInt);
        }


        public static string ByteArrayToHex(byte[] Bytes)
        {
            return BitConverter.ToString(Bytes).Replace("-", ",");
        }
        public static byte[] HexToByteArray(string hex)
        {
            // Two characters make one byte, so an odd trailing character is ignored; a non-hex
            // character makes Convert.ToByte throw FormatException.
            byte[] bytes = new byte[hex.Length / 2];
            using(StringReader sr = new StringReader(hex))
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    char[] buffer = {(char)sr.Read(), (char)sr.Read() };
                    bytes[i] = Convert.ToByte(new string(buffer), 16);
                }
            }
            return bytes;
        }

        public static uint BytesToUint(byte[] bytes)
        {
            // Treats the bytes as big-endian, reversing them on little-endian machines; fewer than
            // four bytes makes ToUInt32 throw.
            return BitConverter.ToUInt32(BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes, 0);

        }

        public static uint HexToUint(string hex)
        {
            return BytesToUint(HexToByteArray(hex));
        }
    }
}
