/*
 * A dialog window, owned by the application's main window, that lists the entries of
 * missingDrivers as rows of ucMissingDriverInfo controls. Callers fill missingDrivers and then
 * call FillData. While the window is loaded, its busy indicator replaces the shared
 * App.busyIndicator, which is restored to the main window's indicator on closing. Hyperlinks in
 * the window open their target URI through Process.Start.
 */
using Evmeria.HMPro.Core.Entity;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
namespace Evmeria.HMPro.Client.Modules.Common
{
    /// <summary>
    /// Interaction logic for chInstallMissingDrivers.xaml
    /// </summary>
    public partial class chInstallMissingDrivers : Window
    {

        /// <summary>
        /// FillData reads this list without clearing the grid, so calling FillData twice adds every
        /// row again.
        /// </summary>
        public List<DriverInformation> missingDrivers = new List<DriverInformation>();
        public chInstallMissingDrivers()
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            Loaded += chInstallMissingDrivers_Loaded;
            Closing += chInstallMissingDrivers_Closing;
        }
        private void chInstallMissingDrivers_Loaded(object sender, RoutedEventArgs e)
        {
            // Redirects the app-wide busy indicator so busy state shows on this dialog.
            App.busyIndicator = driverInstallerBusyIndicator;
        }
        private void chInstallMissingDrivers_Closing(object sender, CancelEventArgs e)
        {
            // Hands busy display back to the main window before this dialog goes away.
            App.busyIndicator = App.mainWindow.busyIndicator;
        }
        public void FillData()
        {


            int rowCount = 0;
            foreach (DriverInformation driverInfo in missingDrivers)
            {

                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = System.Windows.GridLength.Auto;
                gdmissingDriversDetails.RowDefinitions.Add(rowDef);

                ucMissingDriverInfo device = new ucMissingDriverInfo();
                device.driverInfo = driverInfo;
                device.SetControlsAndTheirValues();
                Grid.SetRow(device, rowCount);
                Grid.SetColumn(device, 0);
                gdmissingDriversDetails.Children.Add(device);
                rowCount++;

                // Only the first device name is checked. Entries with an empty list still get a
                // row but reveal neither link.
                if (driverInfo.DeviceName.Count > 0)
                {
                    string devicename = driverInfo.DeviceName[0];

                    if (devicename == "BC58" ||
                        devicename == "BM58" ||
                        devicename == "BC80" ||
                        devicename == "BC85")
                    {
                        // The two checks are independent and nothing here hides a revealed link
                        // again, so both links can end up visible across entries.
                        txtblLinkNameBP.Visibility = Visibility.Visible;
                    }

                    if (devicename == "BF100" ||
                        devicename == "BF105" ||
                        devicename == "BF480" ||
                        devicename == "BG64")
                    {
                        txtblLinkNameScale.Visibility = Visibility.Visible;
                    }
                }

            }
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the absolute URI through Process.Start, and Handled marks the navigation event
            // as dealt with.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
