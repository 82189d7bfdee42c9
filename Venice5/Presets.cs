/*
 * Keeps an in-memory list of saved radio stations, lets the caller tune to them and step through
 * them with the Radio class, and stores the list as XML. Single FM stations can also be stored as
 * their own files. The list and the current preset number are shared static state. RLoadPresets
 * replaces the list, the add, edit, delete and move methods change it in memory, and nothing is
 * written until RSavePresets runs. The UI form is passed as a plain object and reached only by
 * reflection on its Tag, IsShowPL, PLValue, PLClear, PLAddItem and PLCenterList members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text.RegularExpressions;
using DABRadio;

namespace Venice5
{
	/// <summary>
	/// Methods for fiddling with playlists/presets
	/// </summary>
	[ComVisible(false)]
	public static class Presets
	{
		#region variables

		/// <summary>
		/// 1-based number of the list entry that matches the current station; 0 means none.
		/// </summary>
		private static int _RPreset = 0;
		/// <summary>
		/// Set by RLoadPresets; while true, RSavePresets writes nothing.
		/// </summary>
		private static bool _CustomList = false; // Use user supplied list path
		/// <summary>
		/// Holds PlayList and Lastband; RLoadPresets replaces the whole object when it reads a
		/// file.
		/// </summary>
		private static SavedData _SavedData = new SavedData();
		public static bool _skipOne = false;
		#endregion

		#region Functions

		/// <summary>
		/// Joins every run of digits before parsing, so "ab12c34" gives 1234; with no digits,
		/// int.Parse gets an empty string and throws FormatException.
		/// </summary>
		private static int Val(string value)
		{
			string sNum = string.Empty;
			MatchCollection matches = Regex.Matches(value, @"\d+");
			foreach (Match match in matches)
			{
				sNum += match.ToString();
			}
			return int.Parse(sNum);
		}

		public static int RPreset
		{
			get { return _RPreset; }
			set { _RPreset = value; }
		}

		public static int RPresetCount
		{
			get { return _SavedData.PlayList.Count; }
		}

		/// <summary>
		/// Takes a 1-based preset number; returns -1 when it is past the end of the list.
		/// </summary>
		public static int PlayListFreqs(int preset)
		{
			if (preset <= _SavedData.PlayList.Count)
				return _SavedData.PlayList[preset - 1].Freq;
			else
				return -1;
		}

		public static string PlayListNames(int preset)
		{
			if (preset <= _SavedData.PlayList.Count)
				return _SavedData.PlayList[preset - 1].ServiceName;
			else
				return "";
		}

		public static void RClearPresets()
		{
			_SavedData.PlayList.Clear();
			_RPreset = 0;
		}

		/// <summary>
		/// Uses a station hash and stops at the first match, so with duplicate entries the earliest
		/// one wins. The form gets the zero-based row, or -2 when there is no match, and only when
		/// the playlist is shown with one of the two skins.
		/// </summary>
		public static void RCheckPreset(ref Object frm)
		{
			// Is the current station a Preset?
			// Update UI
			_RPreset = 0;
			for (int p = 0; p < _SavedData.PlayList.Count; p++)
			{
				if (_SavedData.PlayList[p].GetStationHash() == Radio.CurrentStation.GetStationHash())
				{
					_RPreset = p + 1;
					break;
				}
			}
			if (Radio.Active && frm != null)
			{
				bool shown = (bool)frm.GetType().InvokeMember("IsShowPL", BindingFlags.GetProperty, null, frm, null);
				string skin = (string)frm.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, frm, null);
				if (shown)
					if (skin == "radio_player.skin" || skin == "menu.skin")
						if (_RPreset > 0)
							frm.GetType().InvokeMember("PLValue", BindingFlags.SetProperty, null, frm, new object[] { RPreset - 1 });
						else
							frm.GetType().InvokeMember("PLValue", BindingFlags.SetProperty, null, frm, new object[] { -2 });
			}
		}

		public static void RPresetRecall(int preset)
		{
			// Out-of-range numbers, including 0, are ignored and leave RPreset as it was.
			if (preset > 0 && preset <= _SavedData.PlayList.Count)
			{
				Radio.RadioTuneP(_SavedData.PlayList[preset - 1]);
				RPreset = preset;
			}
		}

		/// <summary>
		/// Wraps from the last entry to the first: with 3 entries, RPreset 3 becomes 0 and then 1,
		/// and the first entry is tuned. An empty list tunes nothing.
		/// </summary>
		public static void RPresetUp()
		{
			if (RPreset == _SavedData.PlayList.Count)
				RPreset = 0;

			if (RPreset < _SavedData.PlayList.Count)
			{
				RPreset++;
				Radio.RadioTuneP(_SavedData.PlayList[RPreset - 1]);
			}
		}

		public static void RPresetDown()
		{
			// Wraps from the first entry to the last: with 3 entries, RPreset 1 becomes 4 and then
			// 3. With one entry or with RPreset 0, nothing happens.
			if (RPreset == 1 && _SavedData.PlayList.Count > 1)
				RPreset = _SavedData.PlayList.Count + 1;

			if (RPreset > 1)
			{
				RPreset--;
				Radio.RadioTuneP(_SavedData.PlayList[RPreset - 1]);
			}
		}

		public static RadioBand RLoadPresets(string fileName, string cachePath, bool localMode)
		{
			string fileSpec;
			RadioBand savedBand = RadioBand.FM;
			// Clearing first means a missing or unreadable file leaves an empty list, and FM is
			// returned.
			RClearPresets();
			if (!localMode)
			{
				fileSpec = "DABRadio.ini";
				_CustomList = false;
			}
			else
			{
				if (fileName == "")
				{
					fileSpec = "DABRadioLocal.ini";
					_CustomList = false;
				}
				else
				{
					// A user supplied name is used as given and is not prefixed with cachePath.
					fileSpec = fileName;
					_CustomList = true;
				}
			}
			if (!_CustomList)
				fileSpec = cachePath + fileSpec;

			if (fileSpec != "" && File.Exists(fileSpec))
			{
				using (TextReader reader = new StreamReader(fileSpec))
				{
					try
					{
						var serializer = new XmlSerializer(typeof(SavedData));
						// If Deserialize throws, the assignment never happens, so the cleared list
						// stays in place and the error is only logged.
						_SavedData = (SavedData)serializer.Deserialize(reader);
						savedBand = _SavedData.Lastband;
					}
					catch
					{
						Radio.DoLog("Error De-serializing SavedData");
					}
					finally
					{
						reader.Close();
					}
				}
			}
			return savedBand;
		}

		/// <summary>
		/// Always writes one of the two standard names under cachePath, never a user supplied list
		/// path, and overwrites the file. A loaded user supplied list is not written at all.
		/// </summary>
		public static void RSavePresets(string fileName, string cachePath, bool localMode)
		{
			string fileSpec;
			// Lastband is updated in memory even when the custom-list check below returns without
			// writing.
			_SavedData.Lastband = Radio.CurrentBand;
			if (!localMode)
				fileSpec = "DABRadio.ini";
			else
				fileSpec = "DABRadioLocal.ini";
			fileSpec = cachePath + fileSpec;
			if (_CustomList)
				return;
			using (TextWriter writer = new StreamWriter(fileSpec, false))
			{
				try
				{
					var serializer = new XmlSerializer(typeof(SavedData));
					serializer.Serialize(writer, _SavedData);
				}
				catch
				{
					// Serialization errors are logged and not rethrown.
					Radio.DoLog("Error Serializing SavedData");
				}
				finally
				{
					writer.Close();
				}
			}
		}

		public static void RUpdateList(ref Object frm)
		{
			if (frm == null) return;
			string skin = (string)frm.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, frm, null);
			bool shown = (bool)frm.GetType().InvokeMember("IsShowPL", BindingFlags.GetProperty, null, frm, null);
			// Unlike RCheckPreset, this only runs for radio_player.skin.
			if (!shown || skin != "radio_player.skin") return;

			// As in RCheckPreset, _RPreset ends as the 1-based number of the matching row, or 0.
			_RPreset = 0;
			frm.GetType().InvokeMember("PLClear", BindingFlags.InvokeMethod, null, frm, null);
			// Rebuilds every row. FM rows read "n. Frequency - ServiceName", or "n. Frequency"
			// when the name is empty; other bands read "n. ServiceName - Genre". The loop has no
			// break, so with duplicate matches the last one sets _RPreset.
			for (int t = 0; t < _SavedData.PlayList.Count; t++)
			{
				string result;
				if (_SavedData.PlayList[t].Band == DABRadio.RadioBand.FM)
				{
					if (_SavedData.PlayList[t].ServiceName != "")
					{
						result = (t + 1).ToString() + ". " + _SavedData.PlayList[t].Frequency + " - " + _SavedData.PlayList[t].ServiceName;
					}
					else
						result = (t + 1).ToString() + ". " + _SavedData.PlayList[t].Frequency;
				}
				else
				{
					result = (t + 1).ToString() + ". " + _SavedData.PlayList[t].ServiceName + " - " + _SavedData.PlayList[t].Genre;
				}

				frm.GetType().InvokeMember("PLAddItem", BindingFlags.InvokeMethod, null, frm, new object[] { result });
				if (_SavedData.PlayList[t].GetStationHash() == Radio.CurrentStation.GetStationHash())
					_RPreset = t + 1;
			}
			frm.GetType().InvokeMember("PLCenterList", BindingFlags.InvokeMethod, null, frm, null);
		}

		/// <summary>
		/// Adds one row for the zero-based index t and always uses the FM format. It matches by
		/// frequency and band, not by hash, so afterwards _RPreset reflects only row t.
		/// </summary>
		public static void RListAdd(ref object frm, int t)
		{
			// Update List from Preset event
			if (frm == null) return;
			string skin = (string)frm.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, frm, null);
			bool shown = (bool)frm.GetType().InvokeMember("IsShowPL", BindingFlags.GetProperty, null, frm, null);
			if (!shown || skin != "radio_player.skin")
				return;
			_RPreset = 0;

			string result;
			if (_SavedData.PlayList[t].ServiceName != "")
			{
				result = (t + 1).ToString() + ". " + _SavedData.PlayList[t].Frequency + " - " + _SavedData.PlayList[t].ServiceName;
			}
			else
				result = (t + 1).ToString() + ". " + _SavedData.PlayList[t].Frequency;

			frm.GetType().InvokeMember("PLAddItem", BindingFlags.InvokeMethod, null, frm, new object[] { result });
			if (_SavedData.PlayList[t].Frequency == Radio.CurrentStation.Frequency && _SavedData.PlayList[t].Band == Radio.CurrentStation.Band)
				_RPreset = t + 1;
		}

		/// <summary>
		/// The new entry goes at the end with the given name and a null Text; it is saved only by
		/// RSavePresets.
		/// </summary>
		public static void RPresetAdd(Station station, string text)
		{
			Station tmp = station.Clone();
			tmp.ServiceName = text;
			tmp.Text = null;
			_SavedData.PlayList.Add(tmp.Clone());
		}

		/// <summary>
		/// PLValue is a zero-based row; negative values, such as the -2 that RCheckPreset sets for
		/// no match, change nothing.
		/// </summary>
		public static void RPresetEdit(string text, int PLValue)
		{
			// Modify Preset name
			if (PLValue >= 0)
				_SavedData.PlayList[PLValue].ServiceName = text;
		}

		public static void RPresetDelete(ref Object frm)
		{
			// Delete Stn if invoked from context menu
			string skin = (string)frm.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, frm, null);
			if (skin == "radio_player.skin")
			{
				// The form's selected row is zero-based, matching the list index removed.
				int PLValue = (int)frm.GetType().InvokeMember("PLValue", BindingFlags.GetProperty, null, frm, null);
				_SavedData.PlayList.RemoveAt(PLValue);
			}

		}

		/// <summary>
		/// Returns a new empty Station when the file is missing or cannot be read.
		/// </summary>
		public static Station RLoadFMPreset(string name, string configPath)
		{
			Station savedFM = new Station();
			if (File.Exists(configPath + "FMPresets\\" + name + ".dab"))
			{
				using (TextReader reader = new StreamReader(configPath + "FMPresets\\" + name + ".dab"))
				{
					try
					{
						var serializer = new XmlSerializer(typeof(Station));
						savedFM = (Station)serializer.Deserialize(reader);
					}
					catch
					{
						Radio.DoLog("Error De-serializing SavedData");
					}
					finally
					{
						reader.Close();
					}
				}
			}
			return savedFM;
		}

		public static void RSaveFMPreset(string name, string configPath, Station currentStation)
		{
			if (!Directory.Exists(configPath + "FMPresets"))
			{
				Directory.CreateDirectory(configPath + "FMPresets");
			}
			// Overwrites any existing file with the same name.
			using (TextWriter writer = new StreamWriter(configPath + "FMPresets\\" + name + ".dab", false))
			{
				try
				{
					var serializer = new XmlSerializer(typeof(Station));
					serializer.Serialize(writer, currentStation);
				}
				catch
				{
					Radio.DoLog("Error Serializing SavedData");
				}
				finally
				{
					writer.Close();
				}
			}
		}

		public static void RMovePreset(ref Object frm, bool up)
		{
			if (frm == null) return;
			string skin = (string)frm.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, frm, null);
			bool shown = (bool)frm.GetType().InvokeMember("IsShowPL", BindingFlags.GetProperty, null, frm, null);
			if (!shown || skin != "radio_player.skin") return;

			Station tmp;
			var PLValue = (int)frm.GetType().InvokeMember("PLValue", BindingFlags.GetProperty, null, frm, null);
			if (up) // Up
			{
				// Only works while the current station is a preset. For Up, the row must have a
				// row above it: PLValue 2 swaps rows 1 and 2.
				if (_RPreset != 0 && PLValue > 0 && PLValue < _SavedData.PlayList.Count)
				{
					tmp = _SavedData.PlayList[PLValue - 1];
					_SavedData.PlayList[PLValue - 1] = _SavedData.PlayList[PLValue];
					_SavedData.PlayList[PLValue] = tmp;
					RUpdateList(ref frm);
				}
			}
			else // Down
			{
				// For Down, the row must have a row below it: with 4 entries, PLValue 3 does
				// nothing.
				if (_RPreset != 0 && PLValue >= 0 && PLValue < _SavedData.PlayList.Count - 1)
				{
					tmp = _SavedData.PlayList[PLValue];
					_SavedData.PlayList[PLValue] = _SavedData.PlayList[PLValue + 1];
					_SavedData.PlayList[PLValue + 1] = tmp;
					// RUpdateList redraws the rows and sets _RPreset again after the swap.
					RUpdateList(ref frm);
				}
			}
		}

		#endregion
	}
}
