using System;
using System.IO;
using System.Text;

namespace RegRestore
{
    // Usage: RegRestore <file.reg> <key path with its root>
    // Imports the file as the Restore page does, then prints the key as the Backup page saves it.
    public static class Program
    {
        public static void Main(string[] args)
        {
            byte[] restore = File.ReadAllBytes(args[0]);
            // The file is decoded as UTF-16 little-endian, which is the encoding the Backup page
            // writes.
            RegistryHelper.RegFileHelper.RegisterFile(Encoding.Unicode.GetString(restore, 0, restore.Length));
            Console.Write(RegistryHelper.RegFileHelper.CreateFromRegistry(args[1]));
        }
    }
}
