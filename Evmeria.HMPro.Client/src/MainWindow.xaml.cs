using System.Windows;
using Evmeria.HMPro.Client.Modules.User;

namespace Evmeria.HMPro.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the header, the page border and the footer; the
    /// sign-in page is shown first.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            App.mainWindow = this;
            App.busyIndicator = busyIndicator;
            App.MainPageNavigationBorder = brdMainPage;
            brdMainPage.Child = new ucLogin();
        }
    }
}
