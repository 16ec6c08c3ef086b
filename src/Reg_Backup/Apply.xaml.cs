/*
 * Shows the phone's file system, starting at the root, in a list where only folders and files
 * ending in .reg appear. Double-tapping a folder replaces the list with that folder's contents and
 * updates the Root field. Double-tapping a .reg file copies its path into textBlock1, which then
 * acts as the current selection. The apply button reads that path, decodes the bytes as UTF-16
 * text (the same encoding MainPage writes backups in) and hands the text to RegistryHelper to
 * import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using WP7RootToolsSDK;
using System.Text;

namespace PhoneApp1
{
    public partial class Apply : PhoneApplicationPage
    {
        private Folder Root;

        // Constructor
        public Apply()
        {
            InitializeComponent();
            Root = WP7RootToolsSDK.FileSystem.GetFolder(@"\");
            ListFiles(Root);
        }

        public void ListFiles(Folder dir)
        {
            listBox1.Items.Clear();
            List<FileSystemEntry> subitems = dir.GetSubItems();
            if (dir.Path != @"\")
            {
                // The parent path is built by dropping the last segment, e.g. "\Windows\Temp"
                // splits into "", "Windows", "Temp", and rejoining the first two gives "\Windows".
                var path = dir.Path.Split('\\').ToList();
                path.RemoveAt(path.Count - 1);
                ListBoxItem updir = new ListBoxItem()
                {
                    Content = "..",
                    Tag = String.Join(@"\", path.ToArray())
                };
                updir.DoubleTap += new EventHandler<System.Windows.Input.GestureEventArgs>((sender, e) =>
                {
                    // The path comes from the list's selected item's Tag rather than from the
                    // tapped item itself, so this depends on the tap having selected the entry
                    // first.
                    Folder newFolder = WP7RootToolsSDK.FileSystem.GetFolder((string)((ListBoxItem)listBox1.SelectedItem).Tag);
                    Root = newFolder;
                    ListFiles(newFolder);
                });
                listBox1.Items.Add(updir);
            }
            foreach (FileSystemEntry item in subitems)
            {
                if (item.GetType() == typeof(Folder))
                {
                    Folder fsEntry = (Folder)item;
                    ListBoxItem folder = new ListBoxItem()
                    {
                        Content = fsEntry.Name,
                        Tag = fsEntry.Path
                        
                    };
                    folder.DoubleTap += new EventHandler<System.Windows.Input.GestureEventArgs>((sender, e) =>
                    {
                        Folder newFolder = WP7RootToolsSDK.FileSystem.GetFolder((string)((ListBoxItem)listBox1.SelectedItem).Tag);
                        Root = newFolder;
                        ListFiles(newFolder);
                    });
                    listBox1.Items.Add(folder);
                    
                }
                else if (item.GetType() == typeof(File))
                {
                    File fileEntry = (File)item;
                    // Only the text after the last dot is compared, case-insensitively:
                    // "Backup.REG" is listed, while "a.reg.txt" is not.
                    if (fileEntry.Name.Split('.').Last().ToLower() == "reg")
                    {
                        ListBoxItem file = new ListBoxItem()
                        {
                            Content = fileEntry.Name,
                            Tag = fileEntry.Path
                        };
                        file.DoubleTap += new EventHandler<System.Windows.Input.GestureEventArgs>((sender, e) =>
                        {
                            textBlock1.Text = (String)((ListBoxItem)listBox1.SelectedItem).Tag;
                        });
                        listBox1.Items.Add(file);
                    }
                }
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Bails out while textBlock1 still shows the placeholder text, which means no file has
            // been double-tapped yet.
            if (textBlock1.Text == "Nothing Selected") { MessageBox.Show("Nothing is selected"); return; }
            byte[]restore=FileSystem.ReadFile(textBlock1.Text);
            RegistryHelper.RegFileHelper.RegisterFile(Encoding.Unicode.GetString(restore,0,restore.Length));
        }
    }
}
