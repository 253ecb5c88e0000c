/*
 * Configures the session culture at startup, switches the UI language at run time and offers
 * static helpers for modal dialogs and a busy overlay. SetAppCulture rewrites the merged resource
 * dictionary sources and the thread culture, and it keeps GeneralDeclaration in step. Every
 * message helper builds a fresh chMessageBox and CustomMessageBox, stores both in the static
 * fields, writes text, buttons and icon into customMessage, and then calls ShowDialog, which
 * blocks until the dialog closes. ShowHideBusyIndicator needs busyIndicator and mainWindow to be
 * assigned before it is called.
 */
using Evmeria.HMPro.Client.Modules.Common;
using Evmeria.HMPro.Core.Utility;
using Telerik;
using Telerik.Windows.Controls;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Evmeria.HMPro.Core.Enums;

namespace Evmeria.HMPro.Client
{
    public partial class App : Application
    {
        /// <summary>
        /// Subscribes to AppDomain.UnhandledException, which is raised for an exception that
        /// escapes any thread of this domain.
        /// </summary>
        public App()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The clone gives a writable copy, because the thread's current culture object can be
            // read-only and would throw when its format is changed.
            CultureInfo machineCultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            // Forces a 24-hour long time with colons, for example 14:05:09, and keeps every other
            // setting of the machine culture.
            machineCultureInfo.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            machineCultureInfo.DateTimeFormat.TimeSeparator = ":";
            // The adjusted culture is only stored here, and the thread culture is left as it is.
            GeneralDeclaration.UserMachineCultureInfo = machineCultureInfo;
        }
        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        public static Border MainPageNavigationBorder = null;
        public static ucHeader ucHeader = null;
        public static ucFooter ucFooter = null;
        public static chMessageBox customMessageBox = null;
        public static CustomMessageBox customMessage = null;
        public static CustomMessageBox.MessageBoxIcon messageBoxHelpIcon;
        /// <summary>
        /// Sets the current culture application.
        /// </summary>
        public static void SetAppCulture(string strNewCulture)
        {
            // Each merged dictionary whose source contains the current culture code gets that code
            // replaced, so with a current culture of "en-US" and a new one of "de-DE",
            // "Resources/en-US/Strings.xaml" becomes "Resources/de-DE/Strings.xaml". Dictionaries
            // without the code keep their source.
            foreach (ResourceDictionary dict in Current.Resources.MergedDictionaries)
            {
                string source = dict.Source.ToString();

                if (source.Contains(GeneralDeclaration.CurrentAppCulture))
                {
                    // Assigning a new Source makes WPF reload the dictionary, so resources bound
                    // with DynamicResource pick up the new language.
                    dict.Source = new Uri(source.Replace(GeneralDeclaration.CurrentAppCulture, strNewCulture), UriKind.Relative);
                }
            }
            // Passing false for useUserOverride ignores the user's Control Panel overrides and
            // uses the culture's default formats.
            GeneralDeclaration.CurrentAppCultureInfo = new CultureInfo(strNewCulture, false);
            // This update has to come after the loop, because the loop searches the sources for
            // the old code; the next call then finds the new one.
            GeneralDeclaration.CurrentAppCulture = strNewCulture;

            GeneralDeclaration.startupCultureInfo = GeneralDeclaration.CurrentAppCultureInfo;
            // Only the calling thread gets the new culture, so threads that already run keep their
            // old culture.
            Thread.CurrentThread.CurrentCulture = GeneralDeclaration.startupCultureInfo;
            Thread.CurrentThread.CurrentUICulture = GeneralDeclaration.startupCultureInfo;
        }
        /// <summary>
        /// Shows the Yes No Msg page.
        /// </summary>
        public static bool ShowYesNoMsg(string strMsgVal, string messageBoxDeviceImage = "")
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.YesNo;
            customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.None;
            customMessage.MessageBoxDeviceImage = messageBoxDeviceImage;
            customMessageBox.ShowDialog();
            // DialogResult is a nullable bool, and Convert.ToBoolean turns null into false, so
            // closing the dialog without Yes counts as No.
            return Convert.ToBoolean(customMessageBox.DialogResult);
        }

        /// <summary>
        /// Shows the Ok Msg page.
        /// </summary>
        public static void ShowOkMsg(string strMsgVal)
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.Ok;
            // Only a helper icon of Report or EditUser replaces the default; any other value of
            // messageBoxHelpIcon falls back to the Information icon.
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) &&  (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report|| 
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Information;
            customMessageBox.ShowDialog();
        }
        /// <summary>
        /// Shows the Warning Msg page.
        /// </summary>
        public static void ShowWarningMsg(string strMsgVal)
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.Ok;
            // Like ShowOkMsg, but the fallback icon is Warning.
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) && (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report ||
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Warning;
            customMessageBox.ShowDialog();
        }

        /// <summary>
        /// Shows the Error Msg page.
        /// </summary>
        public static void ShowErrorMsg(string strMsgVal, string messageBoxDeviceImage = "")
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.Ok;
            customMessage.MessageBoxDeviceImage = messageBoxDeviceImage;
            // Error messages also fall back to the Warning icon, because no error icon is chosen
            // here.
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) && (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report ||
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Warning;
            customMessageBox.ShowDialog();
        }

        /// <summary>
        /// Shows the ErrorMsg with result page.
        /// </summary>
        public static bool ShowErrorMsgWithResult(string strMsgVal)
        {

            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.Ok;
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) && (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report ||
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Warning;
            // Returns true only when DialogResult is true; null or false both give false.
            customMessageBox.ShowDialog();
            return Convert.ToBoolean(customMessageBox.DialogResult);
        }

        /// <summary>
        ///  Shows the Save/Don't Save and Cancel page.
        /// </summary>
        public static Core.Enums.Enumeration.SelectedButton SaveDontSaveCancelMsg(string strMsgVal)
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            // This is the only helper that ignores messageBoxHelpIcon and always shows
            // Information.
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.SaveDontSaveCancel;
            customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Information;
            customMessageBox.ShowDialog();

            // Three outcomes don't fit into a bool, so the button the dialog recorded is returned
            // instead of DialogResult.
            return customMessageBox.selectedButton;
        }

        /// <summary>
        ///  Shows the YES/NO/CANCEL page.
        /// </summary>
        public static bool ShowYesNoCancelMsg(string strMsgVal)
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.YesNoCancel;
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) && (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report ||
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Information;
            customMessageBox.ShowDialog();
            // The three buttons are reduced to a bool: any result other than true gives false, so
            // the caller can't tell the other buttons apart.
            return Convert.ToBoolean(customMessageBox.DialogResult);
        }

        /// <summary>
        /// Shows the Ok Msg with hyperLink page.
        /// </summary>
        public static void ShowOkMsgWithHyperLink(string strMsgVal)
        {
            customMessageBox = new chMessageBox();
            customMessage = new CustomMessageBox();
            customMessage.MessageText = strMsgVal;
            customMessage.MessageButtons = CustomMessageBox.MessageBoxButtons.OkWithHyperLink;
            if (!messageBoxHelpIcon.ToString().Equals(string.Empty) && (messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.Report ||
                messageBoxHelpIcon == CustomMessageBox.MessageBoxIcon.EditUser))
                customMessage.MessageIcon = messageBoxHelpIcon;
            else
                customMessage.MessageIcon = CustomMessageBox.MessageBoxIcon.Information;
            customMessageBox.ShowDialog();
        }

        /// <summary>
        /// Lets the user drag a window by a header grid inside its control template; the grid's
        /// TemplatedParent is the Window. DragMove is valid here because the left button is held
        /// down.
        /// </summary>
        private void progressWindowHeaderGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Grid headerGrid = sender as Grid;
            if (headerGrid != null)
            {
                Window window = headerGrid.TemplatedParent as Window;
                if (window != null) window.DragMove();
            }
        }

        public static RadBusyIndicator busyIndicator = null;
        /// <summary>
        /// Sets the busyIndicator as visible or hides the busyIndicator.
        /// </summary>
        public static void ShowHideBusyIndicator(bool set = true)
        {
            // The cursor and hit testing change only when the indicator isn't busy yet, so
            // repeated show calls are harmless.
            if (set)
            {
                busyIndicator.Visibility = Visibility.Visible;
                if (!busyIndicator.IsBusy)
                {
                    busyIndicator.IsBusy = true;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // Turning off hit testing on the main window blocks mouse input while work
                    // runs.
                    mainWindow.IsHitTestVisible = false;
                }
            }
            else
            {
                // Hiding always restores the cursor and input, even when the indicator wasn't
                // busy, and it leaves Visibility at Visible.
                if(busyIndicator.IsBusy)
                {
                    busyIndicator.IsBusy = false;
                }
                System.Windows.Input.Mouse.OverrideCursor = null;
                mainWindow.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// It must be set before ShowHideBusyIndicator is called, because that method uses it
        /// without a null check.
        /// </summary>
        public static MainWindow mainWindow = null;
    }
}
