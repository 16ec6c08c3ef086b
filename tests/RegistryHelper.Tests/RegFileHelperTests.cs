/*
 * Checks RegFileHelper against the in-memory registry. The backup tests fill keys through Registry
 * and compare the text from CreateFromRegistry. The restore tests feed text to RegisterFile and
 * read the values back through RegistryKey.GetSubItems. All tests share one process-wide registry,
 * so each uses its own key under LocalMachine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegistryHelper;
using WP7RootToolsSDK;
using Xunit;

namespace RegistryHelper.Tests
{
    public class RegFileHelperTests
    {
        /// <summary>
        /// GetSubItems returns subkeys and values together; OfType keeps only the values, and
        /// ToDictionary keys them by exact, case-sensitive name.
        /// </summary>
        private static Dictionary<string, RegistryValue> ValuesOf(string Path)
        {
            return new RegistryKey(RegistryHyve.LocalMachine, Path).GetSubItems().OfType<RegistryValue>().ToDictionary(v => v.ValueName);
        }

        [Fact]
        public void BackupWritesKeyTreeAsRegText()
        {
            Registry.CreateKey(RegistryHyve.LocalMachine, @"Software\Backup\Sub");
            Registry.SetStringValue(RegistryHyve.LocalMachine, @"Software\Backup", "Name", "Reg Backup");
            Registry.SetStringValue(RegistryHyve.LocalMachine, @"Software\Backup", "Default", "root");
            Registry.SetDWordValue(RegistryHyve.LocalMachine, @"Software\Backup", "Count", 42);
            Registry.SetBinaryValue(RegistryHyve.LocalMachine, @"Software\Backup", "Data", new byte[] { 1, 2, 255 });
            Registry.SetMultiStringValue(RegistryHyve.LocalMachine, @"Software\Backup", "Multi", new string[] { "ab", "cd" });
            Registry.SetStringValue(RegistryHyve.LocalMachine, @"Software\Backup\Sub", "Path", "x");
            Registry.SetStringValue(RegistryHyve.LocalMachine, @"Software\Backup", @"Dir\x", "C:\\x\"y");
            // Registry has no QWord setter, so this value is added to the key's node directly;
            // 0x0102030405060708 is expected back as little-endian bytes 08,07,...,01.
            Registry.Open(RegistryHyve.LocalMachine, @"Software\Backup", false).Values.Add(new RegistryValue { ValueName = "Big", Value = 0x0102030405060708UL, Type = RegistryValueType.QWord });

            // Line endings are turned into \n so the expected text holds whichever newline pair
            // the helper writes.
            string text = RegFileHelper.CreateFromRegistry(@"HKEY_LOCAL_MACHINE\Software\Backup").Replace("\r\n", "\n");

            // 42 is written as eight lower-case hex digits, while bytes 1,2,255 become upper-case
            // 01,02,FF. The value named Default is written as @, and each backslash or quote in a
            // name or string gets a backslash of its own. Each MultiString string is UTF-16
            // little-endian ending in 00,00, and one more 00,00 closes the list.
            Assert.Equal("Windows Registry Editor Version 5.00\n\n\n"
                + "[HKEY_LOCAL_MACHINE\\Software\\Backup]\n"
                + "\"Name\"=\"Reg Backup\"\n"
                + "@=\"root\"\n"
                + "\"Count\"=dword:0000002a\n"
                + "\"Data\"=hex:01,02,FF\n"
                + "\"Multi\"=hex(7):61,00,62,00,00,00,63,00,64,00,00,00,00,00\n"
                + "\"Dir\\\\x\"=\"C:\\\\x\\\"y\"\n"
                + "\"Big\"=hex(b):08,07,06,05,04,03,02,01\n"
                + "\n[HKEY_LOCAL_MACHINE\\Software\\Backup\\Sub]\n"
                + "\"Path\"=\"x\"\n", text);
        }

        [Fact]
        public void BackupOfMissingKeyHasOnlyItsName()
        {
            // A key that does not exist gives only the header and its bracketed name, with no
            // exception.
            Assert.Equal("Windows Registry Editor Version 5.00\n\n\n[HKEY_LOCAL_MACHINE\\Software\\Missing]\n",
                RegFileHelper.CreateFromRegistry(@"HKEY_LOCAL_MACHINE\Software\Missing").Replace("\r\n", "\n"));
        }

        [Fact]
        public void RestorePutsTypedValuesUnderTheirKeys()
        {
            // The Data line continues after a trailing backslash onto an indented line, and its
            // hex is lower case. In Multi, 2d,4e read as UTF-16 little-endian is U+4E2D, so the
            // list holds "ab" and that one character.
            RegFileHelper.RegisterFile("Windows Registry Editor Version 5.00\r\n\r\n"
                + "[HKEY_LOCAL_MACHINE\\Software\\Restore]\r\n"
                + "\"Name\"=\"Reg Backup\"\r\n"
                + "@=\"C:\\\\root\"\r\n"
                + "\"Dir\\\\x\"=\"C:\\\\x\\\"y\"\r\n"
                + "\"Count\"=dword:0000002a\r\n"
                + "\"Data\"=hex:01,02,\\\r\n  ff\r\n"
                + "\"Multi\"=hex(7):61,00,62,00,00,00,2d,4e,00,00,00,00\r\n"
                + "\r\n[HKEY_LOCAL_MACHINE\\Software\\Restore\\Sub]\r\n"
                + "\"Path\"=\"x\"\r\n");

            Dictionary<string, RegistryValue> values = ValuesOf(@"Software\Restore");
            Assert.Equal("Reg Backup", values["Name"].Value);
            // @ is restored under the value name Default, with its doubled backslash unescaped.
            Assert.Equal(@"C:\root", values["Default"].Value);
            Assert.Equal("C:\\x\"y", values[@"Dir\x"].Value);
            Assert.Equal(RegistryValueType.DWord, values["Count"].Type);
            Assert.Equal(42u, values["Count"].Value);
            Assert.Equal(RegistryValueType.Binary, values["Data"].Type);
            Assert.Equal(new byte[] { 1, 2, 255 }, values["Data"].Value);
            Assert.Equal(RegistryValueType.MultiString, values["Multi"].Type);
            Assert.Equal(new string[] { "ab", "\u4e2d" }, values["Multi"].Value);
            Assert.Equal("x", ValuesOf(@"Software\Restore\Sub")["Path"].Value);
        }

        [Fact]
        public void RestoreRejectsCorruptValueLineAndUnknownRoot()
        {
            // Assert.Throws passes only for exactly Exception, not a subclass. The qword line is
            // reported by its position, with the second line given as line(1).
            Exception corrupt = Assert.Throws<Exception>(() => RegFileHelper.RegisterFile("[HKEY_LOCAL_MACHINE\\Software\\Corrupt]\n\"Bad\"=qword:1"));
            Assert.Equal("This File is corrupt; caused on line(1):\"Bad\"=qword:1", corrupt.Message);
            // An unrecognised root raises NotSupportedException instead.
            Assert.Throws<NotSupportedException>(() => RegFileHelper.RegisterFile("[HKEY_NOWHERE\\Software\\Unknown]"));
        }
    }
}
