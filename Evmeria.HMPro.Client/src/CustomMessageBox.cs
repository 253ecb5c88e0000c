/*
 * Holds the text, buttons, icon and device image that chMessageBox shows; the dialog reads them
 * from App.customMessage when it loads.
 */
namespace Evmeria.HMPro.Client
{
    /// <summary>
    /// The message, buttons, icon and device image that chMessageBox shows.
    /// </summary>
    public class CustomMessageBox
    {
        public enum MessageBoxButtons
        {
            Ok,
            YesNo,
            YesNoCancel,
            SaveDontSaveCancel,
            /// <summary>
            /// chMessageBox shows the same single Ok button for OkWithHyperLink as for Ok.
            /// </summary>
            OkWithHyperLink
        }

        public enum MessageBoxIcon
        {
            None,
            Information,
            Info,
            Warning,
            Report,
            EditUser
        }

        public string MessageText { get; set; }
        public MessageBoxButtons MessageButtons { get; set; }
        public MessageBoxIcon MessageIcon { get; set; }
        public string MessageBoxDeviceImage { get; set; }
    }
}
