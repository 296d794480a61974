using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Interop;

namespace ControlPro
{
    public partial class MainWindow : Window
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends a dated line to log.txt in the current directory, the file that
        /// SupportTicketWeb_Navigated sends and empties. The update check writes from its own
        /// thread, hence the lock.
        /// </summary>
        public void WriteToLog(string text)
        {
            lock (logLock)
            {
                File.AppendAllText(Directory.GetCurrentDirectory() + "\\log.txt", DateTime.Now.ToString() + " " + text + Environment.NewLine);
            }
        }

        /// <summary>
        /// Whether the URL answers.
        /// </summary>
        public bool CheckForInternetConnection(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead(url))
                    return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// The window's handle exists from here on: USB arrival and removal are registered on it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            UsbNotification.RegisterUsbDeviceNotification(handle);
            HwndSource.FromHwnd(handle).AddHook(UsbHook);
        }

        private IntPtr UsbHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == UsbNotification.WmDevicechange)
            {
                switch ((int)wParam)
                {
                    case UsbNotification.DbtDevicearrival:
                        Usb_DeviceAdded();
                        break;
                    case UsbNotification.DbtDeviceremovecomplete:
                        Usb_DeviceRemoved();
                        break;
                }
            }
            return IntPtr.Zero;
        }

        protected override void OnClosed(EventArgs e)
        {
            UsbNotification.UnregisterUsbDeviceNotification();
            base.OnClosed(e);
        }
    }
}
