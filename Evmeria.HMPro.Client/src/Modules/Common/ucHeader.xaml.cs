/*
 * Shows the header: a language selector, the signed-in email and a logout button. On load it hides
 * the user details, fills the combo with 18 cultures and stores itself in App.ucHeader. Choosing a
 * language passes its culture name to App.SetAppCulture. Logout clears the credentials held in
 * GeneralDeclaration, hides the user details and swaps the main content for a login control
 * through NavigateToPage.
 */
using Evmeria.HMPro.Client.Modules.User;
using Evmeria.HMPro.Core.Entity.UserDetails;
using Evmeria.HMPro.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Evmeria.HMPro.Client.Modules.Common
{
    /// <summary>
    /// Interaction logic for ucHeader.xaml
    /// </summary>
    public partial class ucHeader : UserControl
    {
        public ucHeader()
        {
            InitializeComponent();
            this.Loaded += ucHeader_Loaded;
        }
        private void ucHeader_Loaded(object sender, RoutedEventArgs e)
        {
            ShowHideIcons();
            FillLanguageCombo();
            App.ucHeader = sender as ucHeader;
        }
        private void FillLanguageCombo()
        {
            // id is the culture name used as the selected value, and value is the short label
            // shown. Some labels differ from the language part of the culture name, for example
            // "sv-SE" is shown as "SE".
            List<Language> languageList = new List<Language>() { new Language { id = "en-US", value = "EN" }, new Language { id = "de-DE", value = "DE" }
                , new Language { id = "es-ES", value = "ES" }, new Language { id = "fr-FR", value = "FR" },new Language { id = "it-IT", value = "IT" }
                , new Language { id = "nl-NL", value = "NL" }, new Language { id = "sv-SE", value = "SE" }, new Language { id = "pl-PL", value = "PL" }
                , new Language { id = "pt-PT", value = "PT" }, new Language { id = "el-GR", value = "GR" },new Language { id = "da-DK", value = "DK" }
                , new Language { id = "sl-SI", value = "SI" }, new Language { id = "hu-HU", value = "HU" }, new Language { id = "ro-RO", value = "RO" }
                , new Language { id = "sk-SK", value = "SK" }, new Language { id = "fi-FI", value = "FI" }, new Language { id = "cs-CZ", value = "CZ" }
                , new Language { id = "bg-BG", value = "BG" } };
            cmbCulture.ItemsSource = languageList;
            cmbCulture.DisplayMemberPath = "value";
            cmbCulture.SelectedValuePath = "id";
            string machineculture = GeneralDeclaration.UserMachineCultureInfo.Name;
            // The machine culture is preselected only on an exact match with supportedCulture. For
            // example, "de-AT" does not match "de-DE" and falls back to "en-US".
            if (GeneralDeclaration.supportedCulture.Contains(machineculture))
            {
                cmbCulture.SelectedValue = languageList.Where(x => x.id == machineculture).Select(t => t.id).FirstOrDefault().ToString();
            }
            else
            {
                cmbCulture.SelectedValue = languageList.Where(x => x.id== "en-US").Select(a => a.id).First();
            }
        }
        private void cmbCulture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the call when the list is not filled yet or nothing is selected, so
            // SetAppCulture never gets a null value.
            if (cmbCulture.ItemsSource != null && cmbCulture.Items.Count > 0 && cmbCulture.SelectedValue != null)
            {
                App.SetAppCulture(cmbCulture.SelectedValue.ToString());
            }
        }
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stored credentials and token. ShowHideIcons is then called with its
            // default false, which blanks the name and hides logout.
            GeneralDeclaration.Email = "";
            GeneralDeclaration.password = "";
            GeneralDeclaration.UserAccessToken = "";
            ShowHideIcons();
            ucLogin objucLogin = new ucLogin();
            NavigateToPage(objucLogin);
        }  
        public void NavigateToPage(UserControl objUsercontrol)
        {
            // Replaces whatever control is shown in the main navigation border.
            App.MainPageNavigationBorder.Child = objUsercontrol;
        }
        /// <summary>
        /// Hidden keeps the button's layout space, so the header does not shift when logout appears
        /// or disappears.
        /// </summary>
        public void ShowHideIcons(bool isShow =false)
        {
            if (isShow)
            {
                txtblkFullName.Text = GeneralDeclaration.Email;
                btnLogout.Visibility = Visibility.Visible;
            }
            else
            {   
                txtblkFullName.Text = "";
                btnLogout.Visibility = Visibility.Hidden;
            }
        }

    }

}
