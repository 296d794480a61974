using System;
using System.Windows;
using System.Windows.Controls;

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
        /// Prints the screen each flag picks: the DIP screen, the installation screen, the default
        /// installation screen.
        /// </summary>
        private void showPrintDialog(bool dipScreen, bool installationScreen, bool defaultInstallationScreen)
        {
            try
            {
                var pd = new PrintDialog();
                if (dipScreen)
                    pd.PrintVisual(DIPScreenGrid, "DIP switches printing");
                if (installationScreen)
                    pd.PrintVisual(InstallationGrid, "Wiring diagram printing");
                if (defaultInstallationScreen)
                    pd.PrintVisual(DefInstallationGrid, "Default wiring diagram printing");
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
