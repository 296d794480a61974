/*
 * Holds the state of the main WPF window: the device object, a bootloader and splash window, a
 * background worker and a thread, progress bars, a Windows Forms timer, strings and a list taken
 * from the web, learn-button tracking and result flags. It also imports two wininet functions.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Net.Mail;

using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using SwiProLib;

namespace ControlPro
{
    public partial class MainWindow : Window
    {

        private SwiPro SwiCpx;
        private BackgroundWorker bgWorker = new BackgroundWorker();
        private Thread thread;
        private Bootloader SwiCPxBtldr;
        private SplashWindow splashScreen;
        private string skincolor;
        private List<ProgressBar> pBarList = new List<ProgressBar>();
        private System.Windows.Forms.Timer startNextUpdateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Both web strings start as null rather than empty, unlike result.
        /// </summary>
        private string webCarDIP = null;

        private string webRadioDIP = null;

        private ArrayList webRadioFunctions = new ArrayList();
        private int radioButtonCount = 0;
        /// <summary>
        /// Stays null until an array is assigned; learningCounter starts at zero.
        /// </summary>
        private Button[] LearnButtons;
        private int learningCounter = 0;

        public int deviceNumber = 0;
        public string uid = null;
        private int radioDropdown;
        private string result = "";
        /// <summary>
        /// All three result flags start true and read true until code sets them false.
        /// </summary>
        private bool result_BL = true;
        private bool result_BLUB = true;
        private bool result_FW = true;


        // To know if internet connection is available
        [DllImport("wininet.dll", SetLastError = true)]
        extern static bool InternetGetConnectedState(out int description, int reservedValue);


        //To delete the cache to refresh the web browser page
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern long DeleteUrlCacheEntry(string lpszUrlName);
    }
}
