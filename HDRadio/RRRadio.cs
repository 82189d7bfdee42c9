/*
 * Implements the IRRRadio plugin contract as a COM class with no generated class interface. The
 * host drives it by passing command strings to ProcessCommand, and it polls ReturnLabel,
 * ReturnSlider and ReturnIndicatorEx for display values. Tuning work goes to the static Radio
 * class, preset lists to Presets, and host variables and commands to SDK. State kept between calls
 * includes the seek, preset and local flags, one timer shared by the scan, surf and preset-learn
 * modes, and an OSKCode/PLValue pair remembered from a command until the on-screen keyboard sends
 * "enter". A static rPForm holds the player form once one has been seen. StartRadio must run
 * first, since most entry points return early while Radio reports inactive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Timers;

namespace HDRadio
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8F0FD56C-A3C1-420c-9DBA-5C5EF83677BD")]
    public class RRRadio : IRRRadio
    {
        #region Declare variables

        /// <summary>
        /// The path to the radio config file.
        /// </summary>
        private string _ConfigPath = string.Empty;
        public string ConfigPath
        {
            get { return _ConfigPath; }
            set { _ConfigPath = value; }
        }

        /// <summary>
        /// The path to presets and other cached information
        /// </summary>
        private string _CachePath = string.Empty;
        public string CachePath
        {
            get { return _CachePath; }
            set { _CachePath = value; }
        }

        /// <summary>
        /// Is the radio in seek mode or not.
        /// </summary>
        private bool _SeekMode = false;
        /// <summary>
        /// Chooses whether freq+/freq- and next/prev seek to a station or take a fine step. The
        /// "seekmode" command toggles it.
        /// </summary>
        public bool SeekMode
        {
            get { return _SeekMode; }
            set { _SeekMode = value; }
        }

        /// <summary>
        /// Is the radio in local mode or not
        /// </summary>
        private bool _LocalMode = false;
        public bool LocalMode
        {
            get { return _LocalMode; }
            set { _LocalMode = value; }
        }

        /// <summary>
        /// Is the forward and reverse buttons stepping the radio frequency or presets?
        /// </summary>
        private bool _PresetMode = false;
        /// <summary>
        /// When true, next/prev step through presets. It takes priority over SeekMode.
        /// </summary>
        public bool PresetMode
        {
            get { return _PresetMode; }
            set { _PresetMode = value; }
        }

        /// <summary>
        /// Is Traffic Announcement active or not
        /// </summary>
        private bool _nRDSTAEnabled = false;
        public bool nRDSTAEnabled
        {
            get { return _nRDSTAEnabled; }
            set { _nRDSTAEnabled = value; }
        }

        /// <summary>
        /// The types of tuner devices we can control.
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
        /// Search mode
        /// </summary>
        public enum SModes
        {
            Disabled = 0,
            Surf,
            Scan,
            PresetLearn,
        }

        /// <summary>
        /// At most one search mode runs at a time. Each start command checks for Disabled first,
        /// and StopSearchMode returns it to Disabled.
        /// </summary>
        private SModes _SearchMode = SModes.Disabled;
        public SModes SearchMode
        {
            get { return _SearchMode; }
            set { _SearchMode = value; }
        }

        /// <summary>
        /// A single timer serves all three search modes, and its Elapsed handler branches on
        /// _SearchMode. As a System.Timers.Timer it raises Elapsed on a thread-pool thread, so
        /// ticks can overlap with calls from the host.
        /// </summary>
        System.Timers.Timer _SurfTimer = null;

        #endregion

        #region Setup Functions

        /// <summary>
        /// Any exception during SDK setup or timer creation is swallowed, so construction itself
        /// does not throw.
        /// </summary>
        public RRRadio()
        {
            try
            {
                SDK.SetSDK();
                SDK.Enabled = true;

                _SurfTimer = new System.Timers.Timer();
                _SurfTimer.Elapsed += new System.Timers.ElapsedEventHandler(_SurfTimer_Elapsed);
            }
            catch { }
        }

        ~RRRadio()
        {
        }

        /// <summary>
        /// Returns the friendly name for this plugin. This name appears on the selection check list and is used in error reporting from GENERA.DLL
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return "Directed/ElraRel HD Radio";
        }

        /// <summary>
        /// Tells the RRDevices controller what type of tuner is in control.
        /// </summary>
        /// 
        public TunerTypes TunerType
        {
            get { return TunerTypes.HDRadio; }
        }

        /// <summary>
        /// The guard used by most entry points; it reads the radio's own state rather than a field
        /// of this class.
        /// </summary>
        public bool IsActive
        {
            get { return Radio.Active; }
        }

        /// <summary>
        /// Routine that get called to start the radio
        /// </summary>
        public void StartRadio()
        {
            Radio.RadioStart(this);
        }

        /// <summary>
        /// Routine that gets called to stop the radio
        /// </summary>
        public void StopRadio()
        {
            // Stopping the radio also cancels any search, which disables the timer and forgets
            // rPForm.
            Radio.RadioStop();
            StopSearchMode();
        }

        /// <summary>
        /// Set the radio active or off
        /// </summary>
        /// <param name="state"></param>
        public void SetActive(bool state)
        {
            Radio.RadioActive(state);
            StopSearchMode();
        }

        #endregion

        #region Radio Return Functions

        public int Freq
        {
            get { return Radio.CurrentFreq; }
        }

        #endregion

        #region Radio Helper Functions

        /// <summary>
        /// Change the radio frequency.
        /// </summary>
        /// <param name="freq"></param>
        public void Tune(int freq)
        {
            // Does nothing while inactive. Cancelling the search first keeps a pending timer tick
            // from seeking away from the new frequency.
            if (!IsActive) { return; }
            StopSearchMode();
            Radio.RadioTune(freq);
        }
        
        public void PresetRecall(int preset)
        {
            if (!IsActive) { return; }
            // Recalling the preset that is already current does nothing and leaves any search
            // running.
            if (preset != Presets.RPreset)
            {
                StopSearchMode();
                Presets.RPresetRecall(preset);
            }
        }

        /// <summary>
        /// Check to see if the front panel requires a radio update
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            return Radio.RadioCheck();
        }

        /// <summary>
        /// Force a radio front panel refresh
        /// </summary>
        /// <param name="frm"></param>
        public void Refresh(ref object frm)
        {
            if (!IsActive) { return; }
            Radio.RadioRefresh(ref frm);
        }

        #endregion

        #region Artwork Fetch Items

        /// <summary>
        /// Send a path to the current artwork.
        /// </summary>
        /// <returns></returns>
        public string GetArtwork()
        {
            // Looks for artwork in three passes: by RDS PI code ("PI" + code + ext), then by
            // current frequency (e.g. 9850 + ".jpg"), then a default "radio" file. Within each
            // pass it tries the extensions in list order, and the first file that exists is
            // returned. Returns "" when inactive, when nothing is found or when anything throws.
            if (!IsActive) { return "";}
            string sPath;
            int iFast;
            List<string> Exts = new List<string>();


            try
            {
                // The host's art path is used as a prefix with no separator added before the
                // RadioArt folder.
                sPath = SDK.GetInfo("=$rrartpath$") + @"RadioArt\";
                iFast = -1; //Handle null variable from GENERA 
                // TryParse overwrites iFast with 0 whenever parsing fails, so ".png" is added only
                // when the host value parses to exactly -1.
                int.TryParse(SDK.GetInfo("=$fastmode$"), out iFast);
                if (iFast == -1)
                {
                    Exts.Add(".png");
                }
                Exts.Add(".jpg");
                Exts.Add(".gif");

                var rdsPi = Radio.RDS_PI;
                // The PI pass is skipped when no PI code is known.
                if (rdsPi != "")
                {
                    //First the PI code
                    foreach (var ext in Exts)
                    {
                        var thisPath = sPath + "PI" + rdsPi + ext;
                        if (File.Exists(thisPath))
                        {
                            return thisPath;
                        }
                    }
                }
                //Then frequency
                foreach (var ext in Exts)
                {
                    var thisPath = sPath + Radio.CurrentFreq.ToString() + ext;
                    if (File.Exists(thisPath))
                    {
                        return thisPath;
                    }
                }

                //Finally default artwork
                foreach (var ext in Exts)
                {
                    var thisPath = sPath + @"radio" + ext;
                    if (File.Exists(thisPath))
                    {
                        return thisPath;
                    }
                }
                //nothing found, return blank path
            }
            catch {}
            return "";
        }

        #endregion

        #region Receive Command

        /// <summary>
        /// Process Commands sent from the front panel.
        /// </summary>
        /// <param name="CMD"></param>
        /// <param name="frm"></param>
        /// <returns></returns>
        /// 
        public int ProcessCommand(ref string CMD, ref object frm)
        {
            string[] sCMDs;
            int iRet = -1;
            // Inactive radio or empty command returns 0 without touching the form or the preset
            // state.
            if ((!IsActive) || CMD == "") { return 0; }
            // The current skin name is read from the form's Tag through reflection. The first form
            // whose Tag starts with radio_player becomes rPForm and is handed to Radio. Because
            // StopSearchMode clears rPForm, the next player-form command registers it again.
            var currentSkin = (String) frm.GetType().InvokeMember("Tag", System.Reflection.BindingFlags.GetProperty, null, frm, null);
            if ((rPForm == null) && (currentSkin.StartsWith("radio_player")))
            {
                rPForm = frm;
                Radio.Setfrm(ref frm);
            }

            // Commands are ';'-separated. Only the first token is lowercased here, and each case
            // lowercases its own arguments where it needs to.
            sCMDs = CMD.Split(';');
            sCMDs[0] = sCMDs[0].ToLower();
            switch (sCMDs[0])
            {
                // These four commands act only when the keyboard later sends "enter". The whole
                // lowercased command is stored, so "Tune" is stored as "tune", while a command
                // carrying arguments will match no case under "enter".
                case "tune":
                case "preset":
                case "addpreset":
                case "editpreset":
                    OSKCode = CMD.ToLower(); //Stored to process when the OSK dispatches an enter command
                    PLValue = -1;
                    if (currentSkin.StartsWith("radio_player"))
                    {
                        // PLValue is the player list position; editpreset later uses it to pick
                        // which preset to change.
                        PLValue = (int)frm.GetType().InvokeMember("PLValue", System.Reflection.BindingFlags.GetProperty, null, frm, null);
                        if (sCMDs[0] == "addpreset")
                        {
                            // Pre-fills the keyboard with the current RDS name so a new preset
                            // starts with the station name.
                            SDK.Execute("OSKTEXT;" + Radio.RDS_Name);
                        }
                    }
                    iRet = 0;
                    break;

                case "enter":
                    string OSK;
                    double OSKValue;

                    // The keyboard text is parsed as a double, and a failed parse leaves 0.
                    if (currentSkin.Contains("osk.skin")) //OSK INPUT
                    {
                        OSK = (String)frm.GetType().InvokeMember("OskText", System.Reflection.BindingFlags.GetProperty, null, frm, null);
                        double.TryParse(OSK, out OSKValue); //Used for Preset Recall & Tune
                        switch (OSKCode)
                        {
                            case "tune":
                                // Text of the form ".N" (two characters) selects HD subchannel N,
                                // e.g. ".2" selects 2. TunerType always reports HDRadio, so the
                                // inner check always passes.
                                if (OSK.StartsWith(".") && OSK.Length == 2)
                                {
                                    if (TunerType == TunerTypes.HDRadio)
                                    {
                                        double.TryParse(OSK.Substring(1), out OSKValue);
                                        Radio.HDRadioSubChannelSelect((int)OSKValue);
                                    }
                                }
                                else
                                {
                                    // Values below AM_L_FREQ are taken as MHz and multiplied by
                                    // 100, e.g. 98.5 becomes 9850. Larger values are used as
                                    // typed.
                                    Radio.RadioTune((int)(OSKValue < Radio.AM_L_FREQ ? OSKValue * 100 : OSKValue));//Checks for KHz or MHz
                                }
                                break;
                            case "preset":
                                Presets.RPresetRecall((int)OSKValue);
                                break;
                            case "addpreset":
                                Presets.RPresetAdd(OSK);
                                // Each preset change is saved to the cache path under the current
                                // local flag, and the player form is then redrawn.
                                Presets.RSavePresets("", _CachePath, _LocalMode);
                                Refresh(ref rPForm);
                                break;
                            case "editpreset":
                                Presets.RPresetEdit(OSK, PLValue);
                                Presets.RSavePresets("", _CachePath, _LocalMode);
                                Refresh(ref rPForm);
                                break;
                        }
                    }
                    else if (currentSkin == PresetDeleteConfigSkin) //Calls radio_Player.skin -> Delete Preset
                    {
                        Presets.RPresetDelete(ref rPForm);
                        Presets.RSavePresets("", _CachePath, _LocalMode);
                        Refresh(ref rPForm);
                    }
                    // Pending keyboard state is cleared after every "enter", so a second "enter"
                    // does not repeat the action.
                    PLValue = -1;
                    OSKCode = "";
                    iRet = 0;
                    break;

                case "movepreset":
                    // Needs exactly one argument, "up" or "down". Anything else leaves iRet at -1,
                    // which returns 0 and skips the search-mode checks below.
                    if (sCMDs.Length == 2)
                    {
                        sCMDs[1] = sCMDs[1].ToLower();
                        switch (sCMDs[1])
                        {
                            case "up":
                                Presets.RMovePreset(ref rPForm, true);
                                iRet = 2;
                                break;
                            case "down":
                                Presets.RMovePreset(ref rPForm, false);
                                iRet = 2;
                                break;
                        }
                    }
                    break;

                case "fineup":
                    Radio.RadioFineUp();
                    iRet = 2;
                    break;

                case "finedown":
                    Radio.RadioFineDown();
                    iRet = 2;
                    break;

                case "freq-":
                    // freq-/freq+ follow SeekMode only, while next/prev also honour PresetMode.
                    if (_SeekMode) Radio.RadioSeekDown(); else Radio.RadioFineDown();
                    iRet = 2;
                    break;

                case "freq+":
                    if (_SeekMode) Radio.RadioSeekUp(); else Radio.RadioFineUp();
                    iRet = 2;
                    break;

                case "next":
                case "rrnext":
                    // Priority is preset mode, then seek mode, then a fine step.
                    if (_PresetMode) Presets.RPresetUp();
                    else if (_SeekMode) Radio.RadioSeekUp();
                    else Radio.RadioFineUp();
                    iRet = 2;
                    break;

                case "prev":
                case "rrprev":
                    if (_PresetMode) Presets.RPresetDown();
                    else if (_SeekMode) Radio.RadioSeekDown();
                    else Radio.RadioFineDown();
                    iRet = 2;
                    break;

                case "tuneup":
                    Radio.RadioTuneUp();
                    iRet = 2;
                    break;

                case "tunedown":
                    Radio.RadioTuneDown();
                    iRet = 2;
                    break;

                case "seekup":
                    Radio.RadioSeekUp();
                    iRet = 2;
                    break;

                case "seekdown":
                    Radio.RadioSeekDown();
                    iRet = 2;
                    break;

                case "seekmode":
                    _SeekMode = !_SeekMode;
                    iRet = 2;
                    break;

                case "scan":
                    {
                        // The first press starts scanning and any later press stops whichever
                        // search is running. The interval comes from a host value in seconds, e.g.
                        // "5" gives 5000 ms, and an unreadable or zero value gives 10000 ms. The
                        // first seek runs right away instead of waiting one interval.
                        if (_SearchMode == SModes.Disabled)
                        {
                            _SearchMode = SModes.Scan;

                            int n;
                            int.TryParse(SDK.GetInfo("=$scansecs$"), out n); //Handle null variable from GENERA 
                            n = n * 1000;
                            if (n == 0) { n = 10000; }
                            _SurfTimer.Interval = n;
                            _SurfTimer.Enabled = true;

                            Radio.RadioSeekUp();
                        }
                        else
                        {
                            StopSearchMode();
                        }
                    }
                    iRet = 2;
                    break;

                case "surf":
                    {
                        if (_SearchMode == SModes.Disabled)
                        {
                            // Same toggle and timing as scan, but each tick steps to the next
                            // preset instead of seeking.
                            _SearchMode = SModes.Surf;

                            int n;
                            int.TryParse(SDK.GetInfo("=$scansecs$"), out n); //Handle null variable from GENERA 
                            n = n * 1000;
                            if (n == 0) { n = 10000; }
                            _SurfTimer.Interval = n;
                            _SurfTimer.Enabled = true;

                            Presets.RPresetUp();
                        }
                        else
                        {
                            StopSearchMode();
                        }
                    }
                    iRet = 2;
                    break;

                case "mono":
                    Radio.RadioMonoToggle();
                    iRet = 2;
                    break;

                case "radiomute":
                    // "on"/"true" and "off"/"false" set mute, other arguments are ignored, and
                    // with no argument the mute state is toggled.
                    if (sCMDs.Length == 2)
                    {
                        sCMDs[1] = sCMDs[1].ToLower();
                        if (sCMDs[1] == "on" || sCMDs[1] == "true")
                            Radio.RadioMuteSet(true);
                        else if (sCMDs[1] == "off" || sCMDs[1] == "false")
                            Radio.RadioMuteSet(false);
                    }
                    else Radio.RadioMuteToggle();
                    iRet = 2;
                    break;

                case "radioreset":
                    // Restarting through StopRadio also cancels any running search.
                    StopRadio();
                    StartRadio();
                    iRet = 2;
                    break;

                case "rtune":
                    if (sCMDs.Length == 2)
                    {
                        if (sCMDs[1] != "")
                        {
                            // An argument with '.' or ',' is read as a decimal and multiplied by
                            // 100 (e.g. "98.5" gives 9850). Otherwise it is used as is (e.g.
                            // "9850"). A failed parse gives 0, and nothing is tuned.
                            if (sCMDs[1].Contains(".") || sCMDs[1].Contains(","))
                            {
                                decimal n;
                                decimal.TryParse(sCMDs[1], out n); 
                                n *= 100;
                                if (n != 0) { Radio.RadioTune((int)n); }
                            }
                            else
                            {
                                int n;
                                int.TryParse(sCMDs[1], out n); //Handle null variable from GENERA 
                                if (n != 0) { Radio.RadioTune(n); }
                            }
                        }
                    }
                    iRet = 2;
                    break;

                case "presetmode":
                    _PresetMode = !_PresetMode;
                    iRet = 2;
                    break;

                case "presetup":
                    Presets.RPresetUp();
                    iRet = 2;
                    break;

                case "presetdown":
                    Presets.RPresetDown();
                    iRet = 2;
                    break;

                case "delpreset":
                    // With a skin name, CMD is rewritten to "menu;skin" (passed by ref) and 3 is
                    // returned, so the host opens a confirmation. The delete then happens on that
                    // skin's "enter". Without an argument the selected preset is deleted at once.
                    if (sCMDs.Length == 2) {
                        PresetDeleteConfigSkin = sCMDs[1]; //Stored to call when skin dispatches an enter command
                        CMD = "menu;" + sCMDs[1]; //Opens an OSK with current values to allow to user confirm the delete
                        iRet = 3;
                    }
                    else
                    {
                        Presets.RPresetDelete(ref rPForm);
                        Presets.RSavePresets("", _CachePath, _LocalMode);
                        Refresh(ref rPForm);
                        iRet = 2;
                    }
                    break;

                case "local":
                    // The current list is saved under the old mode before the flag flips, and the
                    // list for the new mode is then loaded. Saving after the flip would overwrite
                    // the other list.
                    Presets.RSavePresets("", _CachePath, _LocalMode);
                    _LocalMode = !_LocalMode;
                    Presets.RLoadPresets("", _CachePath, _LocalMode);
                    Refresh(ref rPForm);
                    iRet = 2;
                    break;

                case "loadpresets":
                case "loadlist":
                    // Loading a named list always switches to local mode so it is kept apart from
                    // the normal list.
                    if (sCMDs.Length == 2)
                    {
                        _LocalMode = true;
                        Presets.RLoadPresets(sCMDs[1], CachePath, _LocalMode);
                        Refresh(ref rPForm);
                    }
                    iRet = 2;
                    break;

                case "clearpresets":
                    Presets.RClearPresets();
                    Presets.RSavePresets("", _CachePath, _LocalMode);
                    Refresh(ref rPForm);
                    iRet = 2;
                    break;

                // The first press saves the normal list (if not already local), switches to local
                // mode, empties it, tunes to the bottom of FM and starts a 1 s timer. The timer
                // handler then fills the list. A second press stops the search.
                case "searchpresets":
                    if (_SearchMode == SModes.Disabled)
                    {
                        _SearchMode = SModes.PresetLearn;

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
                    else
                    {
                        StopSearchMode();
                    }
                    iRet = 2;
                    break;

                case "loadpreset":
                    if ((sCMDs.Length == 2) && (sCMDs[1] != ""))
                    {
                        // Reads a stored frequency by name from the config path and tunes to it.
                        int iFreq = Presets.RLoadFMPreset(sCMDs[1], _ConfigPath);
                        Radio.RadioTune(iFreq);
                    }
                    iRet = 2;
                    break;

                case "savepreset":
                    if ((sCMDs.Length == 2) && (sCMDs[1] != ""))
                        Presets.RSaveFMPreset(sCMDs[1], _ConfigPath, Radio.CurrentFreq);
                    iRet = 2;
                    break;

                case "hdsub":
                    if ((sCMDs.Length == 2) && (sCMDs[1] != ""))
                    {
                        int iSub;
                        // A non-numeric argument selects subchannel 0.
                        int.TryParse(sCMDs[1], out iSub);
                        Radio.HDRadioSubChannelSelect(iSub);
                    }
                    iRet = 2;
                    break;

                case "band":
                    Radio.Band();
                    iRet = 2;
                    break;

                default: break;
            }

            // Runs after every command that gets past the guard, including unknown ones, so the
            // player form's preset highlight follows the current frequency.
            Presets.RCheckPreset(ref rPForm);
            if (iRet != -1)
            {
                // Any handled command cancels preset learning except searchpresets itself. Surf is
                // cancelled unless the command is surf, scan, seekup or freq+. Scan is not
                // cancelled here.
                switch (_SearchMode)
                {
                    case SModes.PresetLearn:
                        if (sCMDs[0] != "searchpresets")
                            StopSearchMode();
                        break;
                    case SModes.Surf:
                        if ((sCMDs[0] != "surf") &&
                            (sCMDs[0] != "scan") &&
                            (sCMDs[0] != "seekup") &&
                            (sCMDs[0] != "freq+")) StopSearchMode();
                        break;
                }
            }
            else iRet = 0;
            return iRet;
        }

        #endregion

        #region Return Label

        /// <summary>
        /// Return a label value back to GENERA.DLL. LBL is the command that needs to be return and FMT is the format of the label
        /// </summary>
        public string ReturnLabel(ref string LBL, string FMT)
        {
            // The first switch answers whether or not the radio is active. The tag/track labels
            // further down are answered only when active, and they then clear LBL through the ref
            // parameter.
            string currentFreq;

            string sRet = "";
            switch (LBL.ToLower())
            {
                case "fmam":
                    // FM is any frequency at or above FM_L_FREQ; anything lower counts as AM.
                    if (Radio.CurrentFreq >= Radio.FM_L_FREQ) { currentFreq = "FM"; } else { currentFreq = "AM"; }
                    sRet = currentFreq; //Tests for MHz = FM and KHz = AM
                    break;

                case "mhzkhz":
                    if (Radio.CurrentFreq >= Radio.FM_L_FREQ) { currentFreq = "MHz"; } else { currentFreq = "KHz"; }
                    sRet = currentFreq;
                    break;

                case "frequency":
                case "frequence":
                    // FM frequencies are held as MHz times 100 and shown with one decimal, e.g.
                    // 9850 becomes "98.5". AM values are shown as integers.
                    if (Radio.CurrentFreq >= Radio.FM_L_FREQ) { currentFreq = string.Format("{0:0.0}", ((decimal)Radio.CurrentFreq / 100)); } else { currentFreq = Radio.CurrentFreq.ToString(); }
                    sRet = currentFreq;
                    break;

                case "rsignal":
                    // The raw value is divided by 65535 and formatted as a whole percent, e.g.
                    // 32768 gives "50%".
                    sRet = string.Format("{0:0%}", (decimal)Radio.RSignal / 65535);
                    break;

                case "station":
                case "radioname":
                    {
                        // A preset number of 0 or less means no current preset, and the label
                        // stays empty.
                        if (Presets.RPreset > 0)
                            sRet = Presets.PlayListNames(Presets.RPreset);
                        break;
                    }

                case "preset":
                case "radionumber":
                    {
                        if (Presets.RPreset > 0)
                            sRet = Presets.RPreset.ToString();
                        break;
                    }

                case "rdsname":
                    sRet = Radio.RDS_Name;
                    break;

                case "rdstext":
                    sRet = Radio.RDS_Text;
                    break;

                case "rdspty":
                case "pty":
                    sRet = Radio.RDS_PTY;
                    break;

                case "rdsptystring":
                    sRet = Radio.RDS_PTY_String;
                    break;

                case "rdspi":
                    sRet = Radio.RDS_PI;
                    break;

                // The HD short and long names are served from the same fields as the RDS name and
                // text.
                case "hdsname":
                    sRet = Radio.RDS_Name;
                    break;

                case "hdlname":
                    sRet = Radio.RDS_Text;
                    break;

                case "hdartist":
                    sRet = Radio.HDArtist(Radio.HDSubChannel);
                    break;

                case "hdartist1":
                case "hdartist2":
                case "hdartist3":
                case "hdartist4":
                case "hdartist5":
                case "hdartist6":
                    // The last character of the label picks the subchannel, e.g. "hdartist3" asks
                    // for subchannel 3.
                    sRet = Radio.HDArtist(int.Parse(LBL.Substring(LBL.Length - 1)));
                    break;

                case "hdtitle":
                    sRet = Radio.HDTitle(Radio.HDSubChannel);
                    break;

                case "hdtitle1":
                case "hdtitle2":
                case "hdtitle3":
                case "hdtitle4":
                case "hdtitle5":
                case "hdtitle6":
                    sRet = Radio.HDTitle(int.Parse(LBL.Substring(LBL.Length - 1)));
                    break;

                case "hdtrackname":
                    sRet = Radio.HDArtist(Radio.HDSubChannel) + " - " + Radio.HDTitle(Radio.HDSubChannel);
                    break;

                case "hdtrackname1":
                case "hdtrackname2":
                case "hdtrackname3":
                case "hdtrackname4":
                case "hdtrackname5":
                case "hdtrackname6":
                    // Builds "artist - title" for the subchannel given by the label's last digit.
                    int iIndex = int.Parse(LBL.Substring(LBL.Length - 1));
                    sRet = Radio.HDArtist(iIndex) + " - " + Radio.HDTitle(iIndex);
                    break;

                case "hdsub":
                    sRet = Radio.HDSubChannel.ToString();
                    break;

                case "hdsubcount":
                    sRet = Radio.HDSubCount.ToString();
                    break;

                case "hdsignal":
                    sRet = string.Format("{0:0%}", (decimal)Radio.HDSignal / 65535);
                    break;
            }
            if (IsActive)
            {
                switch (LBL.ToLower())
                {
                    case "tagartist":
                        // HD metadata is used when HD is active; otherwise the RDS name and text
                        // stand in for artist and title.
                        if (Radio.HDActive) { sRet = Radio.HDArtist(Radio.HDSubChannel); LBL=""; }
                        else { sRet = Radio.RDS_Name; LBL = ""; }
                        break;
                    case "tagalbum":
                    case "tagtitle":
                        if (Radio.HDActive) { sRet = Radio.HDTitle(Radio.HDSubChannel); LBL = ""; }
                        else { sRet = Radio.RDS_Text; LBL = ""; }
                        break;
                    case "trackname":
                    case "audiotrack":
                        // Same frequency formatting as the "frequency" label. A preset name is
                        // appended when one is set and non-empty, e.g. "98.5 - Name".
                        if (Radio.CurrentFreq >= Radio.FM_L_FREQ)
                        {
                            currentFreq = string.Format("{0:0.0}",(float)Radio.CurrentFreq/100); 
                        }
                        else
                        {
                            currentFreq = Radio.CurrentFreq.ToString(); 
                        }
                        sRet = currentFreq;
                        if((Presets.RPreset > 0) && (Presets.PlayListNames(Presets.RPreset) != ""))
                        {
                            sRet += (" - " + Presets.PlayListNames(Presets.RPreset));
                        }
                        LBL = "";
                        break;
                    case "tracknumber":
                        if (Presets.RPreset > 0)
                        {
                            sRet =Presets.RPreset.ToString();
                        }
                        LBL = "";
                        break;
                }
            }
            return (sRet);
        }

        #endregion

        #region Return Slider

        /// <summary>
        /// Return slider position to GENERA.DLL. Return a value of -1 to show the pointer off the slider
        /// </summary>
        public int ReturnSlider(ref string SLD)
        {
            // Returns raw signal values for the two known sliders and -1 for anything else.
            int iRet = -1;
            switch (SLD.ToLower())
            {

                case "rsignal":
                    iRet = Radio.RSignal;
                    break;

                case "hdsignal":
                    iRet = Radio.HDSignal;
                    break;
            }
            return (iRet);
        }

        #endregion

        #region Return Indicators

        /// <summary>
        /// Return an Indicator value back to GENERA.DLL. IND is the command that needs to be return 
        /// </summary>
        /// <param name="IND"></param>
        /// <returns></returns>
        /// 
        public string ReturnIndicatorEx(ref string IND)
        {
            // Boolean values come back as "True"/"False" from bool.ToString. The stereo indicator
            // is always "False".
            string sRet = "";
            switch (IND.ToLower())
            {
                case "stereo":
                    sRet = "False";
                    break;

                case "fmam":
                    sRet = (Radio.CurrentFreq >= Radio.FM_L_FREQ).ToString();
                    break;

                case "rdsta":
                    sRet = Radio.RDS_TA.ToString();
                    break;

                case "rdstp":
                    sRet = Radio.RDS_TP.ToString();
                    break;

                case "rdsms":
                    sRet = Radio.RDS_MS.ToString();
                    break;

                case "radioart":
                    // Each poll of this indicator repeats the file lookups in GetArtwork.
                    sRet = GetArtwork();
                    break;

                case "presetmode":
                    sRet = _PresetMode.ToString();
                    break;

                case "seekmode":
                    sRet = _SeekMode.ToString();
                    break;

                case "local":
                    sRet = _LocalMode ? "True" : "False";
                    break;

                case "scan":
                    sRet = (_SearchMode == SModes.Scan) ? "True" : "False";
                    break;

                case "surf":
                    sRet = (_SearchMode == SModes.Surf) ? "True" : "False";
                    break;

                case "searchpresets":
                    sRet = (_SearchMode == SModes.PresetLearn) ? "True" : "False";
                    break;

                case "hdactive":
                    sRet = Radio.HDActive.ToString();
                    break;
            }
            return (sRet);
        }

        #endregion

        #region Internal Functions

        /// <summary>
        /// Besides stopping the timer and resetting the mode, this forgets rPForm, so the next
        /// command from a player form registers it again.
        /// </summary>
        private void StopSearchMode()
        {
            _SurfTimer.Enabled = false;
            _SearchMode = SModes.Disabled;
            rPForm = null;
        }

        private void _SurfTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While inactive, ticks are ignored but the timer keeps running.
            if (!IsActive) return;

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
                    {
                        // Ticks where the frequency has not changed since the previous one do
                        // nothing.
                        if (Radio.CurrentFreq != LastFreq)
                        {
                            LastFreq = Radio.CurrentFreq;

                            int iFreq;
                            // Learning stops as soon as the seek lands on a frequency already
                            // stored. Preset frequencies are strings, and an unreadable entry
                            // counts as 0.
                            for (int n = 1; n <= Presets.RPresetCount; n++)
                            {
                                int.TryParse(Presets.PlayListFreqs(n), out iFreq);
                                if (Radio.CurrentFreq == iFreq)
                                {
                                    StopSearchMode();
                                    return;
                                }
                            }
                            // Only frequencies strictly between the FM bounds are added. With 3
                            // presets stored, the new one is named "Preset 4" and row index 3 is
                            // added to the player list.
                            if (Radio.CurrentFreq > Radio.FM_L_FREQ && Radio.CurrentFreq < Radio.FM_U_FREQ)  //Only if FM freq
                            {
                                Presets.RPresetAdd("Preset " + (Presets.RPresetCount + 1).ToString());
                                Presets.RListAdd(ref rPForm, Presets.RPresetCount - 1);
                                Presets.RCheckPreset(ref rPForm);
                            }

                            // Seeks on to the next station; the next tick that sees a new
                            // frequency handles it.
                            Radio.RadioSeekUp();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Lowercased command waiting for the keyboard's "enter"; cleared after each "enter".
        /// </summary>
        private string OSKCode="";
        /// <summary>
        /// Player list position captured with the pending command; -1 when there is none.
        /// </summary>
        private int PLValue = -1;
        /// <summary>
        /// Skin name from "delpreset;skin". An "enter" from that skin confirms the delete.
        /// </summary>
        private string PresetDeleteConfigSkin;
        /// <summary>
        /// Static, so every instance shares the same player form reference.
        /// </summary>
        static object rPForm;
        /// <summary>
        /// Static and never reset when learning starts; it only records the last frequency the
        /// learn handler acted on.
        /// </summary>
        static int LastFreq = 0;
        #endregion
    }
}
