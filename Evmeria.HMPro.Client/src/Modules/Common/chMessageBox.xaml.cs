/*
 * Shows the message in App.customMessage and turns the button pressed into a result. The content
 * is read on Loaded, not in the constructor, so a caller can create the dialog, set
 * App.customMessage and then show it. DialogResult gives true or false, and selectedButton records
 * which of Save, Don't save or Cancel was pressed.
 */
using System.Windows;
using Evmeria.HMPro.Core.Enums;

namespace Evmeria.HMPro.Client.Modules.Common
{
    /// <summary>
    /// Interaction logic for chMessageBox.xaml: shows App.customMessage, which its caller fills in
    /// after creating the dialog, and records the button pressed.
    /// </summary>
    public partial class chMessageBox : Window
    {
        /// <summary>
        /// Starts as Cancel, so pressing Yes or No, or closing the window without a button, leaves
        /// Cancel here.
        /// </summary>
        public Enumeration.SelectedButton selectedButton = Enumeration.SelectedButton.Cancel;

        public chMessageBox()
        {
            InitializeComponent();
            Loaded += chMessageBox_Loaded;
        }

        private void chMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            CustomMessageBox message = App.customMessage;
            txtblkMessage.Text = message.MessageText;
            // The device image shows only when its text is set, and that same text becomes its
            // tooltip.
            brdDeviceImage.Visibility = string.IsNullOrEmpty(message.MessageBoxDeviceImage) ? Visibility.Collapsed : Visibility.Visible;
            brdDeviceImage.ToolTip = message.MessageBoxDeviceImage;
            CustomMessageBox.MessageBoxButtons buttons = message.MessageButtons;
            // For example, YesNoCancel shows Yes, No and Cancel, SaveDontSaveCancel shows Save,
            // Don't save and Cancel, and Ok and OkWithHyperLink show only Ok.
            btnYes.Visibility = btnNo.Visibility = buttons == CustomMessageBox.MessageBoxButtons.YesNo || buttons == CustomMessageBox.MessageBoxButtons.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            btnOk.Visibility = buttons == CustomMessageBox.MessageBoxButtons.Ok || buttons == CustomMessageBox.MessageBoxButtons.OkWithHyperLink ? Visibility.Visible : Visibility.Collapsed;
            btnSave.Visibility = btnDontSave.Visibility = buttons == CustomMessageBox.MessageBoxButtons.SaveDontSaveCancel ? Visibility.Visible : Visibility.Collapsed;
            btnCancel.Visibility = buttons == CustomMessageBox.MessageBoxButtons.YesNoCancel || buttons == CustomMessageBox.MessageBoxButtons.SaveDontSaveCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            selectedButton = Enumeration.SelectedButton.Save;
            DialogResult = true;
        }

        private void btnDontSave_Click(object sender, RoutedEventArgs e)
        {
            selectedButton = Enumeration.SelectedButton.DontSave;
            // Don't save and Cancel both give false, so a caller tells them apart by
            // selectedButton.
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            selectedButton = Enumeration.SelectedButton.Cancel;
            DialogResult = false;
        }
    }
}
