/*
 * Holds the shared static state and small helper types of the main window, plus a Strings class
 * that builds help pages and downloads update files. UsbNotification registers a window handle
 * with Windows for USB device-interface arrival and removal messages. It keeps the returned handle
 * in a static field, so the later unregister call releases whatever the last registration stored.
 * ComboboxItem, cp2parts, CP2partNames and partList are plain holders: a product-type list whose
 * entries each carry a count and a list of part numbers. Strings assembles WPF FlowDocuments from
 * keyed application resources and fetches a remote file into a per-product, per-release folder
 * under the working directory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Media;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Management;
using System.Windows.Documents;
using System.Security.Cryptography;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;
using System.Web.Script.Serialization;


namespace ControlPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public and static, so every window and helper reads the same build string without
        /// needing a MainWindow instance.
        /// </summary>
        public static string buildNumber = "2.1.44";
        public static string versionPath = "20161017"; //YYYYMMDD

        /// <summary>
        /// Display labels for button functions, with "Button Released" at index 0; the array is
        /// private, so callers elsewhere in the partial class must index it directly.
        /// </summary>
        private static String[] OeSwcStrings =
            {
                "Button Released","Volume Up", "Volume Down", "Seek Up", "Seek Down", "Track Up", "Track Down",
                "Source","Source Up","Source Down", "Media", "Mute","Preset Up","Preset Down","Preset",
                "Phone", "Phone Answer", "Phone Hangup","Voice", "Prog", "Power", "End", "Btn 1","Btn 2","Btn 3","Btn 4",
                "Rotary Up","Rotary Down","Music","Band","Band Up","Band Down","Temp Up", "Temp Down", "Scan","Scan Up",
                "Scan Down","Mode","Channel", "Channel Up", "Channel Down", "Back", "Mem", "Enter", "Menu Up", "Menu Down", 
                "OK","Arrow Up","Arrow Down","Arrow Left","Arrow Right","Audio","Check", "Fan Up", "Fan Down",
                "Display","Send","Recall","R/T","Manual","Menu", "Menu Left" , "Menu Right"
            };

        /// <summary>
        /// Starts empty rather than null, so string operations on it are valid before any device
        /// has been named.
        /// </summary>
        public static string currentDeviceName = "";

        /// <summary>
        /// Process-wide flags shared by every instance; both start false until some code sets them.
        /// </summary>
        public static bool bgworkerbusy = false;
        public static bool flashCompletedResult = false;

        /// <summary>
        /// Nested static helper wrapping the user32 device-notification calls; it has no instance
        /// state and only one stored registration handle.
        /// </summary>
        internal static class UsbNotification
        {
            /// <summary>
            /// Event codes that come with a device-change message: 0x8000 for arrival, 0x8004 once
            /// removal is complete, and 0x0007 for a general change.
            /// </summary>
            public const int DbtDevicearrival = 0x8000; // system detected a new device        
            public const int DbtDeviceremovecomplete = 0x8004; // device is gone      
            public const int DbtDevicechange = 0x0007; // Device Change
            /// <summary>
            /// Decimal form of the window message number (0x0219) that carries the device events
            /// listed above.
            /// </summary>
            public const int WmDevicechange = 537;

            // Register for receiving usb events
            public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
            {
                // The filter asks only for device-interface notifications of the USB device
                // interface class; Name is a zero placeholder for the variable-length name field.
                DevBroadcastDeviceinterface devBroadcastDeviceinterface = new DevBroadcastDeviceinterface
                {
                    DeviceType = DbtDevtypDeviceinterface,
                    Reserved = 0,
                    ClassGuid = GuidDevinterfaceUSBDevice,
                    Name = 0
                };

                // Size must be filled in before the struct is copied out, because Windows reads
                // this field to learn the filter's length.
                devBroadcastDeviceinterface.Size = Marshal.SizeOf(devBroadcastDeviceinterface);

                // The filter goes into unmanaged memory because RegisterDeviceNotification takes a
                // raw pointer, not a managed struct.
                IntPtr devBroadcastDeviceinterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceinterface.Size);
                Marshal.StructureToPtr(devBroadcastDeviceinterface, devBroadcastDeviceinterfaceBuffer, true);

                // Flags 0 means the recipient is a window handle, so events arrive as messages to
                // that window; a second call overwrites the stored handle from the first.
                notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceinterfaceBuffer,
                    0);
                // The buffer is released right after registration, so it never outlives this
                // method.
                Marshal.FreeHGlobal(devBroadcastDeviceinterfaceBuffer);
            }

            // Unregister receiving usb events
            public static void UnregisterUsbDeviceNotification()
            {
                // Uses the handle from the most recent registration; before any registration the
                // field still holds its default zero value.
                UnregisterDeviceNotification(notificationHandle);
            }

            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, Int32 flags);

            [DllImport("user32.dll")]
            private static extern bool UnregisterDeviceNotification(IntPtr handle);

            #region Private Fields

            private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"); // USB devices

            /// <summary>
            /// Shared between the register and unregister methods; this is the only state
            /// UsbNotification keeps.
            /// </summary>
            private static IntPtr notificationHandle;

            /// <summary>
            /// Sequential layout keeps the fields in declared order so the marshalled bytes match
            /// what Windows expects for the device-interface filter.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct DevBroadcastDeviceinterface
            {
                internal int Size;
                internal int DeviceType;
                internal int Reserved;
                internal Guid ClassGuid;
                internal short Name;
            }

            /// <summary>
            /// Device-type value that tells Windows the filter is keyed by interface class GUID
            /// rather than another device kind.
            /// </summary>
            private const int DbtDevtypDeviceinterface = 5; // device interface class

            #endregion
        }

        /// <summary>
        /// Pairs a display string with an arbitrary value for list controls.
        /// </summary>
        public class ComboboxItem
        {
            private string m_Text;
            private object m_Value;

            public string Text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public object Value
            {
                get { return m_Value; }
                set { m_Value = value; }
            }

            /// <summary>
            /// List controls show an item through ToString, so returning Text makes the label
            /// appear instead of the type name.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Top of the part data: a list of product-type entries, each built from CP2partNames.
        /// </summary>
        public class cp2parts
        {
            private List<CP2partNames> _part;
            public List<CP2partNames> part { get => _part; set => _part = value; }
        }

        /// <summary>
        /// One product type with its part numbers in part_list.
        /// </summary>
        public class CP2partNames
        {
            private string _producttype;
            private int _count;
            private List<partList> _part_list;

            public string producttype { get => _producttype; set => _producttype = value; }
            /// <summary>
            /// count is stored on its own; nothing here keeps it equal to the length of part_list.
            /// </summary>
            public int count { get => _count; set => _count = value; }
            public List<partList> part_list { get => _part_list; set => _part_list = value; }
        }

        /// <summary>
        /// Wraps a single part number string.
        /// </summary>
        public class partList
        {
            private string _partnumber;

            public string partnumber { get => _partnumber; set => _partnumber = value; }
        }

        /// <summary>
        /// Explicit values 0 to 3 keep the numbers stable if the steps are compared or stored as
        /// integers.
        /// </summary>
        private enum UpdateStep
        {
            None = 0,
            BootloaderUpdater = 1,
            Bootloader = 2,
            Firmware = 3
        }

        /// <summary>
        /// Values 0 and 1 separate a firmware image from a bootloader image.
        /// </summary>
        private enum UpdateType
        {
            UpdateTypeFirmware = 0,
            UpdateTypeBootloader = 1
        }
    }

    /// <summary>
    /// Static builders for help-page documents plus an instance-level download helper.
    /// </summary>
    class Strings
    {

        /// <summary>
        /// Every text comes from Application.Current.Resources by key, so this needs a running
        /// application whose resources define these keys as strings; any other value type makes the
        /// cast throw.
        /// </summary>
        public static System.Windows.Documents.FlowDocument getManualMode()
        {
            FlowDocument document = new FlowDocument();

            Section mySection = new Section();
            mySection.Margin = mySection.Padding = new Thickness(5);
            Paragraph para1 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para1"]));
            // A negative first-line indent paired with a 30-unit left margin gives a hanging
            // indent: the first line starts at the section edge and wrapped lines start 30 units
            // in.
            para1.TextIndent = -30;
            para1.Margin = new Thickness(30, 0, 0, 0);            
            List myList1 = new List();
            myList1.Margin = new Thickness(30, 10, 0, 0);
            myList1.MarkerOffset = 25;
            myList1.MarkerStyle = TextMarkerStyle.Disc;
            myList1.StartIndex = 1;
            ListItem item1 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para1_b1"])));
            ListItem item2 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para1_b2"])));
            ListItem item3 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para1_b3"])));
            myList1.ListItems.Add(item1);
            myList1.ListItems.Add(item2);
            myList1.ListItems.Add(item3);
            //end list definition
            Paragraph para2 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para2"]));
            Paragraph para3 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para3"]));
            para3.TextIndent = -30;
            para3.Margin = new Thickness(30, 0, 0, 0);
            List myList2 = new List();
            myList2.Margin = new Thickness(30, 10, 0, 0);
            myList2.MarkerOffset = 25;
            myList2.MarkerStyle = TextMarkerStyle.Decimal;
            myList2.StartIndex = 1;
            ListItem items1 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para3_l1"])));
            ListItem items2 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para3_l2"])));
            ListItem items3 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para3_l3"])));
            myList2.ListItems.Add(items1);
            myList2.ListItems.Add(items2);
            myList2.ListItems.Add(items3);
            //end list definition
            Paragraph para4 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualMode_para4"]));            

            // Blocks render in the order they are added: paragraph, bullet list, two paragraphs,
            // numbered list, closing paragraph.
            mySection.Blocks.Add(para1);
            mySection.Blocks.Add(myList1);
            mySection.Blocks.Add(para2);
            mySection.Blocks.Add(para3);
            mySection.Blocks.Add(myList2);
            mySection.Blocks.Add(para4);

            document.Blocks.Add(mySection);
            return document;
        }

        /// <summary>
        /// Builds three lists in a row so the numbering reads 1–3, then lettered a–b indented 30
        /// units, then 4–7.
        /// </summary>
        public static System.Windows.Documents.FlowDocument getButtonPage()
        {
            System.Windows.Documents.FlowDocument document = new System.Windows.Documents.FlowDocument();

            Section mySection = new Section();
            mySection.Margin = mySection.Padding = new Thickness(5);

            Paragraph para1 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para1"]));
            mySection.Blocks.Add(para1);

            // The list variable is reused for each list; earlier lists are already in the section,
            // so replacing the variable does not change them.
            List myList1 = new List();
            myList1.MarkerOffset = 25;
            myList1.MarkerStyle = TextMarkerStyle.Decimal;
            myList1.StartIndex = 1;
            
            // first list definition         
            ListItem item1 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para2"])));            
            ListItem item2 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para3"])));
            ListItem item3 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para4"])));

            myList1.ListItems.Add(item1);
            myList1.ListItems.Add(item2);
            myList1.ListItems.Add(item3);

            mySection.Blocks.Add(myList1);
            //end list 1 definition

            // second list definition
            myList1 = new List();
            myList1.MarkerOffset = 25;
            myList1.MarkerStyle = TextMarkerStyle.LowerLatin;
            myList1.StartIndex = 1;
            myList1.Margin = new Thickness(30, 0, 0, 0);
            ListItem item4 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para5"])));
            ListItem item5 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para6"])));
            
            myList1.ListItems.Add(item4);
            myList1.ListItems.Add(item5);

            mySection.Blocks.Add(myList1);
            // end of 2nd list definition

            // third list definition
            myList1 = new List();
            myList1.MarkerOffset = 25;
            myList1.MarkerStyle = TextMarkerStyle.Decimal;
            // Starting at 4 continues the numbering from the first list's three items, so the
            // lettered list looks like a sub-list of item 3.
            myList1.StartIndex = 4;

            ListItem item6 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para7"])));
            ListItem item7 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para8"])));
            ListItem item8 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para9"])));
            ListItem item9 = new ListItem(new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para10"])));

            myList1.ListItems.Add(item6);
            myList1.ListItems.Add(item7);
            myList1.ListItems.Add(item8);
            myList1.ListItems.Add(item9);

            mySection.Blocks.Add(myList1);
            //end of 3rd definition

            Paragraph para2 = new Paragraph(new Run((string)System.Windows.Application.Current.Resources["txt_ManualModeButtonPage_para11"]));
            mySection.Blocks.Add(para2);

            document.Blocks.Add(mySection);

            return document;
        }

        /// <summary>
        /// Returns true only when a download finishes; an empty url, an already existing file and a
        /// failed download all return false, so callers cannot tell "already present" from failure.
        /// </summary>
        public bool getAllUpdateFiles(String url, String product, String release) 
        {
            bool returnValue = false;
            // An empty url skips all disk and network work, including folder creation.
            if (url != "")
            {
                //download the file and store to local drive
                String directory = Environment.CurrentDirectory + "\\UpdateFiles\\" + product + "\\" + release ;
                // IndexOf finds the first occurrence of release, and the file is named after the
                // path from there to the end, inside directory. With product "A" and release "r1"
                // it is directory\r1. If release is empty, IndexOf returns 0 and cleanPath1 is the
                // directory itself, which the download cannot write.
                var index1 = directory.IndexOf(release);
                var cleanPath1 = Path.Combine(directory, directory.Substring(index1));
                
                // CreateDirectory also builds any missing parent folders, so both UpdateFiles and
                // the product folder appear if needed.
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                // An existing file is never downloaded again or overwritten.
                if (!File.Exists(cleanPath1))
                {
                    try
                    {
                        using (var client = new WebClient())
                        {
                            client.DownloadFile(url, cleanPath1);
                            // DownloadFile is synchronous, so the calling thread waits for the
                            // whole transfer before this line runs.
                            returnValue = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from the transfer is swallowed and reported only as false.
                        returnValue = false;
                    }
                }
            }
            // Stays false on every path except a completed download.
            return returnValue;
        }

        /// <summary>
        /// Inside Strings this nested type hides System.IO.FileInfo, so an unqualified FileInfo
        /// here means this class.
        /// </summary>
        public class FileInfo
        {
            public string tableName;
            public string filename_columnname;
            public string fileURL_columnname;
            public string filePath;
            public int rowID;
            /// <summary>
            /// Nullable, so besides true and false it can be null, which is also its default.
            /// </summary>
            public bool? updated;
        }

    }
}
