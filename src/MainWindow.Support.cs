using System;
using System.Windows;

namespace ControlPro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns recovery mode on or off; SetLabel shows " (Recovery)" and the recovery image while
        /// it is on.
        /// </summary>
        private void SetRecoveryMode(bool active)
        {
            RecoveryModeActive = active;
            SetLabel();
        }

        /// <summary>
        /// Firmware update for a unit that answers only in its bootloader. Without a product label
        /// updateFirmware shows the device list first.
        /// </summary>
        private void ShowDeviceRecoveryPage()
        {
            SetRecoveryMode(true);
            updateFirmware(0);
        }

        /// <summary>
        /// Prints the default wiring diagram page through the browser's own print command, which
        /// shows the print dialog; a WPF visual print would leave the browser blank.
        /// </summary>
        private void showPrintDialog(bool dipScreen, bool installationScreen, bool defaultInstallationScreen)
        {
            try
            {
                if (defaultInstallationScreen)
                    ((dynamic)DefInstallationWeb.Document).execCommand("Print", true, null);
            }
            catch (Exception ex)
            {
                WriteToLog("error Printing: " + ex.ToString());
                CustomMsg1.Show1((string)Application.Current.Resources["Error_printing"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }

        /// <summary>
        /// Opens the support-ticket page; SupportTicketWeb_Navigated shows it once loaded and sends
        /// the ticket.
        /// </summary>
        private void showSupport_Click(object sender, RoutedEventArgs e)
        {
            SupportTicket.IsSelected = true;
            ellipse1.Visibility = Visibility.Visible;
            SupportTicketWeb.Visibility = Visibility.Hidden;
            SupportTicketWeb.Navigate(globalWebPage + "support");
        }
    }
}
