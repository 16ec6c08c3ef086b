/*
 * Exports a registry key chosen by hive and subkey path into a .reg file at a path the user types
 * in. The click handler locks the inputs, then hands both strings to a thread-pool worker. The
 * worker builds the file text, writes it as UTF-16 bytes and marshals Finished back to the UI
 * thread, which unlocks the inputs. Other buttons open web pages or navigate to the Apply page.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WP7RootToolsSDK;
using System.Text;
using Microsoft.Phone.Tasks;
using System.Threading;

namespace PhoneApp1
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            listPicker1.ItemsSource = new string[] { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };
        }
        /// <summary>
        /// Write-only switch: true disables the inputs and starts the indeterminate progress bar,
        /// and false reverses both.
        /// </summary>
        public bool isBusy
        {
            set
            {
                button3.IsEnabled = !value;
                textBox1.IsEnabled = !value;
                textBox2.IsEnabled = !value;
                listPicker1.IsEnabled = !value;
                progressBar1.IsIndeterminate = value;
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            isBusy = true;
            // Values are read here on the UI thread, e.g. "HKEY_LOCAL_MACHINE" and "Software\Foo"
            // become "HKEY_LOCAL_MACHINE\Software\Foo", because the worker cannot touch the
            // controls.
            ThreadPool.QueueUserWorkItem(BackupWorker, new string[] { listPicker1.SelectedItem + @"\" + textBox1.Text, textBox2.Text });
        }

        private void BackupWorker(Object state)
        {
            string[] args = state as string[];
            string content = RegistryHelper.RegFileHelper.CreateFromRegistry(args[0]);
            // Every "C:" is removed, so "C:\backup.reg" is written as "\backup.reg".
            WP7RootToolsSDK.FileSystem.WriteFile(args[1].Replace("C:",""), Encoding.Unicode.GetBytes(content));
            // Finished updates controls, so it must run through the Dispatcher rather than on this
            // pool thread.
            Dispatcher.BeginInvoke(Finished);
        }
        public void Finished()
        {
            isBusy = false;
            MessageBox.Show("备份完成!");
        }

        private void hyperlinkButton1_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask web = new WebBrowserTask();
            web.Uri = new Uri("http://forum.example/showthread.php?p=1000001");
            web.Show();
        }

        private void hyperlinkButton2_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask web = new WebBrowserTask();
            web.Uri=new Uri("http://forum.example/donate.php?u=1000002");
            web.Show();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Apply.xaml",UriKind.Relative));
        }
    }
}
