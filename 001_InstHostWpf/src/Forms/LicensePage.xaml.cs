/*
 * Shows the purchases (licenses) available from the authorization service in a list, lets the user
 * choose one and whether to bind it to this machine, then requests its licenses and moves to the
 * installation page or to a repeatable error page. Prepare must fill the list before DoWork or the
 * button handler runs, since both read Licenses.SelectedItem. In silent mode DoWork makes the
 * choice from the silent installer settings and presses the button in code.
 */
using InstHostWpf.Containers;
using InstHostWpf.Services;
using InstInterface;
using InstInterface.OS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SupportLib;
using InstGlobal.UserAuth;
using InstInterface.Actions;
using System.ComponentModel;
using System.Security.Principal;
using InstHostWpf.Utilities;

namespace InstHostWpf.Forms
{
    public partial class LicensePage : Page, IPage
    {
        private PageControl control;

        public LicensePage()
        {
            InitializeComponent();
            title.Text = Locale.GetInstance().SaleChoise;
            continueButton.Content = Locale.GetInstance().Continue;
            messageLabel.Text = Locale.GetInstance().SaleMessage;
        }

        /// <summary>
        /// Button_Click sends navigation through this control, so pages built with the
        /// parameterless constructor have no control to navigate with.
        /// </summary>
        public LicensePage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {
            
        }

        public void DoWork()
        {
            // The work runs through the Dispatcher because it reads and changes WPF controls,
            // which belong to the UI thread.
            Dispatcher.Invoke(() => {
                activateHardware.IsChecked = InstInterface.SilentInstallerService.ActivateHardware;
                // With no SaleID set, the selection made by Prepare (the lowest cost) is used.
                if (!String.IsNullOrEmpty(InstInterface.SilentInstallerService.SaleID))
                {
                    object license = null;
                    foreach (object item in Licenses.Items)
                    {
                        ListItemsContainer container = item as ListItemsContainer;
                        if (container != null)
                        {
                            // Matches each container's sale Id against the requested SaleID and
                            // keeps the first match.
                            if (container.License.Sale.Id == InstInterface.SilentInstallerService.SaleID)
                            {
                                license = item;
                                break;
                            }
                        }
                    }
                    if (license != null) Licenses.SelectedItem = license;
                    else
                    {
                        // On a failed match the method returns before Button_Click, so no license
                        // request is made.
                        InstInterface.SilentInstallerService.ExitWithError($"Couldn't find purchase '{ InstInterface.SilentInstallerService.SaleID }'", false);
                        return;
                    }
                }
                // Simulates the continue button so silent mode takes the same path as a user
                // click.
                Button_Click(this, new RoutedEventArgs());
            });
        }

        public bool IsWorkNeeded()
        {
            return InstInterface.SilentInstallerService.IsSilentMode;
        }

        public void Pause()
        {

        }

        /// <summary>
        /// Rebuilds the list from the current accessibilities on each call, clearing the old
        /// entries first.
        /// </summary>
        public void Prepare(object param = null)
        {
            Licenses.Items.Clear();
            List<ListItemsContainer> items = new List<ListItemsContainer>();
            foreach (SaleHardwareAccessibility license in AuthorizationService.GetInstance().Accessibilities)
            {
                ListItemsContainer container = new ListItemsContainer(license);
                items.Add(container);
                Licenses.Items.Add(container);
            }
            // Only the local copy is sorted, by ascending Cost, so the on-screen order stays as
            // the service returned it. For costs 300 and 100 the comparison gives 200, so the 100
            // item sorts first.
            items.Sort(new Comparison<ListItemsContainer>((item1, item2) => (item1.License.Cost - item2.License.Cost)));
            // Preselects the cheapest item.
            Licenses.SelectedItem = items[0];
            Licenses.Focus();
            items.Clear();
            // The machine name goes on a second line of the checkbox text.
            activateHardware.Content = $"Привязать лицензию{ Environment.NewLine }на текущее устройство '{ Environment.MachineName }'";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaleHardwareAccessibility selected = (Licenses.SelectedItem as ListItemsContainer).License;
            SaleDescription sale = selected.Sale;
            // An indeterminate (null) checkbox state counts as checked.
            sale.NeedActivate = (activateHardware.IsChecked == null) ? true : (bool)activateHardware.IsChecked;
            // The outcome is read from ErrorCode afterward, not from a return value.
            AuthorizationService.GetInstance().GetLicenses(selected);
            if (AuthorizationService.GetInstance().ErrorCode == ErrCode.None)
            {
                control.NextPage(PageName.InstallationPage, null);
                return;
            }
            // The error page gets LicensePage as the page to repeat, so a retry comes back here.
            control.ErrorPage(PageName.LicensePage, new ErrorPageInfo
            {
                IsRepeatable = true,
                Message = Locale.GetInstance().LicenseError,
                Title = Locale.GetInstance().LicenseErrorTitle
            });
        }

        /// <summary>
        /// Restyles only the items that changed: newly selected ones get white with true,
        /// deselected ones black with false.
        /// </summary>
        private void Licenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                ListItemsContainer container = e.AddedItems[i] as ListItemsContainer;
                if (container != null)
                {
                    container.SetColor(Brushes.White, true);
                }
            }
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                ListItemsContainer container = e.RemovedItems[i] as ListItemsContainer;
                if (container != null)
                {
                    container.SetColor(Brushes.Black, false);
                }
            }
        }
    }
}
