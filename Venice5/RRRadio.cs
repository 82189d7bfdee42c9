/*
 * RRRadio exposes a DAB/FM tuner to a host through IRRRadio and delegates the hardware and preset
 * work to the static Radio, Presets and SDK helpers. The host sends ';'-separated command strings
 * to ProcessCommand and polls ReturnLabel, ReturnIndicatorEx and ReturnSlider for display strings
 * and values. Instance flags (seek, preset, local, search mode) change how commands are routed. A
 * System.Timers.Timer drives surf, scan and preset-learn searches, sharing the static cached
 * player form and LastFreq with command handling, and searches are ended through StopSearchMode.
 * The tune, preset, addpreset and editpreset commands only remember a pending action, which a
 * later "enter" from the on-screen keyboard form carries out.
 */
using System;
using System.Runtime.InteropServices;

namespace Venice5
{
    [Guid("C8DFA43C-867A-4c94-9B3D-5D1D733AFFE1"),ClassInterface(ClassInterfaceType.None)] 
    public class RRRadio : IRRRadio
    {
        /// <summary>
        /// TunerType reports DAB whichever band is actually playing.
        /// </summary>
        public enum TunerTypes
        {
            Basic,
            HDRadio,
            RDSBasic,
            RDSAdvanced,
            DAB
        }

        /// <summary>
        /// Disabled means no timer-driven search. The other values are started by the "surf",
        /// "scan" and "searchpresets" commands and reported by the matching indicators.
        /// </summary>
        public enum SModes
        {
            Disabled,
            Surf,
            Scan,
            PresetLearn
        }

        /// <summary>
        /// Passed to RLoadFMPreset and RSaveFMPreset by the loadpreset and savepreset commands.
        /// </summary>
        private string _ConfigPath;
        public string ConfigPath
        {
            get
            {
                return _ConfigPath;
            }

            set
            {
                _ConfigPath = value;
            }
        }

        /// <summary>
        /// Passed with LocalMode to every preset save and load.
        /// </summary>
        private string _CachePath;
        public string CachePath
        {
            get
            {
                return _CachePath;
            }

            set
            {
                _CachePath = value;
            }
        }

        /// <summary>
        /// Chooses between seeking and a fine step for freq+, freq- and, when preset mode is off,
        /// next and prev. The "seekmode" command toggles it.
        /// </summary>
        private bool _SeekMode;

        public bool SeekMode 
        {
            get
            {
                return _SeekMode;
            }


            set
            {
                _SeekMode = value;
            }
        }

        /// <summary>
        /// Selects which preset store RSavePresets and RLoadPresets use. The "local" command flips
        /// it, while loadlist and searchpresets force it to true.
        /// </summary>
        private bool _LocalMode;

        public bool LocalMode
        {
            get
            {
                return _LocalMode;
            }

            set
            {
                _LocalMode = value;
            }

        }

        /// <summary>
        /// When true, next and prev step through presets instead of tuning.
        /// </summary>
        private bool _PresetMode;

        public bool PresetMode
        {
            get
            {
                return _PresetMode;
            }

            set
            {
                _PresetMode = value;
            }

        }

        private bool _nRDSTAEnabled;

        public bool nRDSTAEnabled
        {
            get
            {
                return _nRDSTAEnabled;
            }

            set
            {
                _nRDSTAEnabled = value;
            }

        }

        /// <summary>
        /// The search currently driven by _SurfTimer. It is reset to Disabled only in
        /// StopSearchMode.
        /// </summary>
        private SModes _SearchMode;


        public SModes SearchMode
        {
            get
            {
                return _SearchMode;
            }

            set
            {
                _SearchMode = value;
            }
        }


        /// <summary>
        /// Elapsed is raised on a thread-pool thread, because no SynchronizingObject is set. The
        /// interval is reprogrammed each time a search starts.
        /// </summary>
        System.Timers.Timer _SurfTimer;

        /// <summary>
        /// Holds the whole lowercased command that opened the keyboard, so only a bare "tune",
        /// "preset", "addpreset" or "editpreset" matches a case under "enter". It is cleared after
        /// every "enter".
        /// </summary>
        private string OSKCode;
        /// <summary>
        /// The list position read from the player form when an OSK command was issued, or -1 when
        /// the command came from another form. Only editpreset uses it.
        /// </summary>
        private int PLValue;
        /// <summary>
        /// Static cache of the radio_player.skin form, filled on the first command that form sends
        /// while the cache is empty. It is used for preset list updates from timer callbacks and
        /// from other forms. StopSearchMode nulls it, so the next player command caches it again.
        /// </summary>
        private static object rPForm;
        /// <summary>
        /// The last frequency stored as a preset during preset learning. A lower current frequency
        /// means the seek has wrapped around the band.
        /// </summary>
        private static int LastFreq;

        public RRRadio()
        {
            try
            {
                // Any exception from SDK setup is swallowed. The surf timer is created first, so
                // it exists even then.
                _SurfTimer = new System.Timers.Timer();
                _SurfTimer.Elapsed += _SurfTimer_Elapsed;
                SDK.SetSDK();
                SDK.Enabled = true;
            }
            catch
            {

            }
        }

        // Destructor
        ~RRRadio() { }

        // Name
        public string GetName()
        {
            return "Venice5 Radio";
        }

       
        /// <summary>
        /// Always DAB, independent of Radio.CurrentBand.
        /// </summary>
        public TunerTypes TunerType
        {
            get
            {
                return TunerTypes.DAB;
            }
        }

        /// <summary>
        /// Tune, PresetRecall, Refresh, GetArtwork, ProcessCommand and the timer handler do nothing
        /// while this is false.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return Radio.Active;
            }
        }

        public void StartRadio()
        {
            // Hands this instance to Radio when starting.
            Radio.RadioStart(this);

        }

        /// <summary>
        /// Also ends any running search: it disables the timer, resets the mode, stops seeking and
        /// drops the cached form.
        /// </summary>
        public void StopRadio()
        {
            Radio.RadioStop();
            StopSearchMode();
        }

        /// <summary>
        /// Any activation change, on or off, ends a running search.
        /// </summary>
        public void SetActive(bool state)
        {
            Radio.RadioActive(state);
            StopSearchMode();
        }

        public int Freq
        {
            get
            {
                return Radio.CurrentFreq;
            }


        }

        /// <summary>
        /// A manual tune first ends any search, so the timer does not move the radio away again.
        /// </summary>
        public void Tune(int freq)
        {
            if (!IsActive)
            {
                return;
            }
            StopSearchMode();
            Radio.RadioTune(freq);

        }


        /// <summary>
        /// Recalling the preset that is already selected returns at once and leaves a running
        /// search untouched.
        /// </summary>
        public void PresetRecall(int preset)
        {
            if (!IsActive)
            {
                return;
            }
            if (preset == Presets.RPreset)
            {
                return;
            }
            StopSearchMode();
            Presets.RPresetRecall(preset);
        }

        public bool Check()
        {
            return Radio.RadioCheck();

        }

        /// <summary>
        /// Public but not part of IRRRadio. Inside this class it is called with the cached player
        /// form after the preset list changes.
        /// </summary>
        public void Refresh(ref Object frm)
        {
            if (!IsActive)
            {
                return;
            }
            Radio.RadioRefresh(ref frm);
        }

        /// <summary>
        /// The first existing file wins, in this order: PI&lt;code&gt; for each extension, then the
        /// FM frequency or DAB service name for each extension, then "radio" for each extension. It
        /// returns "" when inactive, when nothing matches or on any exception.
        /// </summary>
        public string GetArtwork()
        {
            string sPath;
            int fastmode = -1;
            System.Collections.Generic.List<string> ExtList = new System.Collections.Generic.List<string>();
            if (!IsActive)
            {
                return "";
            }
            try
            {
                // Art is looked up in a RadioArt folder under the path the host reports for
                // rrartpath.
                sPath = SDK.GetInfo("=$rrartpath$") + @"RadioArt\";
                // Int32.TryParse sets fastmode to 0 when parsing fails, so .png is tried only when
                // the reported value parses to exactly -1.
                Int32.TryParse(SDK.GetInfo("=$fastmode$"), out fastmode);

                if(fastmode  == -1)
                {
                    ExtList.Add(".png");
                }
                ExtList.Add(".jpg");
                ExtList.Add(".gif");
                

                string sPI = Radio.RDS_PI;

                // An empty PI code skips the PI-based lookup.
                if (sPI != "")
                {
                    foreach(string thisExt in ExtList)
                    {
                        string fullPath = sPath + "PI" + sPI + thisExt;
                        if (System.IO.File.Exists(fullPath))
                        {
                            return fullPath;
                        }
                    }

                }
                foreach (string thisExt in ExtList)
                {
                    // FM files are named by the integer frequency, for example CurrentFreq 9810
                    // gives "9810.jpg". DAB files are named by the service name.
                    if (Radio.CurrentBand == DABRadio.RadioBand.FM)
                    {
                        string fullPath = sPath + Radio.CurrentFreq.ToString() + thisExt;
                        if (System.IO.File.Exists(fullPath))
                        {
                            return fullPath;
                        }
                    }
                    else
                    {
                        string fullPath = sPath + Radio.CurrentStation.ServiceName + thisExt;
                        if (System.IO.File.Exists(fullPath))
                        {
                            return fullPath;
                        }
                    }

                }
                foreach(string thisExt in ExtList)
                {
                    string fullPath = sPath + "radio" + thisExt;
                    if (System.IO.File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }
            }
            catch { }
            return "";

        }

        /// <summary>
        /// Returns 0 when inactive, for an empty command, for unrecognised verbs and for the
        /// OSK-opening and "enter" commands. It returns 2 for every other handled verb.
        /// RCheckPreset runs for every non-empty command while active, recognised or not.
        /// </summary>
        public int ProcessCommand(ref string CMD, ref Object frm)
        {
            string[] CMDArray;
            int frmNeedsRefresh = -1;

            if (!IsActive)
            {
                return 0;
            }
            if (CMD =="")
            {
                return 0;
            }

            // frm must expose a readable Tag property holding a string. The tag decides whether
            // the form is cached and whether "enter" is accepted.
            string thisTag = (string)frm.GetType().InvokeMember(
        "Tag", System.Reflection.BindingFlags.GetProperty, null, frm, null);
            // The form is cached only while the cache is empty and only from the player skin. It
            // is also handed to Radio for its own updates.
            if(rPForm == null)
            {
                if (thisTag == "radio_player.skin")
                {
                    //save a copy of the form for threaded callbacks;
                    rPForm = frm;
                    Radio.Setfrm(ref frm);
                }

            }

            // The first token is the verb, matched in lowercase. For example "RadioMute;On" gives
            // ["radiomute","On"], and the argument is lowercased where its case matters.
            CMDArray = CMD.Split(';');
            CMDArray[0] = CMDArray[0].ToLower();

            switch (CMDArray[0])
            {
                // These four verbs do nothing inside the switch. They are handled after it, where
                // the pending keyboard action is recorded.
                case "tune":
                    {

                    }
                    break;
                case "preset":
                    {

                    }
                    break;
                case "addpreset":
                    {

                    }
                    break;
                case "editpreset":
                    {
                   
                    }
                    break;
                // Acts only when the sending form's tag contains osk.skin. The keyboard text
                // becomes a double, or 0 if it does not parse. For tune, "98.1" becomes 9810. For
                // preset, the value is truncated to an integer.
                case "enter":
                    {
                        if (thisTag.Contains("osk.skin"))
                        {
                            string OSKValue = (string)frm.GetType().InvokeMember(
                         "OskText", System.Reflection.BindingFlags.GetProperty, null, frm, null);
                            double Val;
                            double.TryParse(OSKValue, out Val);

                            switch (OSKCode)
                            {
                                case "tune":
                                    Radio.RadioTune((int)(Val * 100));
                                    break;
                                case "preset":
                                    Presets.RPresetRecall((int)Val);
                                    break;
                                case "addpreset":
                                    // The new preset takes the typed text as its name. The list is
                                    // then saved and the player list refreshed.
                                    Presets.RPresetAdd(Radio.CurrentStation, OSKValue);
                                    Presets.RSavePresets("", _CachePath, _LocalMode);
                                    Refresh(ref rPForm);
                                    break;
                                case "editpreset":
                                    // Renames the preset at the list position captured when
                                    // editpreset was issued.
                                    Presets.RPresetEdit(OSKValue, PLValue);
                                    Presets.RSavePresets("", _CachePath, _LocalMode);
                                    Refresh(ref rPForm);
                                    break;
                            }
                        }
                        // The pending action is cleared whether or not the form was the keyboard,
                        // so a stray "enter" cancels it.
                        PLValue = -1;
                        OSKCode = "";
                        frmNeedsRefresh = 0;
                    }

                    break;

                case "movepreset":
                    // Needs exactly one argument, "up" or "down" in any case. Anything else is
                    // ignored, but 2 is still returned.
                    if (CMDArray.Length == 2)
                    {
                        CMDArray[1] = CMDArray[1].ToLower();
                        if (CMDArray[1] == "up")
                        {
                            Presets.RMovePreset(ref rPForm, true);
                            frmNeedsRefresh = 2;
                        }
                        else
                        {
                            if (CMDArray[1] == "down")
                            {
                                Presets.RMovePreset(ref rPForm, false);
                                frmNeedsRefresh = 2;
                            }
                        }
                    }
                    break;

                case "fineup":
                    Radio.RadioFineUp();
                    frmNeedsRefresh = 2;
                    break;

                case "finedown":
                    Radio.RadioFineDown();
                    frmNeedsRefresh = 2;
                    break;


                // Seek mode picks a seek rather than a fine step.
                case "freq-":
                    if (_SeekMode)
                    {
                        Radio.RadioSeekDown();
                    }
                    else
                    {
                        Radio.RadioFineDown();
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "freq+":
                    if (_SeekMode)
                    {
                        Radio.RadioSeekUp();
                    }
                    else
                    {
                        Radio.RadioFineUp();
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "next":
                case "rrnext":
                    // Preset mode takes priority over seek mode.
                    if (_PresetMode)
                    {
                        Presets.RPresetUp();
                    }
                    else
                    {
                        if (_SeekMode)
                        {
                            Radio.RadioSeekUp();
                        }
                        else
                        {
                            Radio.RadioFineUp();
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "prev":
                case "rrprev":
                    if (_PresetMode)
                    {
                        Presets.RPresetDown();
                    }
                    else
                    {
                        if (_SeekMode)
                        {
                            Radio.RadioSeekDown();
                        }
                        else
                        {
                            Radio.RadioFineDown();
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "tuneup":
                    Radio.RadioTuneUp();
                    frmNeedsRefresh = 2;
                    break;
                case "tunedown":
                    Radio.RadioTuneDown();
                    frmNeedsRefresh = 2;
                    break;


                case "seekup":
                    Radio.RadioSeekUp();
                    frmNeedsRefresh = 2;
                    break;
                case "seekdown":
                    Radio.RadioSeekDown();
                    frmNeedsRefresh = 2;
                    break;
                case "seekmode":
                    _SeekMode = !_SeekMode;
                    frmNeedsRefresh = 2;
                    break;
                case "scan":
                    // Toggles scanning. Starting needs the FM band, otherwise nothing starts.
                    // scansecs is read in seconds, for example "5" gives 5000 ms, and 0 or an
                    // unparsable value gives 10000 ms. The first seek runs immediately and the
                    // timer repeats it.
                    if (_SearchMode != SModes.Disabled)
                    {
                        StopSearchMode();
                    }
                    else
                    {
                        if (Radio.CurrentBand == DABRadio.RadioBand.FM)
                        {
                            _SearchMode = SModes.Scan;

                            int interval;
                            Int32.TryParse(SDK.GetInfo("=$scansecs$"), out interval);
                            interval = interval * 1000;
                            if (interval == 0)
                            {
                                interval = 10000;
                            }
                            _SurfTimer.Interval = interval;
                            _SurfTimer.Enabled = true;
                            Radio.RadioSeekUp();
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "surf":
                    // Toggles surfing, which works in either band. The first preset step runs
                    // immediately and each timer tick takes the next one.
                    if (_SearchMode != SModes.Disabled)
                    {
                        StopSearchMode();
                    }
                    else
                    {
                        _SearchMode = SModes.Surf;
                        int interval;
                        Int32.TryParse(SDK.GetInfo("=$scansecs$"), out interval);
                        interval = interval * 1000;
                        if (interval == 0)
                        {
                            interval = 10000;
                        }
                        _SurfTimer.Interval = interval;
                        _SurfTimer.Enabled = true;
                        Presets.RPresetUp();
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "mono":
                    Radio.RadioMonoToggle();
                    frmNeedsRefresh = 2;
                    break;

                case "radiomute":
                {
                    // With one argument, "on" or "true" mutes, "off" or "false" unmutes and any
                    // other word is ignored. With no argument or with more than one, mute toggles.
                    if (CMDArray.Length == 2)
                    {
                        CMDArray[1] = CMDArray[1].ToLower();
                        if (CMDArray[1] == "on")
                        {
                            Radio.RadioMuteSet(true);
                        }
                        else
                        {
                            if (CMDArray[1] == "true")
                            {
                                Radio.RadioMuteSet(true);
                            }
                            else
                            {
                                if (CMDArray[1] == "off")
                                {
                                    Radio.RadioMuteSet(false);
                                }
                                else
                                {
                                    if (CMDArray[1] == "false")
                                    {
                                        Radio.RadioMuteSet(false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Radio.RadioMuteToggle();
                    }
                    frmNeedsRefresh = 2;
                }
                break;
                case "radioreset":
                    // Also ends any running search, through StopRadio.
                    StopRadio();
                    StartRadio();
                    frmNeedsRefresh = 2;
                    break;


                case "rtune":
                {
                    if (CMDArray.Length == 2)
                    {
                            if(CMDArray[1] != "")
                            {
                                    // A value with '.' or ',' is read as a decimal and multiplied
                                    // by 100, so "98.1" gives 9810. A whole number is used as is,
                                    // so "9810" tunes the same station. Zero or unparsable values
                                    // are ignored.
                                    if (CMDArray[1].Contains(".") || CMDArray[1].Contains(","))
                                    {
                                           var freq = 0.0M;
                                            
                                            decimal.TryParse(CMDArray[1], out freq);
                                            freq = freq * 100;
                                            if (freq != 0)
                                            {
                                                Radio.RadioTune((int)freq);
                                           }
                                    }
                                     else
                                    {
                                          var freq =0;
                                          Int32.TryParse(CMDArray[1], out freq);
                                          if (freq != 0)
                                          {
                                                Radio.RadioTune(freq);
                                           }
                                   }
                            }
                   }
                   frmNeedsRefresh = 2;
                }
                break;
                case "presetmode":
                    _PresetMode = !_PresetMode;
                    frmNeedsRefresh = 2;
                    break;

                case "presetup":
                    Presets.RPresetUp();
                    frmNeedsRefresh = 2;
                    break;
                case "presetdown":
                    Presets.RPresetDown();
                    frmNeedsRefresh = 2;
                    break;
                case "delpreset":
                    // Deletes through the cached player form, then saves and refreshes the list.
                    Presets.RPresetDelete(ref rPForm);
                    Presets.RSavePresets("", _CachePath, _LocalMode);
                    Refresh(ref rPForm);
                    frmNeedsRefresh = 2;
                    break;
                case "local":
                    // The current list is saved under the old mode before flipping, then the other
                    // mode's list is loaded.
                    Presets.RSavePresets("", _CachePath, _LocalMode);
                    _LocalMode = !_LocalMode;
                    Presets.RLoadPresets("", _CachePath, _LocalMode);
                    Refresh(ref rPForm);
                    frmNeedsRefresh = 2;
                    break;
                case "loadpresets":
                case "loadlist":
                    // Without an argument nothing loads. With one, local mode is forced on and the
                    // named list is loaded from CachePath.
                    if (CMDArray.Length == 2)
                    {
                        _LocalMode = true;
                        Presets.RLoadPresets(CMDArray[1], CachePath, _LocalMode);
                        Refresh(ref rPForm);
                    }
                    frmNeedsRefresh = 2;
                    break;


                case "clearpresets":
                    Presets.RClearPresets();
                    Presets.RSavePresets("", _CachePath, _LocalMode);
                    Refresh(ref rPForm);
                    frmNeedsRefresh = 2;
                    break;

                


                case "searchpresets":
                    // Toggles preset learning, which needs the FM band. A non-local list is saved
                    // first and local mode is switched on, so the learned presets replace only the
                    // local list. Learning then starts from FM_L_FREQ with a one-second tick.
                    if (_SearchMode != SModes.Disabled)
                    {
                        StopSearchMode();
                    }
                    else
                    {
                        if (Radio.CurrentBand == DABRadio.RadioBand.FM)
                        {
                            _SearchMode = SModes.PresetLearn;
                            //reset stop frequency
                            LastFreq = 0;
                            if (!_LocalMode)
                            {
                                Presets.RSavePresets("", _CachePath, _LocalMode);
                                _LocalMode = true;
                            }
                            Presets.RClearPresets();
                            Refresh(ref rPForm);
                            Radio.RadioTune(Radio.FM_L_FREQ);
                            _SurfTimer.Interval = 1000;
                            _SurfTimer.Enabled = true;
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "loadpreset":
                    // Tunes to the FM preset of that name loaded from ConfigPath. An empty or
                    // missing argument does nothing.
                    if (CMDArray.Length == 2)
                    {
                        if(CMDArray[1] != "")
                        {
                            Radio.RadioTuneP(Presets.RLoadFMPreset(CMDArray[1], _ConfigPath));
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                case "savepreset":
                    // Saves the current station under the given name in ConfigPath.
                    if (CMDArray.Length == 2)
                    {
                        if (CMDArray[1] != "")
                        {
                            Presets.RSaveFMPreset(CMDArray[1], _ConfigPath, Radio.CurrentStation);
                        }
                    }
                    frmNeedsRefresh = 2;
                    break;
                     case "band":
                      Radio.BandToggle();
                      frmNeedsRefresh = 2;
                      break;
                case "dabscan":
                     Radio.DABScan();
                     frmNeedsRefresh = 2;
                     break;
                 case "dabselect":
                     Radio.DABSelect();
                     frmNeedsRefresh = 2;
                     break;



            }



            // Records the pending keyboard action. When the sender is the player skin, its int
            // PLValue property is read as the list position. For addpreset the keyboard is
            // pre-filled with the current service name.
            if ((CMDArray[0] == "tune") || (CMDArray[0] == "preset") || (CMDArray[0] == "addpreset") || (CMDArray[0] == "editpreset"))
            {
                OSKCode = CMD.ToLower();
                PLValue = -1;
                if (thisTag == "radio_player.skin")
                {
                    PLValue = (int)frm.GetType().InvokeMember(
        "PLValue", System.Reflection.BindingFlags.GetProperty, null, frm, null);
                }

                if (CMDArray[0] == "addpreset")
                {
                    SDK.Execute("OSKTEXT;" + Radio.CurrentStation.ServiceName);

                }

                frmNeedsRefresh = 0;
            }

            Presets.RCheckPreset(ref rPForm);

            // Handled commands cancel some searches. Preset learning stops on any verb but
            // searchpresets. Surfing stops on any verb but surf, scan, seekup and freq+. Scanning
            // is not stopped here, and unrecognised verbs never cancel a search.
            if (frmNeedsRefresh != -1)
            {
                switch (_SearchMode)
                {
                    case SModes.PresetLearn:
                        if (CMDArray[0] != "searchpresets")
                        {
                            StopSearchMode();
                        }
                        break;
                    case SModes.Surf:
                        if (((CMDArray[0] != "surf") && (CMDArray[0] != "scan")) && ((CMDArray[0] != "seekup") && (CMDArray[0] != "freq+")))
                        {
                            StopSearchMode();
                        }
                        break;
                }

            }
            else
            {
                frmNeedsRefresh = 0;
            }


            return frmNeedsRefresh;

        }

        /// <summary>
        /// Returns "" for unknown labels. The first switch answers whether or not the radio is
        /// active. The second switch answers only while active and clears LBL for the labels it
        /// handles.
        /// </summary>
        public string ReturnLabel(ref string LBL, string FMT)
        {
            string ReturnValue = "";
            switch (LBL.ToLower())
            {
                case "fmam":
                    if (Radio.CurrentBand == DABRadio.RadioBand.FM)
                    {
                        ReturnValue = "FM";
                    }
                    else
                    {
                        ReturnValue = "DAB";
                    }
                    break;
                case "mhzkhz":
                    ReturnValue = "MHz";
                    break;
                case "frequence":
                case "frequency":
                    if (Radio.CurrentBand != DABRadio.RadioBand.FM)
                    {
                        // For DAB, "MHz" is removed and the first four characters are dropped.
                        // Substring throws if fewer than four remain.
                        ReturnValue = Radio.DAB_Frequency.Replace("MHz", "").Substring(4);
                    }
                    else
                    {
                        // FM frequency is in hundredths, so 9810 formats as "98.1".
                        ReturnValue = String.Format("{0:0.0}", (decimal)Radio.CurrentFreq / 100);
                    }
                    break;
                case "rsignal":
                    // Signal is shown as a fraction of 65535, so 32768 gives "50%".
                    ReturnValue = String.Format("{0:0%}", (decimal)Radio.RSignal / 65535);
                    break;
                case "station":
                case "radioname":
                    // Station name and number are returned only when a preset is selected, that is
                    // RPreset is above 0.
                    if (Presets.RPreset > 0)
                    {
                        ReturnValue = Presets.PlayListNames(Presets.RPreset);
                    }
                    break;
                case "preset":
                case "radionumber":
                    if (Presets.RPreset > 0)
                    {
                        ReturnValue = Presets.RPreset.ToString();
                    }
                    break;
                case "rdsname":
                    ReturnValue = Radio.RDS_Name;
                    break;
                case "rdstext":
                    ReturnValue = Radio.RDS_Text;
                    break;
                case "pty":
                case "rdspty":
                    ReturnValue = Radio.RDS_PTY;
                    break;
                case "rdsptystring":
                    ReturnValue = Radio.RDS_PTY_String;
                    break;
                case "rdspi":
                    ReturnValue = Radio.RDS_PI;
                    break;

                case "dabnewstation":
                    // Gives "name - multiplex - genre" only in the DAB band and only for a
                    // non-empty service name, otherwise "".
                    if (Radio.CurrentBand == DABRadio.RadioBand.DAB)
                    {
                        if (Radio.NewStation.ServiceName != null)
                        {
                            if (Radio.NewStation.ServiceName != "")
                            {
                                ReturnValue = Radio.NewStation.ServiceName + " - " + Radio.NewStation.Multiplex + " - " + Radio.NewStation.Genre;

                            } 
                            else
                            {
                                ReturnValue = "";
                            }
                        }
                        else
                        {
                            ReturnValue = "";
                        }
                    }
                    else
                    {
                        ReturnValue = "";
                    }
                    break;

                case "dabfrequency":
                    ReturnValue = Radio.CurrentStation.Frequency;
                    break;

                case "dabservice":
                    ReturnValue = Radio.CurrentStation.ServiceName;
                    break;

                case "dabgenre":
                    ReturnValue = Radio.CurrentStation.Genre;
                    break;
                case "dabmultiplex":
                    ReturnValue = Radio.CurrentStation.Multiplex;
                    break;

                case "dabtuningstatus":
                    ReturnValue = Radio.CurrentStation.Tuning.ToString();
                    break;

                case "dabbitrate":
                    ReturnValue = Radio.CurrentStation.BitRate;
                    break;


                case "dabsignal":
                    ReturnValue = Radio.CurrentStation.SignalQuality.ToString();
                    break;

                case "dabscanstatus":
                    ReturnValue = Radio.DAB_ScanStatus;
                    break;
                case "dabscanprogress":
                    ReturnValue = Radio.DAB_ScanProgress.ToString();
                    break;


            }
            if (IsActive)
            {
                switch (LBL.ToLower())
                {
                    case "tagartist":
                        
                        ReturnValue = Radio.RDS_Name;
                        
                        LBL = "";
                        break;

                    case "tagtitle":
                    case "tagalbum":

                        ReturnValue = Radio.RDS_Text;
                        LBL = "";
                        break;

                    case "tracknumber":
                        if (Presets.RPreset > 0)
                        {
                            ReturnValue = Presets.RPreset.ToString();
                        }
                        LBL = "";
                        break;
                    case "trackname":
                    case "audiotrack":
                        // Frequency text as for "frequency", plus " - name" when a preset is
                        // selected and its name is not empty, for example "98.1 - Preset 3".
                        if (Radio.CurrentBand != DABRadio.RadioBand.FM)
                        {
                            ReturnValue = Radio.DAB_Frequency.Replace("MHz", "").Substring(4);
                        }
                        else
                        {
                            ReturnValue = String.Format("{0:0.0}", (decimal)Radio.CurrentFreq / 100);
                        }
                        if (Presets.RPreset > 0)
                        {
                            if (Presets.PlayListNames(Presets.RPreset) != "")
                            {
                                ReturnValue = ReturnValue + " - " + Presets.PlayListNames(Presets.RPreset);
                            }
                        }
                        LBL = "";
                        break;




                }
            }


            return ReturnValue;

        }


        /// <summary>
        /// Returns -1 for unknown sliders. rsignal is passed through raw. Scan progress in percent
        /// is scaled to 0–65535 with integer arithmetic, so 50 gives 3276750 / 100 = 32767.
        /// </summary>
        public int ReturnSlider(ref string SLD)
        {
            int ReturnValue = -1;
            switch (SLD.ToLower())
            {
                case "rsignal":
                    ReturnValue = Radio.RSignal;
                    break;
                case "dabscanprogress":
                    ReturnValue = Radio.DAB_ScanProgress * 65535 / 100;
                    break;
            }

            return ReturnValue;

        }

        /// <summary>
        /// Returns the strings "True" or "False" for flags, the artwork path for radioart, and ""
        /// for unknown names.
        /// </summary>
        public string ReturnIndicatorEx(ref string IND)
        {
            string ReturnValue = "";
            switch (IND.ToLower())
            {
                 case "stereo":
                    ReturnValue = Radio.RStereo.ToString();
                    break;
                case "fmam":
                    if (Radio.CurrentBand == DABRadio.RadioBand.FM)
                    {
                        ReturnValue = "True";
                    }
                    else
                    {
                       ReturnValue = "False";
                    }
                    break;
                case "rdsta":
                    ReturnValue = Radio.RDS_TA.ToString();
                    break;
                case "rdstp":
                    ReturnValue = Radio.RDS_TP.ToString();
                    break;
                case "rdsms":
                    ReturnValue = Radio.RDS_MS.ToString();
                    break;
                case "radioart":
                    ReturnValue = GetArtwork(); 
                    break;
                case "presetmode":
                    ReturnValue = _PresetMode.ToString();
                    break;
                case "seekmode":
                    ReturnValue = _SeekMode.ToString();
                    break;
                case "local":
                    ReturnValue = _LocalMode.ToString();
                    break;
                case "scan":
                    if(_SearchMode == SModes.Scan)
                    {
                        ReturnValue = "True";
                    }
                    else
                    {
                        ReturnValue = "False";
                    }
                    break;
                case "surf":
                    if (_SearchMode == SModes.Surf)
                    {
                        ReturnValue = "True";
                    }
                    else
                    {
                        ReturnValue = "False";
                    }
                    break;
                case "searchpresets":
                    if (_SearchMode == SModes.PresetLearn)
                    {
                        ReturnValue = "True";
                    }
                    else
                    {
                        ReturnValue = "False";
                    }
                    break;
                case "dabactive":
                    // True only when the current station is in the DAB band and its tuning status
                    // is Tuned.
                    if(Radio.CurrentStation.Band == DABRadio.RadioBand.DAB)
                    {
                        if (Radio.CurrentStation.Tuning == DABRadio.TuningStatus.Tuned)
                        {
                            ReturnValue = "True";
                        }
                        else
                        {
                            ReturnValue = "False";
                        }
                    }
                    else
                    {
                        ReturnValue = "False";
                    }
                    break;
                case "dabscan":
                    if (Radio.IsDABScanning)
                    {
                        ReturnValue = "True";
                    }
                    else
                    {
                        ReturnValue = "False";
                    }
                    break;
            }

            return ReturnValue;

        }

         /// <summary>
         /// The timer is disabled first so no new tick starts another step. Then the mode and seek
         /// are reset, and the cached form is dropped so the next player command caches it again.
         /// </summary>
         void StopSearchMode()
        {
            _SurfTimer.Enabled = false;
            _SearchMode = SModes.Disabled;
            Radio.RadioSeekStop();
            rPForm = null;
        }

        /// <summary>
        /// Runs on the timer thread. While inactive, each tick is skipped, but the timer keeps
        /// running.
        /// </summary>
        void _SurfTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            switch (_SearchMode)
            {
                case SModes.Scan:
                    Radio.RadioSeekUp();
                    break;

                case SModes.Surf:
                    Presets.RPresetUp();
                    Presets.RCheckPreset(ref rPForm);
                    break;

                case SModes.PresetLearn:
                    // A tick does nothing until the frequency moves away from the last stored one.
                    if (Radio.CurrentFreq != LastFreq)
                    {
                        if (Radio.CurrentFreq < LastFreq)
                        {
                            // we have went full circle.
                            StopSearchMode();
                        }
                        else
                        {
                            // An untuned frequency is left alone, so the next tick checks it
                            // again. A tuned one is stored and named after the new count, so with
                            // 2 presets it becomes "Preset 3" and is appended to the list at index
                            // 2. The radio then seeks to the next station.
                            if (Radio.CurrentStation.Tuning == DABRadio.TuningStatus.Tuned)
                            {
                                LastFreq = Radio.CurrentFreq;
                                Presets.RPresetAdd(Radio.CurrentStation, "Preset " + (Presets.RPresetCount + 1).ToString());
                                Presets.RListAdd(ref rPForm, Presets.RPresetCount - 1);
                                Presets.RCheckPreset(ref rPForm);
                                Radio.RadioSeekUp();
                            }
                        }
                    }
                    break;


            }


        }
    }
}
