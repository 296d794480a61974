/*
 * Builds the pair of 16-byte tables, one of function codes and one of press indexes, that give
 * each configure5 button slot its function. MappingFunc and MappingFunc2 translate in both
 * directions between the 32 combo boxes and the 16 buttons; each button owns two boxes, for press
 * index 0 and 1. RemappingToSend resolves codes through the SwiCpx USB query. RemappingTable and
 * RemappingFromWeb instead download two JSON documents from globalWebPage. In every table byte 0
 * holds a count, 0xFE marks a slot without a function, and 0xFF marks a slot past the used range.
 * CheckBtnText finds a button by its shifted label.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Collections;
using System.Linq;
using System.Windows.Threading;
using System.Management;

namespace ControlPro
{
	public partial class MainWindow : Window{

		/// <summary>
		/// Box 2k-1 gives press index "0" and box 2k gives "1" for configure5Button(k+1), so
		/// configure5ComboBox5 yields Button4's shifted Content with "0". Any other name returns
		/// null, which both table builders treat as no mapping for that slot.
		/// </summary>
		private string[] MappingFunc(string a){
			if (a == "configure5ComboBox1"){ return new[] { ShiftLeft2PositionString(configure5Button2.Content.ToString()), "0" };}
			if (a == "configure5ComboBox2"){ return new[] { ShiftLeft2PositionString(configure5Button2.Content.ToString()), "1" };}
			if (a == "configure5ComboBox3"){ return new[] { ShiftLeft2PositionString(configure5Button3.Content.ToString()), "0" };}
			if (a == "configure5ComboBox4"){ return new[] { ShiftLeft2PositionString(configure5Button3.Content.ToString()), "1" };}
			if (a == "configure5ComboBox5"){ return new[] { ShiftLeft2PositionString(configure5Button4.Content.ToString()), "0" };}
			if (a == "configure5ComboBox6"){ return new[] { ShiftLeft2PositionString(configure5Button4.Content.ToString()), "1" };}
			if (a == "configure5ComboBox7"){ return new[] { ShiftLeft2PositionString(configure5Button5.Content.ToString()), "0" };}
			if (a == "configure5ComboBox8"){ return new[] { ShiftLeft2PositionString(configure5Button5.Content.ToString()), "1" };}
			if (a == "configure5ComboBox9"){ return new[] { ShiftLeft2PositionString(configure5Button6.Content.ToString()), "0" };}
			if (a == "configure5ComboBox10"){ return new[] { ShiftLeft2PositionString(configure5Button6.Content.ToString()), "1" };}
			if (a == "configure5ComboBox11"){ return new[] { ShiftLeft2PositionString(configure5Button7.Content.ToString()), "0" };}
			if (a == "configure5ComboBox12"){ return new[] { ShiftLeft2PositionString(configure5Button7.Content.ToString()), "1" };}
			if (a == "configure5ComboBox13"){ return new[] { ShiftLeft2PositionString(configure5Button8.Content.ToString()), "0" };}
			if (a == "configure5ComboBox14"){ return new[] { ShiftLeft2PositionString(configure5Button8.Content.ToString()), "1" };}
			if (a == "configure5ComboBox15"){ return new[] { ShiftLeft2PositionString(configure5Button9.Content.ToString()), "0" };}
			if (a == "configure5ComboBox16"){ return new[] { ShiftLeft2PositionString(configure5Button9.Content.ToString()), "1" };}
			if (a == "configure5ComboBox17"){ return new[] { ShiftLeft2PositionString(configure5Button10.Content.ToString()), "0" };}
			if (a == "configure5ComboBox18"){ return new[] { ShiftLeft2PositionString(configure5Button10.Content.ToString()), "1" };}
			if (a == "configure5ComboBox19"){ return new[] { ShiftLeft2PositionString(configure5Button11.Content.ToString()), "0" };}
			if (a == "configure5ComboBox20"){ return new[] { ShiftLeft2PositionString(configure5Button11.Content.ToString()), "1" };}
			if (a == "configure5ComboBox21"){ return new[] { ShiftLeft2PositionString(configure5Button12.Content.ToString()), "0" };}
			if (a == "configure5ComboBox22"){ return new[] { ShiftLeft2PositionString(configure5Button12.Content.ToString()), "1" };}
			if (a == "configure5ComboBox23"){ return new[] { ShiftLeft2PositionString(configure5Button13.Content.ToString()), "0" };}
			if (a == "configure5ComboBox24"){ return new[] { ShiftLeft2PositionString(configure5Button13.Content.ToString()), "1" };}
			if (a == "configure5ComboBox25"){ return new[] { ShiftLeft2PositionString(configure5Button14.Content.ToString()), "0" };}
			if (a == "configure5ComboBox26"){ return new[] { ShiftLeft2PositionString(configure5Button14.Content.ToString()), "1" };}
			if (a == "configure5ComboBox27"){ return new[] { ShiftLeft2PositionString(configure5Button15.Content.ToString()), "0" };}
			if (a == "configure5ComboBox28"){ return new[] { ShiftLeft2PositionString(configure5Button15.Content.ToString()), "1" };}
			if (a == "configure5ComboBox29"){ return new[] { ShiftLeft2PositionString(configure5Button16.Content.ToString()), "0" };}
			if (a == "configure5ComboBox30"){ return new[] { ShiftLeft2PositionString(configure5Button16.Content.ToString()), "1" };}
			if (a == "configure5ComboBox31"){ return new[] { ShiftLeft2PositionString(configure5Button17.Content.ToString()), "0" };}
			if (a == "configure5ComboBox32"){ return new[] { ShiftLeft2PositionString(configure5Button17.Content.ToString()), "1" };}
			return null;
		}

		/// <summary>
		/// Inverse of MappingFunc: a button name plus press index 0 or 1 gives that button's box.
		/// An unknown name, or any b above 1, returns null.
		/// </summary>
		private ComboBox MappingFunc2(string a, byte b){
			if (a == "configure5Button2"){
				if (b == 0) return configure5ComboBox1;
				if (b == 1) return configure5ComboBox2;
			}
			if (a == "configure5Button3"){
				if (b == 0) return configure5ComboBox3;
				if (b == 1) return configure5ComboBox4;
			}
			if (a == "configure5Button4"){
				if (b == 0) return configure5ComboBox5;
				if (b == 1) return configure5ComboBox6;
			}
			if (a == "configure5Button5"){
				if (b == 0) return configure5ComboBox7;
				if (b == 1) return configure5ComboBox8;
			}
			if (a == "configure5Button6"){
				if (b == 0) return configure5ComboBox9;
				if (b == 1) return configure5ComboBox10;
			}
			if (a == "configure5Button7"){
				if (b == 0) return configure5ComboBox11;
				if (b == 1) return configure5ComboBox12;
			}
			if (a == "configure5Button8"){
				if (b == 0) return configure5ComboBox13;
				if (b == 1) return configure5ComboBox14;
			}
			if (a == "configure5Button9"){
				if (b == 0) return configure5ComboBox15;
				if (b == 1) return configure5ComboBox16;
			}
			if (a == "configure5Button10"){
				if (b == 0) return configure5ComboBox17;
				if (b == 1) return configure5ComboBox18;
			}
			if (a == "configure5Button11"){
				if (b == 0) return configure5ComboBox19;
				if (b == 1) return configure5ComboBox20;
			}
			if (a == "configure5Button12"){
				if (b == 0) return configure5ComboBox21;
				if (b == 1) return configure5ComboBox22;
			}
			if (a == "configure5Button13"){
				if (b == 0) return configure5ComboBox23;
				if (b == 1) return configure5ComboBox24;
			}
			if (a == "configure5Button14"){
				if (b == 0) return configure5ComboBox25;
				if (b == 1) return configure5ComboBox26;
			}
			if (a == "configure5Button15"){
				if (b == 0) return configure5ComboBox27;
				if (b == 1) return configure5ComboBox28;
			}
			if (a == "configure5Button16"){
				if (b == 0) return configure5ComboBox29;
				if (b == 1) return configure5ComboBox30;
			}
			if (a == "configure5Button17"){
				if (b == 0) return configure5ComboBox31;
				if (b == 1) return configure5ComboBox32;
			}
			return null;
		}
    	/// <summary>
    	/// Fills slots 1–15 from comboboxDict, keyed by slot number with the combo box name as
    	/// value. Each button label is resolved to the code the connected device reports for it.
    	/// </summary>
    	private void RemappingToSend(SortedDictionary<int, string> comboboxDict, ref byte[] functionTable, ref byte[] pressTable){

			//reinitialize the table to ensure its fresh
			functionTable = new byte[16];
			pressTable = new byte[16];


			int buttonCounter = 0;
			int comboboxCount = configure5ComboBox1.Items.Count; //we need to know how many items are in a combobox to determine
																//how many buttons exist

			byte[] bCarSupOeSwc = new byte[31];
			byte[] bCarOeSwc = new byte[31];

			SwiCpx.StartBackgroundWorkerThread();
			SwiCpx.USB_getAvailableOeSwc(ref bCarSupOeSwc, ref bCarOeSwc);


			//Buttons
			if ((configure5Button2.Content != null) && (configure5ComboBox1.Items.Count >= 3)){

				for (int i = 1; i < 16; i++) //start at one, because byte[0] is for the count of the table
				{
					if (i < comboboxCount){

						//Check if Button has a Function attached to it
						if (comboboxDict.ContainsKey(i)){
							string currentButtonName = comboboxDict[i];
							var table = MappingFunc(currentButtonName);
							if (table != null){

								//Search the button Function exists
								var index = Array.FindIndex(OeSwcStrings, x => x == table[0]);
								// The label's position in OeSwcStrings plus one is the code
								// searched for. A label at position 3 looks for 4 in bCarSupOeSwc;
								// found at position 7, the slot gets bCarOeSwc[7].
								if (index != -1){

									//Search the function code in the car
									var index2 = Array.FindIndex(bCarSupOeSwc, x => x == (byte)index + 1);//skip the first array element with 1, because the index is already -1
									if (index2 != -1){
										byte mappedFunc = bCarOeSwc[index2];

										// If any of the three lookups fails, the slot keeps 0 from
										// the fresh array rather than 0xFE.
										functionTable[i] = mappedFunc;
										pressTable[i] = Convert.ToByte(table[1]);
										buttonCounter++;
									}
								}
							}
						}
						else{
							// A slot with no entry in comboboxDict is marked 0xFE.
							functionTable[i] = 0xFE;
							pressTable[i] = 0xFE;
						}
					}
					else if (i >= comboboxCount && i < 16){
						// Slots at or beyond the item count of the first combo box are marked
						// 0xFF.
						functionTable[i] = 0xff;
						pressTable[i] = 0xff;
					}
					else{
						break;
					}
				}
				// Byte 0 counts every slot below the item count, whether or not it got a function:
				// 5 items give slots 1–4 and a count of 4.
				functionTable[0] = Convert.ToByte(comboboxCount - 1);
				pressTable[0] = Convert.ToByte(comboboxCount - 1);
			}
		}

		/// <summary>
		/// Builds the tables from the server's car-to-radio mapping for the given car and radio
		/// values. The tables are replaced only after the connection check, so an early return
		/// leaves the caller's arrays in place.
		/// </summary>
		private void RemappingTable(SortedDictionary<int, string> comboboxDict, string car, string radio, ref byte[] functionTable, ref byte[] pressTable){
			// A failure below gives the caller back the tables it passed in.
			byte[] givenFunctionTable = functionTable, givenPressTable = pressTable;
			try{

				if (!CheckForInternetConnection(globalWebPage + "onlinesupport")) return;

				functionTable = new byte[16];
				pressTable = new byte[16];

				//get dipfile from radio
				string radioFunctionJson;

				// The radio document's "radio functions" array lists function names, and a name's
				// position gives its code.
				using (WebClient w = new WebClient())
					radioFunctionJson = w.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + radio + "&language=&radio=" + radiomake2 + "&language=" + AppLanguage);

				JavaScriptSerializer serializer = new JavaScriptSerializer();
				Dictionary<string, dynamic> data1 = serializer.Deserialize<Dictionary<string, dynamic>>(radioFunctionJson);

				ArrayList arrayRadioFunction = (ArrayList)(data1["radio functions"]);


				string mappingTableJson;
				// The "mapping" object holds parallel "car" and "radio" arrays: entry n of "car"
				// is a button label and entry n of "radio" is the radio function paired with it.
				using (WebClient w = new WebClient())
					mappingTableJson = w.DownloadString(globalWebPage + "mappingtable&cardipset=" + car + "&radiodipset=" + radio + "&radio=" + radiomake1 + "&language=" + AppLanguage);


				serializer = new JavaScriptSerializer();
				Dictionary<string, dynamic> data2 = serializer.Deserialize<Dictionary<string, dynamic>>(mappingTableJson);

				ArrayList tArrayCar = (ArrayList)(data2["mapping"])["car"];
				ArrayList tArrayRadio = (ArrayList)(data2["mapping"])["radio"];


				// ToArray(typeof(string)) throws if any element is not a string. That exception,
				// like any other in this block, lands in the catch below.
				string[] arrCarMap = (string[]) tArrayCar.ToArray(typeof (string));
				string[] mappedRadioFuncs = (string[]) tArrayRadio.ToArray(typeof (string));
				string[] arrRadioFunctions = (string[]) arrayRadioFunction.ToArray(typeof (string));

				int mappedIndex = 0;
				int comboboxCount = configure5ComboBox1.Items.Count; //we need to know how many items are in a combobox to determine

				for (int i = 1; i < 16; i++){
					//start at one, because byte[0] is for the count of the table
					if (i < comboboxCount){
						if (comboboxDict.ContainsKey(i)){
							string currentButtonName = comboboxDict[i];
							var table = MappingFunc(currentButtonName);
							// A button missing from the car list is left unassigned.
							if (table != null && arrCarMap.Contains(table[0])){

								var index = 0;
								//compare number index for index with car button array
								if (arrCarMap.Contains(table[0])){
									index = Array.FindIndex(arrCarMap, x => x == table[0]);
								}

								//compare extracted function name from index with function array
								int mapIndex;
								// A radio entry is either a function name or a 1-based number.
								// With radio functions ["W","X"], entry "X" gives mapIndex 1 and
								// code 2, while entry "3" is not a name, so it gives 3-1=2 and
								// code 3.
								if (arrRadioFunctions.Contains(mappedRadioFuncs[index])){ //compare number index for index with radio function array
									mapIndex = Array.FindIndex(arrRadioFunctions, x => x == mappedRadioFuncs[index]);
								}
								else{
									// A non-numeric entry that is also absent from the function
									// list makes Convert.ToInt32 throw, so the whole call falls
									// back to the given tables.
									mapIndex = Convert.ToInt32(mappedRadioFuncs[index]) - 1;
								}

								functionTable[i] = Convert.ToByte(mapIndex + 1); //skipping the zero, so index correct -> 1
								pressTable[i] = Convert.ToByte(table[1]);
								// The loop runs upward, so this ends as the highest slot that
								// received a function.
								mappedIndex = i;
							}
							else{
								functionTable[i] = 0xFE;
								pressTable[i] = 0xFE;
							}
						}
						else{
							functionTable[i] = 0xFE;
							pressTable[i] = 0xFE;
						}
					}
					else if (i >= comboboxCount && i < 16){
						functionTable[i] = 0xff;
						pressTable[i] = 0xff;
					}
					else{
						break;
					}
				}
				// Unlike RemappingToSend, byte 0 is the highest mapped slot and not the item
				// count. With slots 2 and 6 mapped it is 6; with none mapped it is 0.
				functionTable[0] = Convert.ToByte(mappedIndex);
				pressTable[0] = Convert.ToByte(mappedIndex);
			}
			catch (Exception){
				// Any failure restores the arrays the caller passed in and then shows the mapping
				// warning.
				functionTable = givenFunctionTable;
				pressTable = givenPressTable;
				CustomMsg1.Show1((string)Application.Current.Resources["Warning_ErrorWithButtonMappingTable"],
				(string)Application.Current.Resources["txt_OK"], this);
			}
		}


		///<summary>This function maps the current button config from car and radio with the values of the devicedip file.</summary>
		private void RemappingFromWeb(string dipCar, string dipRadio, ref byte[] table1, ref byte[] table2){

			// Fills each slot from the position of a mapped radio function in the radio list, with
			// press index 0. The car list is only checked for presence. Download and parse
			// failures are not caught here, so they reach the caller. The early returns leave the
			// caller's tables untouched, because they are replaced only after both lists are
			// known.
			if (!CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + dipRadio + "&language=" + AppLanguage)) return;

			//get dipfile from radio
			string radioFunctionJson;

			using (WebClient w = new WebClient())
				radioFunctionJson = w.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage);

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			Dictionary<string, dynamic> data1 = serializer.Deserialize<Dictionary<string, dynamic>>(radioFunctionJson);

			ArrayList arrayRadioFunction = (ArrayList)(data1["radio functions"]);


			string mappingTableJson;
			using (WebClient w = new WebClient())
				mappingTableJson = w.DownloadString(globalWebPage + "mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage);


			serializer = new JavaScriptSerializer();
			Dictionary<string, dynamic> data2 = serializer.Deserialize<Dictionary<string, dynamic>>(mappingTableJson);

			ArrayList tArrayCar = (ArrayList)(data2["mapping"])["car"];
			ArrayList tArray2 = (ArrayList)(data2["mapping"])["radio"];


			string[] arrCarMap;

			// If either mapping array is missing, the method warns, logs the car and radio values,
			// and returns before the tables are replaced.
			if (tArrayCar == null || tArray2 == null)
			{
				CustomMsg1.Show1((string)Application.Current.Resources["Warning_ErrorWithButtonMappingTable"],
(string)Application.Current.Resources["txt_OK"], this);
				WriteToLog("no data found for config to load swmapping - mapping.php?cardipset=" + dipCar + "&radiodip " + dipRadio);
				return;
			}
			else
			{
				arrCarMap = (string[])tArrayCar.ToArray(typeof(string));
			}


			string[] mappedRadioFunc = (string[]) tArray2.ToArray(typeof (string));
			string[] arrRadioFunction = (string[]) arrayRadioFunction.ToArray(typeof (string));

			int mappedIndex = 0;

			table1 = new byte[16];
			table2 = new byte[16];

			// Every slot starts as 0xFE, so only the positions filled by the loop below carry a
			// code.
			for (int i = 0; i < 16; i++){
				table1[i] = 0xFE;
				table2[i] = 0xFE;
			}

			foreach (var mappedOeSwc in mappedRadioFunc){
				string rFunc = mappedOeSwc;

				if (arrRadioFunction.Contains(rFunc)){
					if (rFunc != null){
						var index = Array.FindIndex(arrRadioFunction, x => x == rFunc);
						// Each radio function goes into the slot of its own 1-based position, so
						// position 4 fills slot 5 with code 5 and press 0; a function at position
						// 15 or beyond has no slot in the 16-byte tables and is left out.
						mappedIndex = index + 1; //skipping the zero

						if (mappedIndex < table1.Length){
							table1[mappedIndex] = Convert.ToByte(mappedIndex);
							table2[mappedIndex] = 0x00;
						}
					}
				}

			}

			int mapIndex = 0;
			// Scans from slot 15 down to slot 1 for the highest slot that got a code.
			for (int i = 15; i > 0; i--){
				if (table1[i] != 0xFE){ //search for first value != 0xfe from the end of the list
					mapIndex = i;
					break;
				}
			}
			// Mapped positions 0 and 2 fill slots 1 and 3, so byte 0 becomes 3, slots 4–15 become
			// 0xFF, and slot 2 keeps 0xFE. With nothing mapped, all 16 bytes, byte 0 included,
			// stay 0xFE.
			if(mapIndex != 0){
				table1[0] = Convert.ToByte(mapIndex);
				table2[0] = Convert.ToByte(mapIndex);
				for (int i = 0; i < 16; i++)
				{
					if (i > mapIndex)
					{
						table1[i] = 0xff;
						table2[i] = 0xff;
					}
				}
			}
		}

		/// <summary>
		/// Returns the Name of the last button whose shifted Content equals a, or null if none
		/// matches. Each button needs non-null Content, since ToString is called on it.
		/// </summary>
		private string CheckBtnText(string a, params Button[] buttons){
			string str = null;
			foreach (Button b in buttons){
				if (ShiftLeft2PositionString(b.Content.ToString()) == a){
					str = b.Name;
				}
			}
			return str;
		}

	}

}
