/*
 * Keeps radio presets in memory as two parallel lists, frequency strings and names, plus a 1-based
 * current preset number where 0 means none. RLoadPresets fills the lists from a text file. Its
 * first line holds the last tuned frequency, optionally followed by FM and AM frequencies split by
 * '|', and every later line is "freq,name". RSavePresets writes the same layout back. The recall
 * and step methods tune through Radio.RadioTune and keep the current preset number in step.
 * Methods that take a form object reach it only through reflection on named members, and its list
 * rows follow list indexes, with PLValue being 0-based. Single FM frequencies are stored
 * separately, one per .fm file.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;


namespace HDRadio
{
    public static class Presets
    {
        /// <summary>
        /// Frequencies are kept as the text that was read or added. Index t pairs with
        /// _PlayListNames[t], and every add, remove or swap in this class touches both lists so
        /// their lengths stay equal.
        /// </summary>
        static List<string> _PlayListFreqs = new List<string>();
        static List<string> _PlayListNames = new List<string>();

        /// <summary>
        /// The 1-based number of the preset that matches the current frequency, or 0 when none
        /// matches.
        /// </summary>
        static int _RPreset = 0;
        /// <summary>
        /// Set by RLoadPresets when a caller-named file is loaded. RSavePresets returns without
        /// writing while it is true.
        /// </summary>
        static bool _CustomList = false;

        /// <summary>
        /// Joins every run of digits into one number, so "101.1" becomes "101"+"1" = 1011 and
        /// "98.50 MHz" becomes 9850. Text with no digits leaves an empty string, and int.Parse then
        /// throws FormatException. A digit run too large for an int throws OverflowException.
        /// </summary>
        static int Val(String value)
        {
            string newval = string.Empty;
            MatchCollection matches = Regex.Matches(value, @"\d+");
            foreach (Match m in matches)
            {
                newval += m.ToString();
            }
            return int.Parse(newval); 
        }

        public static int RPreset
        {
            get { return _RPreset; }
            set { _RPreset = value; }
        }

        public static int RPresetCount
        {
            get { return _PlayListFreqs.Count; }
        }

        /// <summary>
        /// The preset is 1-based. Only the upper bound is checked, against the names list, which
        /// has the same length as the frequency list; callers must pass at least 1.
        /// </summary>
        public static string PlayListFreqs(int preset)
        {
            return preset > _PlayListNames.Count ? "" : _PlayListFreqs[preset - 1];
        }

        public static string PlayListNames(int preset)
        {
            return preset > _PlayListNames.Count ? "" : _PlayListNames[preset - 1];
        }

        public static void RClearPresets()
        {
            _PlayListFreqs.Clear();
            _PlayListNames.Clear();
            _RPreset = 0;
        }

        /// <summary>
        /// Searches the preset list for current frequency.
        /// </summary>

        public static void RCheckPreset(ref object frm)
        {
            // Starts at 0 so that a frequency with no matching preset leaves no preset selected.
            // With duplicate frequencies, the first entry wins because of the break.
            _RPreset = 0;

            for (int t = 0; t < _PlayListFreqs.Count; t++)
            {
                // Compares through Val, so the stored text only has to carry the same digits as
                // CurrentFreq, with any punctuation ignored.
                if (Val(_PlayListFreqs[t]) == Radio.CurrentFreq)
                {
                    _RPreset = t + 1;
                    break;
                }
            }


            // The form is reached by reflection and must expose IsShowPL and PLValue. A
            // missing member throws MissingMethodException.
            if (Radio.Active && frm != null)
            {
                bool shown = (bool)frm.GetType().InvokeMember("IsShowPL",
                   System.Reflection.BindingFlags.GetProperty, null, frm, null);

                if (shown)
                {
                    if (_RPreset > 0)
                    {
                        // The form's list is 0-based, so preset n selects row n-1.
                        frm.GetType().InvokeMember("PLValue",
                           System.Reflection.BindingFlags.SetProperty, null, frm, new object[] { RPreset - 1 });
                    }
                    else
                    {
                        frm.GetType().InvokeMember("PLValue",
                           System.Reflection.BindingFlags.SetProperty, null, frm, new object[] { -2 });
                    }
                }
            }
        }

        /// <summary>
        /// Recalls a preset.
        /// </summary>
        /// <param name="preset">Number of the preset to recall.</param>

        public static void RPresetRecall(int preset)
        {
            // Bounds are 1-based. Numbers out of range do nothing and leave RPreset unchanged.
            if (preset > 0 && preset <= _PlayListFreqs.Count)
            {
                int freq = 0;
                // Unlike Val, TryParse needs plain integer text. On failure freq stays 0 and
                // RadioTune is still called with 0.
                int.TryParse(_PlayListFreqs[preset - 1], out freq);
                Radio.RadioTune(freq);
                RPreset = preset;
            }
        }

        /// <summary>
        /// Recalls next preset.
        /// </summary>
        public static void RPresetUp()
        {
            // Wraps around: from the last preset it resets to 0, so the increment lands on 1. For
            // example, with 3 presets, 3 -> 0 -> 1. With an empty list, 0 == 0 resets to 0, the
            // next test fails, and nothing is tuned.
            if (RPreset == _PlayListFreqs.Count)
            {
                RPreset = 0;
            }
            if (RPreset < _PlayListFreqs.Count)
            {
                RPreset++;

                int freq = 0;
                int.TryParse(_PlayListFreqs[RPreset - 1], out freq);
                Radio.RadioTune(freq);
            }
        }

        /// <summary>
        /// Recalls previous preset.
        /// </summary>
        public static void RPresetDown()
        {

            // Wraps around: from preset 1 it jumps to Count+1, so the decrement lands on Count.
            // For example, with 3 presets, 1 -> 4 -> 3. With a single preset, or with RPreset at
            // 0, nothing is tuned.
            if (RPreset == 1 && _PlayListFreqs.Count > 1)
            {
                RPreset = _PlayListFreqs.Count + 1;
            }
            if (RPreset > 1)
            {
                RPreset--;

                int freq = 0;
                int.TryParse(_PlayListFreqs[RPreset - 1], out freq);
                Radio.RadioTune(freq);
            }
        }

        /// <summary>
        /// Loads the RR radio to RR presets.
        /// </summary>
        /// <param name="fileName">The name of the preset list to load, requires localMode.</param>
        /// <param name="cachePath">RRCachePath path on the device.</param>
        /// <param name="localMode">localmode if true.</param>
        /// <returns>Last tuned frequency.</returns>

        public static int RLoadPresets(string fileName, string cachePath, bool localMode)
        {
            string filePath;
            int lastTuned = 0;
            string strLine;
            string[] strArr;

            // The lists are cleared before the file check, so a missing or unreadable file leaves
            // no presets and returns 0.
            RClearPresets();

            // Not local uses Radio.ini. Local with an empty name uses RadioLocal.ini. Any other
            // name is used as given and is not prefixed with cachePath.
            if (!localMode)
            {
                filePath = "Radio.ini";
                _CustomList = false;
            }
            else if (fileName == "")
            {
                filePath = "RadioLocal.ini";
                _CustomList = false;
            }
            else
            {
                filePath = fileName;
                _CustomList = true;
            }
            if (!_CustomList)
            {
                filePath = cachePath + filePath;
            }

            if (filePath != "" && File.Exists(filePath))
            {
                try
                {
                    using (StreamReader fileReader = File.OpenText(filePath))
                    {
                        if (!fileReader.EndOfStream)
                        {
                            strLine = fileReader.ReadLine();
                            // check for last tuned frequency
                            if (strLine.Contains("|"))
                            {
                                // A header with fewer than three fields throws inside the try.
                                // Values assigned before the throw are kept, and no preset lines
                                // are read.
                                strArr = strLine.Split('|');
                                lastTuned = Val(strArr[0]);
                                Radio.LastFMFreq = Val(strArr[1]);
                                Radio.LastAMFreq = Val(strArr[2]);
                            }
                            else
                            {
                                lastTuned = Val(strLine);
                            }
                        }
                        while (!fileReader.EndOfStream)
                        {
                            strLine = fileReader.ReadLine();
                            // Lines without a comma are skipped. Only the first two fields are
                            // kept, so "10110,Station" gives the frequency "10110" and the name
                            // "Station".
                            if (strLine.Contains(","))
                            {
                                strArr = strLine.Split(',');
                                _PlayListFreqs.Add(strArr[0]);
                                _PlayListNames.Add(strArr[1]);
                            }
                        }
                        fileReader.Close();
                    }
                }
                catch
                {

                }
            }
            // Every exception during reading is swallowed. The caller gets whatever lastTuned held
            // at that point.
            return lastTuned;
        }

        /// <summary>
        /// Saves the RR radio to RR presets.
        /// </summary>
        /// <param name="fileName">The name of the preset list to load, requires localMode.</param>
        /// <param name="cachePath">RRCachePath path on the device.</param>
        /// <param name="localMode">localmode if true.</param>

        public static void RSavePresets(string fileName, string cachePath, bool localMode)
        {
            string filePath;

            // The built-in file names match RLoadPresets. A custom list has no path here because
            // it is never written.
            if (!localMode)
            {
                filePath = "Radio.ini";
            }
            else
            {
                filePath = "RadioLocal.ini";
            }

            filePath = cachePath + filePath;
            // A custom list is never written, so it cannot overwrite the built-in local list.
            if (_CustomList)
                return;

            using (StreamWriter fileWriter = new StreamWriter(filePath, false))
            {
                try
                {
                    // The current frequency goes first so that the next RLoadPresets returns it as
                    // the last tuned frequency.
                    fileWriter.WriteLine(Radio.CurrentFreq.ToString() + "|" + Radio.LastFMFreq.ToString() + "|" + Radio.LastAMFreq.ToString());

                    for (int t = 0; t < _PlayListFreqs.Count; t++)
                    {
                        fileWriter.WriteLine(_PlayListFreqs[t] + "," + _PlayListNames[t]);
                    }
                }
                finally
                {
                    fileWriter.Close();
                }
            }
        }

        /// <summary>
        /// Updates the frmRadio list view with RR Presets.
        /// </summary>

        public static void RUpdateList(ref object frm)
        {
            if (frm == null)
            {
                return;
            }

            bool shown = (bool)frm.GetType().InvokeMember("IsShowPL",
               System.Reflection.BindingFlags.GetProperty, null, frm, null);


            // Nothing is rebuilt while the list view is hidden or the radio is inactive, and
            // RPreset keeps its old value in that case.
            if (!shown || !Radio.Active)
                return;


            // RPreset is reset here and then set to the 1-based number of a matching row below.
            _RPreset = 0;
            frm.GetType().InvokeMember("PLClear",
               System.Reflection.BindingFlags.InvokeMethod, null, frm, null);

            // Rows are added in list order, so row index t always refers to list entry t.
            for (int t = 0; t < _PlayListFreqs.Count; t++)
            {
                string text = "";
                if (_PlayListNames[t] != "")
                {
                    // Frequencies whose digit value is above Radio.AM_U_FREQ show that value
                    // divided by 100 with one decimal, so "10110" gives "3. 101.1 - Name". All
                    // others show the stored text unchanged. An empty name drops the " - name"
                    // part.
                    text = (t + 1) + ". " + (Val(_PlayListFreqs[t]) > Radio.AM_U_FREQ ? string.Format("{0:0.0}", ((decimal)Val(_PlayListFreqs[t]) / 100)) : _PlayListFreqs[t]) + " - " + _PlayListNames[t];
                }
                else
                {
                    text = (t + 1) + ". " + (Val(_PlayListFreqs[t]) > Radio.AM_U_FREQ ? string.Format("{0:0.0}", ((decimal)Val(_PlayListFreqs[t]) / 100)) : _PlayListFreqs[t]) ;
                }

                frm.GetType().InvokeMember("PLAddItem",
                  System.Reflection.BindingFlags.InvokeMethod, null, frm, new object[] { text });

                // There is no break, so with duplicate frequencies the last match wins here,
                // unlike RCheckPreset.
                if (Val(_PlayListFreqs[t]) == Radio.CurrentFreq)
                {
                    _RPreset = t + 1;
                }
            }
            frm.GetType().InvokeMember("PLCenterList",
               System.Reflection.BindingFlags.InvokeMethod, null, frm, null);
        }

        /// <summary>
        /// Appends an item to the frmRadio list view.
        /// </summary>
        /// <param name="t">Index of the item to append.</param>

        public static void RListAdd(ref object frm, int t)
        {
            if (frm == null)
            {
                return;
            }

            bool shown = (bool)frm.GetType().InvokeMember("IsShowPL",
               System.Reflection.BindingFlags.GetProperty, null, frm, null);


            if (!shown || !Radio.Active)
                return;


            // Only row t is checked, so RPreset ends as t+1 or 0. t is a 0-based list index and
            // must be within the list.
            _RPreset = 0;
            string text;
            if (_PlayListNames[t] != "")
            {
                text = (t + 1) + ". " + (Val(_PlayListFreqs[t]) > Radio.AM_U_FREQ ? string.Format("{0:0.0}", ((decimal)Val(_PlayListFreqs[t]) / 100)) : _PlayListFreqs[t]) + " - " + _PlayListNames[t];
            }
            else
            {
                text = (t + 1) + ". " + (Val(_PlayListFreqs[t]) > Radio.AM_U_FREQ ? string.Format("{0:0.0}", ((decimal)Val(_PlayListFreqs[t]) / 100)) : _PlayListFreqs[t]);
            }

            frm.GetType().InvokeMember("PLAddItem",
               System.Reflection.BindingFlags.InvokeMethod, null, frm, new object[] { text });

            if (Val(_PlayListFreqs[t]) == Radio.CurrentFreq)
            {
                _RPreset = t + 1;
            }
        }

        /// <summary>
        /// Adds the current freq to the preset list.
        /// </summary>
        /// <param name="text">Name to gice the preset.</param>
        public static void RPresetAdd(string text)
        {
            // The frequency is stored as plain integer text, which both Val and int.TryParse read.
            _PlayListFreqs.Add(Radio.CurrentFreq.ToString());
            _PlayListNames.Add(text);
        }

        /// <summary>
        /// Edits a preset on the preset list.
        /// </summary>
        /// <param name="text">Edited text to save.</param>
        /// <param name="PLValue">Index of the preset container to edit.</param>
        public static void RPresetEdit(string text, int PLValue)
        {
            // PLValue is a 0-based list index. Negative values are ignored.
            if (PLValue >= 0)
            {
                _PlayListNames[PLValue] = text;
            }
        }

        /// <summary>
        /// Deletes a RR Preset from the preset list if found.
        /// </summary>
        public static void RPresetDelete(ref object frm)
        {
            // The form must be non-null and its Tag must be a string, otherwise the cast or the
            // StartsWith call throws.
            string pref = (string)frm.GetType().InvokeMember("Tag",
                  System.Reflection.BindingFlags.GetProperty, null, frm, null);
            // if called by a radio frm and preset loaded.

            if (pref.StartsWith("radio_player"))
            {
                // Removes the row selected in the form, PLValue, which is 0-based. RPreset itself
                // is left unchanged.
                if (RPreset > 0)
                {
                    int PLValue = (int)frm.GetType().InvokeMember("PLValue",
                      System.Reflection.BindingFlags.GetProperty, null, frm, null);

                    _PlayListFreqs.RemoveAt(PLValue);
                    _PlayListNames.RemoveAt(PLValue);
                }
            }
        }

        /// <summary>
        /// Loads stored FM presets.
        /// </summary>
        /// <param name="name">Name of the preset.</param>
        /// <param name="configPath">Program Data sub folder.</param>
        /// <returns>Frequency of station.</returns>
        public static int RLoadFMPreset(string name, string configPath)
        {
            string station = "";
            int freq = 0;
            // configPath must end with a path separator, because the subfolder is appended
            // directly. A missing file or a first line that is not an integer returns 0.
            if (File.Exists(configPath + @"FMPresets\" + name + ".fm"))
            {
                using (StreamReader fileReader = new StreamReader(configPath + @"FMPresets\" + name + ".fm"))
                {
                    try
                    {
                        station = fileReader.ReadLine();
                    }
                    finally
                    {
                        fileReader.Close();
                    }
                }
            }
            int.TryParse(station, out freq);
            return freq;
        }

        /// <summary>
        /// Stores FM presets to file.
        /// </summary>
        /// <param name="name">Name of the preset.</param>
        /// <param name="configPath">Program Data sub folder.</param>
        /// <param name="freq">Frequency of station.</param>
        public static void RSaveFMPreset(string name, string configPath, int freq)
        {
            // The folder is created first so the writer can open the file. The file is
            // overwritten, not appended.
            if (!Directory.Exists(configPath + @"FMPresets"))
            {
                Directory.CreateDirectory(configPath + @"FMPresets");
            }
            using (StreamWriter fileWriter = new StreamWriter(configPath + @"FMPresets\" + name + ".fm", false))
            {
                try
                {
                    fileWriter.WriteLine(freq);
                }
                finally
                {
                    fileWriter.Close();
                }
            }
        }

        /// <summary>
        /// Moves a preset in the playlist and frmRadio list view.
        /// </summary>
        /// <param name="up">True to move up, false to down.</param>
        public static void RMovePreset(ref object frm, bool up)
        {
            if (frm == null)
            {
                return;
            }

            bool shown = (bool)frm.GetType().InvokeMember("IsShowPL",
               System.Reflection.BindingFlags.GetProperty, null, frm, null);


            if (!shown || !Radio.Active)
                return;


            string s;
            int PLValue = (int)frm.GetType().InvokeMember("PLValue",
               System.Reflection.BindingFlags.GetProperty, null, frm, null);

            if (up)
            {
                // Swaps the selected entry with the one above it, and only when a preset is
                // current. Row 0 cannot move up. For example, PLValue 2 swaps entries 1 and 2.
                if (_RPreset != 0 && PLValue > 0 && PLValue < _PlayListFreqs.Count)
                {
                    s = _PlayListFreqs[PLValue-1];
                    _PlayListFreqs[PLValue-1] = _PlayListFreqs[PLValue];
                    _PlayListFreqs[PLValue] = s;

                    s = _PlayListNames[PLValue-1];
                    _PlayListNames[PLValue-1] = _PlayListNames[PLValue];
                    _PlayListNames[PLValue] = s;

                    // The rebuild also recomputes RPreset from the current frequency, so it
                    // follows the moved entry.
                    RUpdateList(ref frm);
                }
            }
            else
            {
                // Swaps the selected entry with the one below it. The last row cannot move down,
                // and PLValue 0 is allowed.
                if (_RPreset != 0 && PLValue >= 0 && PLValue < _PlayListFreqs.Count - 1)
                {
                    s = _PlayListFreqs[PLValue];
                    _PlayListFreqs[PLValue] = _PlayListFreqs[PLValue + 1];
                    _PlayListFreqs[PLValue + 1] = s;

                    s = _PlayListNames[PLValue];
                    _PlayListNames[PLValue] = _PlayListNames[PLValue + 1];
                    _PlayListNames[PLValue + 1] = s;

                    RUpdateList(ref frm);
                }
            }
        }
    }
}
