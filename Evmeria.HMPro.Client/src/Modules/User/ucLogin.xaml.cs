/*
 * Implements a login view that checks the email and password fields, sends them through
 * HelpersClass.LogINToAPI and decides the outcome from the returned userStatus. If the status is
 * Active, the view turns on the header icons and replaces the child of
 * App.MainPageNavigationBorder with a new ucDataTransfer. The Loaded handler points
 * App.busyIndicator at this control's own indicator, and btnLogin_Click depends on that. A link
 * opens a fresh forgot-password dialog each time it is clicked.
 */
using Evmeria.HMPro.Client.Common;
using Evmeria.HMPro.Client.HelperClass;
using Evmeria.HMPro.Core.Entity;
using Evmeria.HMPro.Core.Entity.UserDetails;
using Evmeria.HMPro.Core.Enums;
using Evmeria.HMPro.Core.Utility;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace Evmeria.HMPro.Client.Modules.User
{
    /// <summary>
    /// Interaction logic for ucLogin.xaml
    /// </summary>
    public partial class ucLogin : UserControl
    {
        #region Data Member
        /// <summary>
        /// lnkForgetPassword_Click replaces this instance with a new one before it shows the
        /// dialog.
        /// </summary>
        chForgotPassword chForgotPassword = new chForgotPassword();
        #endregion Data Member

        #region Constructor
        public ucLogin()
        {
            InitializeComponent();
            // App.busyIndicator is set in this handler and read in btnLogin_Click, so it must run
            // before a login is attempted.
            this.Loaded += ucLogin_Loaded;
        }
        #endregion Constructor

        #region Events
        private void ucLogin_Loaded(object sender, RoutedEventArgs e)
        {
            App.busyIndicator = loginBusyIndicator;
        }

        //Click Event(NAVIGATE TO DATATRANSFER PAGE IF SUCCESSFULL)
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The fields are checked in order. If both are empty, only the email label is shown,
            // and the password label keeps whatever state it had.
            if (txtEmail.Text == "" || txtEmail.Text == string.Empty)
            {
                lblEmailEmpty.Visibility = Visibility.Visible;
            }
            else
            {
                lblEmailEmpty.Visibility = Visibility.Collapsed;
                if (txtPassword.Password == "" || txtPassword.Password == string.Empty)
                {
                    lblPasswordEmpty.Visibility = Visibility.Visible;
                }
                else
                {
                    lblPasswordEmpty.Visibility = Visibility.Collapsed;
                    if (txtEmail.Text != "" && txtPassword.Password != "")
                    {
                        if (!App.busyIndicator.IsBusy)
                            App.ShowHideBusyIndicator(true);
                        
                        HelperClass.HelpersClass obj = new HelpersClass();
                        Core.Entity.UserDetails.Userdetails userDetailsObj = new Core.Entity.UserDetails.Userdetails();

                        userDetailsObj.username = txtEmail.Text;
                        userDetailsObj.password = txtPassword.Password;

                        // The call runs on the UI thread and its result replaces the request
                        // object. Login counts as successful only when userStatus equals the text
                        // "Active".
                        userDetailsObj = obj.LogINToAPI(userDetailsObj);

                        if (userDetailsObj.userStatus == Enumeration.UserStatus.Active.ToString())
                        {
                            App.ShowHideBusyIndicator(false);
                            App.ucHeader.ShowHideIcons(true);

                            ucDataTransfer ucDataTransfer = new ucDataTransfer();
                            NavigateToPage(ucDataTransfer);
                        }
                        else
                        {
                            App.ShowHideBusyIndicator(false);
                            // Nothing on the success path in this method collapses this label
                            // again.
                            lblIvalidCred.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        public void NavigateToPage(UserControl objUsercontrol)
        {
            // Swapping the border's child takes this login control out of the visual tree.
            App.MainPageNavigationBorder.Child = objUsercontrol;
        }
        #endregion Events

        private void lnkForgetPassword_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes.
            this.chForgotPassword = new chForgotPassword();
            this.chForgotPassword.ShowDialog();
        }
    }
}
