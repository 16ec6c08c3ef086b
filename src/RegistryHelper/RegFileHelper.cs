/*
 * Converts between registry keys, accessed through WP7RootToolsSDK, and .reg file text. The
 * single-key and path overloads of CreateFromRegistry add the version header once, then hand off
 * to the array overload, which walks the key tree depth first. RegisterFile does the reverse. It
 * reads the text line by line, creating keys and setting values as it goes, so each value line is
 * written under the nearest bracketed key above it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WP7RootToolsSDK;
using System.Text.RegularExpressions;

namespace RegistryHelper
{
    public static class RegFileHelper
    {
        public static string CreateFromRegistry(string RegKeyPath)
        {
            return "Windows Registry Editor Version 5.00\n\n" + CreateFromRegistry(new RegistryKey[] { Utils.GetKeyByPath(RegKeyPath) });
        }
        public static string CreateFromRegistry(WP7RootToolsSDK.RegistryKey RegKey)
        {
            return "Windows Registry Editor Version 5.00\n\n" + CreateFromRegistry(new RegistryKey[] { RegKey });
        }
        /// <summary>
        /// This is the recursive worker and writes no version header, so its output can be appended
        /// to the caller's text. Each key's values come before its subkeys, and the subkeys follow
        /// in GetSubItems order.
        /// </summary>
        public static string CreateFromRegistry(WP7RootToolsSDK.RegistryKey[] RegKeys)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var RegKey in RegKeys)
            {
                sb.AppendLine("\n[" + Utils.GetName(RegKey.Root) + @"\" + RegKey.Path + "]");
                // Any exception here is swallowed. The key keeps its header and whatever lines
                // were appended before the failure, and the loop moves on to the next key.
                try
                {
                    var items = RegKey.GetSubItems();
                    List<WP7RootToolsSDK.RegistryKey> subKeys = new List<WP7RootToolsSDK.RegistryKey>();
                    foreach (var item in items)
                    {
                        if (item.GetType() == typeof(WP7RootToolsSDK.RegistryKey))
                        {
                            subKeys.Add((WP7RootToolsSDK.RegistryKey)item);
                        }
                        else if (item.GetType() == typeof(WP7RootToolsSDK.RegistryValue))
                        {
                            WP7RootToolsSDK.RegistryValue value = (WP7RootToolsSDK.RegistryValue)item;
                            if (value.Value != null)
                            {
                                // A value named Default is written as the unnamed @ entry; other
                                // names are quoted, with backslashes and quotes escaped.
                                sb.AppendLine(string.Format("{0}={1}", value.ValueName == "Default" ? "@" : '"' + Utils.EscapeString(value.ValueName) + '"', Utils.ValueToString(value)));
                            }
                            
                        }
                    }
                    sb.Append(CreateFromRegistry(subKeys.ToArray()));
                }
                catch (Exception)
                {

                }

            }
            return sb.ToString();
        }

        public static void RegisterFile(string src)
        {
            List<string> file = new List<string>(src.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None));

            string path;
                    // Holds the key from the last bracket line; it starts null, so a value line
                    // needs a key line above it.
                    WP7RootToolsSDK.RegistryKey key = null;
            for (int i = 0; i < file.Count; i++)
            {
                string current = file[i];
                if (current == "Windows Registry Editor Version 5.00" || current.Trim() == "") continue;
                current = current.Trim();

                if(current[0] == '[')
                {
                    // Drops the brackets, e.g. [HKEY_LOCAL_MACHINE\Software\X] becomes root
                    // LocalMachine and relative path Software\X once split below.
                    path = current.Substring(1, current.Length -2);
                    Registry.CreateKey(Utils.GetRoot(path), string.Join("\\", path.Split('\\').Where((string p, int index) => { if (index == 0) { return false; } return true; })));
                    key = new WP7RootToolsSDK.RegistryKey(Utils.GetRoot(path), string.Join("\\", path.Split('\\').Where((string p, int index) => { if (index == 0) { return false; } return true; })));
                }
                else if(current[0] == '"')
                {
                    // The greedy name group must end on a non-backslash, so it runs to the last
                    // quote before =. The value must start with hex:, hex(7):, hex(2):, dword: or
                    // a quote.
                    Regex pattern = new Regex(@"""(?<name>.*[^\\])""=(?<value>(hex:|hex\((7|2)\):|dword:|"").*)");
                    if (!pattern.IsMatch(current))
                        throw new Exception("This File is corrupt; caused on line(" + i.ToString() + "):" + current);
                    Match RegistryItem = pattern.Match(current);

                    string ValueName = Regex.Unescape(RegistryItem.Groups["name"].Value);
                    StringBuilder ValueData = new StringBuilder(RegistryItem.Groups["value"].Value);
                    // A trailing backslash means the value continues on the next line. The
                    // backslash is removed and the next line is appended without its first two
                    // characters, which are the indentation of a wrapped hex line. i advances so
                    // the outer loop skips the consumed lines.
                    while (ValueData[ValueData.Length-1] == '\\')
                    {
                        i++;
                        ValueData.Remove(ValueData.Length-1, 1).Append(file[i].Substring(2));
                    }
                    string sValueData = ValueData.ToString();
                    if (sValueData.StartsWith("\""))
                    {
                        
                        string val = Regex.Unescape(sValueData.Substring(1, sValueData.Length - 2));
                        Registry.SetStringValue(key.Root, key.Path, ValueName, val);
                }
                    else if (sValueData.StartsWith("hex:"))
                {
                        Registry.SetBinaryValue(key.Root, key.Path, ValueName, Utils.HexToByteArray(sValueData.Substring(4).Replace(",", "")));
                }
                    else if(sValueData.StartsWith("dword:"))
                {
                        // The eight digits are read as big-endian bytes, e.g. dword:0000002a gives
                        // 42.
                        Registry.SetDWordValue(key.Root, key.Path, ValueName, Utils.HexToUint(sValueData.Substring(6)));
                }
                    else if(sValueData.StartsWith("hex(7):"))
                    {
                        byte[] data = Utils.HexToByteArray(sValueData.Substring(7).Replace(",", ""));
                        // The data is UTF-16 strings separated by null characters. Trailing nulls
                        // are trimmed before splitting so the terminator adds no empty entries.
                        string[] strings = Encoding.Unicode.GetString(data, 0, data.Length).TrimEnd('\0').Split('\0');
                        Registry.SetMultiStringValue(key.Root, key.Path, ValueName, strings);
                    }
                }
                else if (current[0] == '@')
                {
                    // Substring(3, Length - 4) cuts the leading @=" and the closing quote, e.g.
                    // @="abc" yields abc, stored under the name Default to match the export side.
                    Registry.SetStringValue(key.Root, key.Path, "Default", Regex.Unescape(current.Substring(3, current.Length - 4)));
                }
            }
        }
    }
}
