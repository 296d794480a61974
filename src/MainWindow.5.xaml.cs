/*
 * Prepares the window's mapping screen for a car code and a radio code given as numeric strings.
 * It first sets the wait cursor, the headers, the send button and the three tab-style buttons.
 * Then it downloads a JSON mapping table and fills sixteen buttons and thirty-two combo boxes from
 * its car list, adding the radio's functions as combo choices. Finally it builds two index-aligned
 * arrays from the car and radio lists and passes them to one of two table views. The method reads
 * the window fields globalWebPage, AppLanguage, radiomake1, radiomake2, themeColor and SwiCpx.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Web.Script.Serialization;
using System.IO.Ports;
using System.Management;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using SwiProLib;
using System.Web;
using System.Windows.Resources;
using Microsoft.CSharp.RuntimeBinder;
using System.Windows.Media.Effects;

 

namespace ControlPro {
	/// <summary>
	/// Logica di interazione per MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
	
		/// <summary>
		/// Convert.ToInt32 throws on non-numeric car or radio text, so callers must pass digit
		/// strings such as "12".
		/// </summary>
		private void MappingScreenTrigger4(string car, string radio) {
			#region User Experience: bg color for mouse cursor
			this.Cursor = Cursors.Wait;
			#endregion
			
			ShowMappingHeaders(radio, null);
						
			// Opacity 0 hides the send button while keeping its layout space; it is shown only
			// while SwiCpx reports a connection.
			if(!SwiCpx.isConnected()) {
				SendToCPButton.IsEnabled = false;
                SendToCPButton.Opacity = 0.0;
			}
			
			if(SwiCpx.isConnected()) {
				SendToCPButton.IsEnabled = true;
				SendToCPButton.Opacity = 1.0;
			}
			
			button12.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line.png");
			button12.IsEnabled = true;
			button12.Opacity = 1.0;
			
			// Of the three buttons, only button13 gets the hover image, and only button14 is
			// disabled and dimmed to half opacity.
			button13.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
			button13.IsEnabled = true;
			button13.Opacity = 1.0;
			
			button14.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line.png");
			button14.IsEnabled = false;
			button14.Opacity = 0.50;
			
			Int32 carNum = Convert.ToInt32(car);
			Int32 radioNum = Convert.ToInt32(radio);
			
			// A zero code for either side stops here, before any network request, after the
			// headers and buttons are already updated.
			if(carNum == 0 || radioNum == 0) return;
			
			// These start empty, so if the availability check fails, the code after the download
			// block still runs with zero entries.
			ArrayList carList = new ArrayList();
			ArrayList radioList = new ArrayList();
			
			// The availability check uses the URL without the radio make; the download itself adds
			// radiomake1 as the radio parameter.
			if(CheckForInternetConnection(globalWebPage + "mappingtable" + "&cardipset=" + car +
				"&radiodipset=" + radio + "&language=" + AppLanguage)) {
				
				string text;
				using (WebClient client = new WebClient())
        			text = client.DownloadString(globalWebPage + "mappingtable" + "&cardipset=" + car +
        				"&radiodipset=" + radio + "&radio=" + radiomake1 + "&language=" + AppLanguage);
        		
	    		JavaScriptSerializer serializer = new JavaScriptSerializer();
	    		var stuff = serializer.Deserialize<Dictionary<string, object>>(text);
	    		
	    		// JavaScriptSerializer turns JSON arrays into ArrayList, so the dynamic lookups
	    		// convert directly; a missing "mapping" key throws instead of yielding null.
	    		carList = ((dynamic)stuff["mapping"])["car"];
	    		radioList = ((dynamic)stuff["mapping"])["radio"];
				
				if (carList == null || radioList == null) {
					string carStr = "", radioStr = "";
					
					// Count on a null list throws, and the catch reports it as "0"; a null car
					// list with five radio entries shows "Vehicle: 0" and "Radio: 5".
					try { carStr = carList.Count.ToString(); } catch { carStr = "0"; }
					try { radioStr = radioList.Count.ToString(); } catch { radioStr = "0"; }
					
					CustomMsg1.Show1((string)Application.Current.Resources["Warning_ErrorWithButtonMappingTable"]
						+ "\n" + (string)Application.Current.Resources["txt_Vehicle"] + ": " + carStr
						+ "\n" + (string)Application.Current.Resources["txt_Radio"] + ": " + radioStr,
	                    (string)Application.Current.Resources["txt_OK"], this);
				    #region User Experience: bg color for mouse cursor
			        this.Cursor = Cursors.Arrow;
			        #endregion
				  return;
				}
				
				// ButtonInit runs on the sixteen buttons before AddSWButtons fills them from
				// carList, in that order.
				ButtonInit(configure5Button2, configure5Button3, configure5Button4, configure5Button5,
	           	configure5Button6, configure5Button7, configure5Button8, configure5Button9,
	           	configure5Button10, configure5Button11, configure5Button12, configure5Button13,
	           	configure5Button14, configure5Button15, configure5Button16, configure5Button17);

				AddSWButtons(carList, configure5Button2, configure5Button3, configure5Button4, configure5Button5,
	           	configure5Button6, configure5Button7, configure5Button8, configure5Button9,
	           	configure5Button10, configure5Button11, configure5Button12, configure5Button13,
	           	configure5Button14, configure5Button15, configure5Button16, configure5Button17);
	           	
				// The combo boxes get carList here, and the function choices are added afterwards
				// by AddRadioFuntions.
				ComboBoxInit(carList, configure5ComboBox1, configure5ComboBox2, configure5ComboBox3, configure5ComboBox4,
	           	configure5ComboBox5, configure5ComboBox6, configure5ComboBox7, configure5ComboBox8,
	           	configure5ComboBox9, configure5ComboBox10, configure5ComboBox11, configure5ComboBox12,
	           	configure5ComboBox13, configure5ComboBox14, configure5ComboBox15, configure5ComboBox16,
	           	configure5ComboBox17, configure5ComboBox18, configure5ComboBox19, configure5ComboBox20,
	           	configure5ComboBox21, configure5ComboBox22, configure5ComboBox23, configure5ComboBox24,
	           	configure5ComboBox25, configure5ComboBox26, configure5ComboBox27, configure5ComboBox28,
	           	configure5ComboBox29, configure5ComboBox30, configure5ComboBox31, configure5ComboBox32);
	           	
	           	List<string> string_list = new List<string>();
	           	string functions = null;
	           	
			    // This second request uses radiomake2 rather than radiomake1. If it is skipped,
			    // string_list stays empty for AddRadioFuntions.
			    if(CheckForInternetConnection(globalWebPage + "radiofunctions" + "&radiodipset=" + radio + "&language=" + AppLanguage)) {
				
				string testing;
				using (WebClient client2 = new WebClient())
        			testing = client2.DownloadString(globalWebPage + "radiofunctions" + "&radiodipset=" + radio +
        				"&radio=" + radiomake2 + "&language=" + AppLanguage);
        		
        		if (testing != null){
		    		JavaScriptSerializer serializer2 = new JavaScriptSerializer();
		    		var stuff2 = serializer2.Deserialize<Dictionary<string, object>>(testing);
	    		
		    		ArrayList radio_functions = (dynamic)stuff2["radio functions"];
		    		// The "None" entry is inserted only on the first pass, so an empty function
		    		// array gives an empty list rather than just "None".
		    		for(int b = 0; b < radio_functions.Count; b++)
					{
						if(b==0) {
							string_list.Add((string)Application.Current.Resources["txt_None"]);
						}
						// Entries starting with "1" are dropped, so ["1x", "Vol+", "Mute"] becomes
						// [None, Vol+, Mute].
						if(radio_functions[b] != null && radio_functions[b].ToString().Substring(0,1) != "1")
						{
							functions = radio_functions[b].ToString();
							string_list.Add(functions);
						}
				      }
				 }
				}
				    	
		    	AddRadioFuntions(carList, string_list, configure5ComboBox1, configure5ComboBox2, configure5ComboBox3, configure5ComboBox4,
	           	configure5ComboBox5, configure5ComboBox6, configure5ComboBox7, configure5ComboBox8,
	           	configure5ComboBox9, configure5ComboBox10, configure5ComboBox11, configure5ComboBox12,
	           	configure5ComboBox13, configure5ComboBox14, configure5ComboBox15, configure5ComboBox16,
	           	configure5ComboBox17, configure5ComboBox18, configure5ComboBox19, configure5ComboBox20,
	           	configure5ComboBox21, configure5ComboBox22, configure5ComboBox23, configure5ComboBox24,
	           	configure5ComboBox25, configure5ComboBox26, configure5ComboBox27, configure5ComboBox28,
	           	configure5ComboBox29, configure5ComboBox30, configure5ComboBox31, configure5ComboBox32);
		           	      	
				// make list of comboboxes
		        ComboBoxBinder cbb1 = new ComboBoxBinder();
		        cbb1.Add(new ComboBox[] { configure5ComboBox1, configure5ComboBox2, configure5ComboBox3, configure5ComboBox4,
		        	configure5ComboBox5, configure5ComboBox6, configure5ComboBox7, configure5ComboBox8,
		        	configure5ComboBox9, configure5ComboBox10, configure5ComboBox11, configure5ComboBox12,
		        	configure5ComboBox13, configure5ComboBox14, configure5ComboBox15, configure5ComboBox16,
		        	configure5ComboBox17, configure5ComboBox18, configure5ComboBox19, configure5ComboBox20,
		        	configure5ComboBox21, configure5ComboBox22, configure5ComboBox23, configure5ComboBox24,
		        	configure5ComboBox25, configure5ComboBox26, configure5ComboBox27, configure5ComboBox28,
		        	configure5ComboBox29, configure5ComboBox30, configure5ComboBox31, configure5ComboBox32 });
			}
				
				// Index 0 of both arrays is a placeholder ("position0" paired with "None"), so
				// real car and radio entries line up from index 1.
				ArrayList sorted = new ArrayList();
				ArrayList sorted2 = new ArrayList();
				
				sorted.Add("position0");
				sorted2.Add((string)Application.Current.Resources["txt_None"]);
				
				foreach (object str in carList)
				{
				  // The explicit cast throws InvalidCastException if the JSON list holds a
				  // non-string value such as a number.
				  string string0 = (string)str;
				  sorted.Add(string0);
				}
				
				foreach (object str in radioList)
				{
				  string string0 = (string)str;
				  sorted2.Add(string0);
				}
				
				string[] test = (string[])sorted.ToArray(typeof(string));
				string[] test2 = (string[])sorted2.ToArray(typeof(string));
				
				// Three car and three radio entries give lengths 4 and 4 and use
				// ShowDefaultMappingTable2. Three car and two radio entries give 4 and 3 and take
				// the altered view. With no connection, both arrays hold only the placeholders.
				if(test.Length == test2.Length) {
						ShowDefaultMappingTable2(test, test2);
				} else
						ShowDefaultMappingTable2_altered(test, test2);
			#region User Experience: bg color for mouse cursor
			// The arrow cursor comes back here, or in the early return for an incomplete mapping
			// table.
			this.Cursor = Cursors.Arrow;
			#endregion
		}
	}
}
