/*
 * Shows a footer with a web link that depends on the culture, and a button that zips the
 * application's local data folder into a file the user picks. On load, the link is set from the
 * current app culture, and the control stores itself in App.ucFooter so other code can reach it.
 * Clicking the link works out the target again before opening it. The save button calls
 * SaveDialog, which puts a new dialog in the saveFileDialog field; the click handler then reads
 * the chosen path from that field, so SaveDialog must run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.IO;
using Evmeria.HMPro.Core.Utility;
using Microsoft.Win32;
using Ionic.Zip;

namespace Evmeria.HMPro.Client.Modules.Common
{
    /// <summary>
    /// Interaction logic for ucFooter.xaml
    /// </summary>
    public partial class ucFooter : UserControl
    {
        private string link = "";
        /// <summary>
        /// Set by each SaveDialog call and read in btnSavelog_Click right after the dialog closes.
        /// </summary>
        private SaveFileDialog saveFileDialog;
        public ucFooter()
        {
            InitializeComponent();
            this.Loaded += ucFooter_Loaded;
        }

        private void ucFooter_Loaded(object sender, RoutedEventArgs e)
        {
            SetLink();
            App.ucFooter = sender as ucFooter;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            SetLink();
            // SetLink runs again here so a culture change made after load still picks the matching
            // page. ProcessStartInfo with a URL hands it to the system's default handler.
            Process.Start(new ProcessStartInfo(link));
            e.Handled = true;
        }


        public void SetLink()
        {
            // Only five cultures have their own page. Every other culture, such as "sv-SE" or
            // "nl-NL" from the header list, falls through to the same English page as "en-US".
            if (GeneralDeclaration.CurrentAppCulture == "en-US")
            {
                link = "https://www.vendor.example/web/gb/index.php";
            }
            else if (GeneralDeclaration.CurrentAppCulture == "de-DE")
            {
                link = "https://www.vendor.example/web/de/";
            }
            else if (GeneralDeclaration.CurrentAppCulture == "es-ES")
            {
                link = "https://www.vendor.example/web/es/";
            }
            else if (GeneralDeclaration.CurrentAppCulture == "fr-FR")
            {
                link = "https://www.vendor.example/web/fr/";
            }
            else if (GeneralDeclaration.CurrentAppCulture == "it-IT")
            {
                link = "https://www.vendor.example/web/it/";
            }
            else
            {
                link = "https://www.vendor.example/web/gb/index.php";
            }
            // Keeps the hyperlink's own target in step with the link field.
            lnkEvmeria.NavigateUri = new Uri(link);
        }

        //save log
        private void btnSavelog_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                bool? result = SaveDialog();
                string filePath = string.Empty;
                // ShowDialog returns a nullable bool. Only an explicit true continues, so Cancel
                // (false) or null writes nothing.
                if (result == true)
                {
                    filePath = saveFileDialog.FileName;
                    string basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Evmeria HealthManager Pro";
                    // If the data folder does not exist, no zip is written and the user gets no
                    // message.
                    if (Directory.Exists(basePath))
                    {
                        using (ZipFile zip = new ZipFile())
                        {
                            // Adds the folder's contents, including subfolders, to the archive.
                            // The archive is written to the chosen path.
                            zip.AddDirectory(basePath);
                            zip.Save(filePath);
                        }
                    }                
                }        
            }
            catch (Exception ex)
            {
                // Any failure from the dialog or the zip step is only written to the application
                // error log and is never shown to the user.
                HelperMethods.ApplicationErrorLog(GeneralDeclaration.applicationErrorLogFileName, ex);
            }
        }
        public bool? SaveDialog()
        {
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            saveFileDialog.FileName = GeneralDeclaration.ZipFileName;
            saveFileDialog.DefaultExt = ".zip";
            saveFileDialog.Filter = "(*.zip)|*.zip|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            // After the dialog closes, the process's current directory is put back, so browsing in
            // the dialog does not change it.
            saveFileDialog.RestoreDirectory = true;
            bool? dialogResult = saveFileDialog.ShowDialog();
            return dialogResult;
        }
        


    }
}
