/*
 * Runs a polling loop against a USB HID device and fills the learn-mode buttons and combo boxes of
 * the main window. LearnModeThread reads a 64-byte report every second and answers one report type
 * with a fixed 7-byte reply. For each report with byte 4 equal to 0x01 and byte 6 equal to 0x00,
 * it advances learningCounter and recolors the matching SWLearnButton through the Dispatcher. A
 * report with byte 6 equal to 0x01 hands off to bwAsync_RunWorkerCompleted, which restores the
 * start button, shows a message and tears down the thread field. ButtonInit then AddSWButtons
 * label the buttons, ComboBoxInit then AddRadioFuntions fill two combo boxes per entry, and
 * SaveComboboxMapping turns the chosen indexes back into a sorted dictionary.
 */
using System;
using System.Windows;
using USB_HID1;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media;
using ControlPro;
using System.Windows.Documents;

namespace ControlPro
{
    public partial class MainWindow : Window
    {
        #region StartColorAnimation
        /// <summary>
        /// Method to run the learn mode loop
        /// </summary>
        private void LearnModeThread()
        {
            // Any exception inside the loop, such as an index error when readData returns fewer
            // than seven bytes, is caught below and only written to the console, so the loop ends
            // without telling the user.
            try
            {
                // The connection is checked once before the loop starts; inside the loop only the
                // reply path checks it again, and reads go ahead without a check.
                if (usbConn.getConnectionState() == true)
                {
                    // The counter restarts at zero on every run, so the first matching report
                    // after a start always lands on SWLearnButton1.
                    learningCounter = 0;
                    // This records the function count when the run starts, but the range check
                    // further down reads webRadioFunctions.Count afresh on every report.
                    radioButtonCount = webRadioFunctions.Count;

                    // This buffer is replaced by the array that readData returns on the first
                    // pass, so its own 64 bytes are never inspected.
                    byte[] readBuf = new byte[64];

                    // The loop has no exit condition of its own; it ends only on the break after
                    // the finishing report or when an exception escapes to the catch.
                    while (true)
                    {
                        // Each poll waits one second first, so the device is read at most once a
                        // second and the button colors lag the device by up to that much.
                        Thread.Sleep(1000);
                        // Bytes 1, 4 and 6 of the result are tested below, so the returned array
                        // must hold at least seven bytes.
                        readBuf = usbConn.readData(64);

                        // This test is independent of the two below, so one report can trigger
                        // both a reply and a counter step.
                        if (readBuf[1] == 0x23)
                        {
                            // The reply is a fixed seven-byte report and carries nothing from the
                            // report just read.
                            byte[] writeBuf = { 0x24, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00 };

                            // The device is detected again before writing, and the write is
                            // skipped if that leaves the connection down.
                            usbConn.detectDevice();

                            if (usbConn.getConnectionState())
                            {
                                usbConn.writeData(writeBuf);
                            }
                        }

                        // A report counts as one step only when byte 4 is 0x01 and byte 6 is 0x00;
                        // the else branch for byte 6 equal to 0x01 can therefore never run for the
                        // same report.
                        if (readBuf[4] == 0x01 && readBuf[6] == 0x00)
                        {
                            // The counter advances even when no button will change, so reports
                            // beyond the function count still use up steps.
                            learningCounter++;

                            // Steps above webRadioFunctions.Count change nothing, and so do steps
                            // 15 and higher, because only buttons 1 through 14 have a branch
                            // below. For example, with 16 functions, steps 15 and 16 pass this
                            // check but change no button.
                            if(learningCounter > 0 && learningCounter <= webRadioFunctions.Count)
                            {
                                // Each numbered branch below handles one button in the same way:
                                // if flag is 1 it turns the button gray, tags it "Gray" and resets
                                // flag to 0. If flag is 0 it paints the button lime green and tags
                                // it "Green", leaving flag alone. Any other flag value leaves the
                                // button unchanged.
                                if (learningCounter == 1)
                                {
                                    if (flag == 1)
                                    {
                                        // BeginInvoke only queues the change for the UI thread and
                                        // returns at once, so the loop does not wait for the
                                        // button to repaint.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton1.Background = Brushes.Gray;
                                        }));

                                        // Background and Tag are set in two separate queued calls;
                                        // because both are queued at the same priority, they run
                                        // in this order.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton1.Tag = "Gray";
                                        }));
                                        // Resetting flag here makes the gray state apply to one
                                        // step only. Example: if flag is 1 when step 2 arrives,
                                        // SWLearnButton2 turns gray, and step 3 then finds flag at
                                        // 0 and turns SWLearnButton3 lime green.
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        // With flag at 0 this branch does not change flag, so
                                        // every following step also paints its button green until
                                        // flag is set to 1 again.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton1.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton1.Tag = "Green";
                                        }));
                                    }
                                }
                                else if (learningCounter == 2)
                                {
                                    // Step 2 follows the same gray-or-green rule on
                                    // SWLearnButton2.
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton2.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton2.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton2.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton2.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 3)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton3.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton3.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton3.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton3.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 4)
                                {
                                    // Step 4 follows the same gray-or-green rule on
                                    // SWLearnButton4.
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton4.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton4.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton4.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton4.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 5)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton5.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton5.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton5.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton5.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 6)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton6.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton6.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton6.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton6.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 7)
                                {
                                    // Step 7 follows the same gray-or-green rule on
                                    // SWLearnButton7.
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton7.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton7.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton7.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton7.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 8)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton8.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton8.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton8.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton8.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 9)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton9.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton9.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton9.Background = Brushes.LimeGreen;
                                        }));
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton9.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 10)
                                {
                                    // Step 10 follows the same gray-or-green rule on
                                    // SWLearnButton10.
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton10.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton10.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton10.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton10.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 11)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton11.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton11.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton11.Background = Brushes.LimeGreen;
                                        }));
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton11.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 12)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton12.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton12.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton12.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton12.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 13)
                                {
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton13.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton13.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton13.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton13.Tag = "Green";
                                        }));
                                    }
                                }

                                else if (learningCounter == 14)
                                {
                                    // Step 14 is the last button with a branch; no higher step has
                                    // a button to recolor.
                                    if (flag == 1)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton14.Background = Brushes.Gray;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton14.Tag = "Gray";
                                        }));
                                        flag = 0;
                                    }

                                    else if (flag == 0)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton14.Background = Brushes.LimeGreen;
                                        }));

                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SWLearnButton14.Tag = "Green";
                                        }));
                                    }
                                }
                            }

                            // Dropping the reference has no effect on the next pass, because the
                            // next readData call assigns a new array.
                            readBuf = null;
                        }

                        else if (readBuf[6] == 0x01)
                        {
                            // The start button's Tag is queued here and queued again inside
                            // bwAsync_RunWorkerCompleted, so it ends as "Start" either way.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SWLearnButtonStart.Tag = "Start";
                            }));

                            // The finishing report is the only path in this loop that calls the
                            // completion method.
                            bwAsync_RunWorkerCompleted();
                            // This break ends the polling loop whenever bwAsync_RunWorkerCompleted
                            // returns to this point.
                            break;
                        }
                    }
                }
                else MessageBox.Show("Board is not detected.");
            }
            catch (Exception e)
            {
                // Only the exception message is written out; no UI state is reset here, so
                // learningCounter and the button tags keep whatever values they had.
                Console.WriteLine(e.Message);
            }
        }

        #region bwAsync_RunWorkerCompleted 
        /// <summary>
        /// Method process when done to run work
        /// </summary>
        private void bwAsync_RunWorkerCompleted()
        {
            // All three UI updates are queued with BeginInvoke before the thread field is aborted
            // and cleared, so they are already on the UI thread's queue when the teardown starts.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The image path is built from the current themeColor value, so the restored start
                // image follows the active theme.
                SWLearnButtonStart.Background = FillBackground("Resources\\" + themeColor + "\\start_btn.png");
            }));

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SWLearnButtonStart.Tag = "Start";
            }));

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The button text of the message comes from the txt_OK resource, and mainWindow is
                // passed to the dialog.
                CustomMsg1.Show1("Learning is completed.", Application.Current.Resources["txt_OK"].ToString(), mainWindow);
            }));

            Console.WriteLine("Processing is complete.");
            // The thread field must be non-null here, or this line throws before it is cleared.
            thread.Abort();
            // Clearing the field means a later start has to create a new thread object before this
            // method can run again.
            thread = null;
            // A full collection is forced right after the thread is dropped.
            GC.Collect();
        }
        #endregion
        #endregion 


        #region GetByteStr
        /// <summary>
        /// This copies the raw UTF-16 code units of the string, two bytes per char, with no
        /// encoding step. For example, "AB" gives four bytes: 0x41, 0x00, 0x42, 0x00 on a
        /// little-endian machine.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            // The length is the char count times sizeof(char), which is 2, so an empty string
            // gives an empty array and a null string throws here.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            // BlockCopy copies the bytes in the machine's own byte order, so the result depends on
            // the platform's endianness.
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        #endregion 


        #region ShiftLeft2PositionString
        /// <summary>
        /// Method to remove 2 positions if string is automatically added '_' string value in language json.
        /// </summary>
        private string ShiftLeft2PositionString(string t)
        {
            // This drops the first two characters. For example, "xyRadio" becomes "Radio". A
            // string of two characters or fewer gives null rather than an empty string, so callers
            // must handle null, and a null argument throws.
            if (t.Length > 2)
                return t.Substring(2, (t.Length - 2));
            else
                return null;
        }
        #endregion


        #region ButtonInit
        /// <summary>
        /// Method to title init
        /// </summary>
        public void ButtonInit(params Button[] buttons)
        {
            // Every button passed in gets the same label and is made visible, which undoes any
            // hiding left by an earlier AddSWButtons call.
            buttons.ToList().ForEach(button =>
            {
                // The two leading spaces match the padding that AddSWButtons puts before each
                // label. A missing txt_None resource makes the lookup return null and ToString
                // throw.
                button.Content = "  " + Application.Current.Resources["txt_None"].ToString();
                button.Visibility = Visibility.Visible;
            });
        }
        #endregion


        #region SWLearn button add
        /// <summary>
        ///Add Radio Fuctions
        /// </summary>
        public void AddSWButtons(ArrayList a, params Button[] buttons)
        {
            // The index walks the list in step with the buttons, so entry i labels button i.
            int i = 0;

            // This method never makes a button visible, so ButtonInit has to run first for the
            // labeled buttons to show. Example: with 3 entries and 5 buttons, buttons 1 to 3 get
            // the entries' text and buttons 4 and 5 are hidden.
            foreach (Button button in buttons)
            {
                // Every button past the end of the list is hidden and keeps its old label.
                if (i >= a.Count)
                {
                    button.Visibility = Visibility.Hidden;
                    i++;
                    continue;
                }

                // Entries are concatenated as objects, so a null entry gives a label of just the
                // two spaces.
                button.Content = "  " + a[i];
                i++;
            }
        }
        #endregion


        #region SWLearn combobox add
        /// <summary>
        ///Combobox Init
        /// </summary>
        private void ComboBoxInit(ArrayList a, params ComboBox[] comboboxes)
        {
            // The counter is one-based so that it can be compared with a.Count * 2 below: each
            // list entry owns two consecutive combo boxes.
            int i = 1;

            foreach (ComboBox combobox in comboboxes)
            {
                // Every box is made visible and emptied, including those past the range, so this
                // must run before AddRadioFuntions adds items. Otherwise the new items would be
                // cleared.
                combobox.Visibility = Visibility.Visible;
                combobox.Text = null;
                combobox.SelectedItem = null;
                // Items are cleared after the selection is reset, so no selection is left pointing
                // at a removed item.
                combobox.Items.Clear();

                // Example: with 3 entries, boxes 1 to 6 show the txt_None text and any further
                // boxes are left blank.
                if (i <= (a.Count * 2))
                {
                    combobox.Text = Application.Current.Resources["txt_None"].ToString();
                }

                i++;
            }
        }


        /// <summary>
        ///Add Radio Fuctions To Combobox
        /// </summary>
        private void AddRadioFuntions(ArrayList swcButtons, List<string> radioFnum, params ComboBox[] comboboxes)
        {
            // Like ComboBoxInit, this uses a one-based counter against swcButtons.Count * 2, so
            // the same leading boxes are filled.
            int i = 1;
            ComboBox combobox;

            foreach (ComboBox comboboxItem in comboboxes)
            {
                combobox = comboboxItem;

                // The loop stops at the first box beyond the range, so later boxes receive no
                // items.
                if ((i) > (swcButtons.Count * 2))
                    break;

                // Items are appended, not replaced, so calling this twice without ComboBoxInit in
                // between would list each function twice. Every filled box gets the full list in
                // the order of radioFnum.
                foreach (string radioFunItem in radioFnum)
                {
                    combobox.Items.Add(radioFunItem);
                }
                i++;
            }

            // The second pass covers every box, including those the first loop skipped.
            foreach (ComboBox comboboxItem in comboboxes)
            {
                combobox = comboboxItem;

                // A box with fewer than two items is hidden. This hides the boxes beyond the
                // range, and also every box when radioFnum holds fewer than two strings. Example:
                // with 2 buttons, 5 functions and 6 boxes, boxes 1 to 4 keep 5 items each, and
                // boxes 5 and 6 are hidden.
                if (combobox.Items.Count < 2)
                {
                    combobox.Visibility = Visibility.Hidden;
                }
            }

        }
        #endregion

        #region Save ComboBox Mapping
        /// <summary>
        /// Method to save comboBox Mapping.
        /// </summary>
        private int SaveComboboxMapping(SortedDictionary<int, string> a, params ComboBox[] comboboxes)
        {
            // This local shadows the field of the same name that LearnModeThread sets, so the
            // field is not changed here; the value returned counts boxes, not distinct keys.
            int radioButtonCount = 0;
            // Key 0 is filled with a fixed entry, so the dictionary passed in must not already
            // hold key 0, or Add throws. A fresh dictionary is required on each call.
            a.Add(0, "0position");

            #region 2020-0616 SWLearn 일경우
            int position = 0;
            #endregion

            foreach (ComboBox comboboxItem in comboboxes)
            {
                #region  2019-1230 sw learn 일 경우 
                // A SelectedIndex of -1 means nothing is chosen, and the box is skipped.
                if (comboboxItem.SelectedIndex != -1)
                {
                    // Index 0, the first item in the list, is treated like no choice and never
                    // written. Only indexes from 1 upward become keys.
                    if (comboboxItem.SelectedIndex != 0)
                    {
                        position = comboboxItem.SelectedIndex;
                        // SelectedIndex is the key and a function has one slot, so of two boxes
                        // on the same function the later one keeps it.
                        a[position] = comboboxItem.Name;
                        // The count rises once per box with a nonzero choice. Example: boxes A at
                        // index 2, B at 0 and C at 2 leave a holding {0: "0position", 2: "C"}, and
                        // 2 is returned.
                        radioButtonCount++;
                    }
                }
                #endregion
            }

            // The returned count leaves out the fixed key 0 entry, so it can be smaller than
            // a.Count minus one only when two boxes chose the same index.
            return radioButtonCount;
        }
        #endregion

    }
}
