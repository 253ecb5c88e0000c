using System.Windows;
using Evmeria.HMPro.Client.HelperClass;
using Evmeria.HMPro.Core.Entity.UserDetails;

namespace Evmeria.HMPro.Client.Common
{
    /// <summary>
    /// Interaction logic for chForgotPassword.xaml: asks for the e-mail address and has the account
    /// server send a password reminder to it.
    /// </summary>
    public partial class chForgotPassword : Window
    {
        public chForgotPassword()
        {
            InitializeComponent();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            txtblkStatus.Visibility = Visibility.Visible;
            if (txtEmail.Text == string.Empty)
            {
                txtblkStatus.Text = Application.Current.Resources["ForgotPassword_EmailEmpty"].ToString();
            }
            else if (new HelpersClass().ForgetPassword(new Userdetails { email = txtEmail.Text }))
            {
                App.ShowOkMsg(Application.Current.Resources["ForgotPassword_Sent"].ToString());
                Close();
            }
            else
            {
                txtblkStatus.Text = Application.Current.Resources["ForgotPassword_Failed"].ToString();
            }
        }
    }
}
