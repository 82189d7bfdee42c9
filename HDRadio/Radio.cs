/*
 * Drives a serial-port HD Radio tuner through a single static HDRadioComm.HDRadio object and keeps
 * the last state it reported in static fields for the host to read. RadioStart reads the port and
 * hardware settings, subscribes every tuner event handler and opens the port; the port-opened
 * handler powers the tuner on, and the powered-on handler sets volume, may start audio capture and
 * tunes if the radio is active. Later events overwrite the frequency, signal, RDS and HD text
 * fields that the properties expose. Commands such as tuning, seeking and muting expect RadioStart
 * to have created MyHDRadio first.
 */
using System;
using System.Globalization;

namespace HDRadio
{
    public static class Radio
    {
        public const int AM_L_FREQ = 530;
        public const int AM_U_FREQ = 1710;
        public const int FM_L_FREQ = 8790;
        public const int FM_U_FREQ = 10790;
        /// <summary>
        /// FM values are stored as the frequency times 100 (8790 becomes "87.9 FM" in RadioTune);
        /// AM values are the plain number placed before " AM".
        /// </summary>
        public static int CurrentFreq = 0;
        /// <summary>
        /// Last frequencies confirmed by a tuned event per band; 0 means none yet, and Band then
        /// falls back to the lower band edge.
        /// </summary>
        public static int LastFMFreq = 0;
        public static int LastAMFreq = 0;
        public static bool CurrentMuteState;
        public static bool Active = false;
        /// <summary>
        /// Set through Setfrm; when non-null, each tuned event re-checks the preset highlight on
        /// this form.
        /// </summary>
        static Object rPForm; //Refernce for Preset Form
        static RRRadio _RRRadio;
        /// <summary>
        /// Reset to false on each power-on and set true by the first tuned event, so RadioActive
        /// only sends its own tune when the tuner has not yet reported a station.
        /// </summary>
        static bool RadioFirstTuned = false;
        static bool RadioDebug = false;
        static HDRadioComm.HDRadio MyHDRadio;
        /// <summary>
        /// Zero until RadioStart reads it; -1 marks no configured tuner, and values of 0 or below
        /// end RadioStart before any tuner object is made.
        /// </summary>
        static int HDPort;

        static bool UsingExternalAudioCapture = false;

        #region Tuner Variables
        //---Common Tuner Variables
        static int _RSignal = 0; // 0 thru 65535; 0 = Lowest, 65535 = highest;
        /// <summary>
        /// Set when RadioStart throws, so RadioCheck reports the control assembly as unregistered.
        /// </summary>
        static bool HDNotRegistered = false;
        /// <summary>
        /// Set by the radio-not-found event and reported by RadioCheck.
        /// </summary>
        static bool HDNotFound = false;
        #endregion

        #region HD Specfic Tuner Variables
        //---HD Specific Tuner Variables
        static int _HDSignal = 0; // 0 thru 65535; 0 = Lowest, 65535 = highest;
        static bool _HDActive = false;
        static bool _HDStreamLock = false;
        static int _HDSubCount = 0;
        static int _HDSubChannel = 0;

        static bool _RDSEnabled = false;
        static bool _RDSTA = false;
        static bool _RDSTP = false;
        static bool _RDSMS = false;
        static string _RDSPI = "";
        static string _RDSPTY = "";
        static string _RDSPTYString = "";
        static string _RDSText = "";
        static string _RDSName = "";

        /// <summary>
        /// Slots 1 to 6 are filled by the artist and title events from the digit at the start of
        /// each message; the accessors never return slot 0.
        /// </summary>
        static string[] _HDArtist = new string[7];
        static string[] _HDTitle = new string[7];


        #endregion
        static Audio myHDAudio;
        /// <summary>
        /// Output goes to the host log only while RadioDebug is true, which RadioStart loads from
        /// the RadioDebug or HDDebug setting.
        /// </summary>
        static public void DoLog(string message)
        {
            if (RadioDebug)
            {
                SDK.DoLog ("HDRadio---> " + message);
            }
        }

        /// <summary>
        /// Checks run in a fixed order, so only the first problem found is shown: disabled port,
        /// then tuner not found, then unregistered assembly; true is returned only when none
        /// applies.
        /// </summary>
        static public bool RadioCheck()
        {
            bool bReturn = false;
            if (HDPort == -1)
            {
                // A port of -1 means no tuner is configured. No error screen is shown, and as no
                // tuner object is made, the radio is not available.
                return false; //Prevents multiple requests to the port, if there is nothing there.
            }
            else if(HDPort == 0)
            {
                SDK.ErrScrn ("Northwind Tuners", "Device Error", "Sorry, The HDPort is set to 0(Disabled).", -1);
            }
            else if (HDNotFound)
            {
                SDK.ErrScrn ("Northwind Tuners", "Device Error", "Sorry, The HD Radio could not be found. Check comport settings.\nCheck Connections. (Restart Required)", -1);
            }
            else if (HDNotRegistered)
            {
                SDK.ErrScrn("Northwind Tuners", "Device Error", "Sorry, The Northwind Tuners HD Radio Control Assembly is NOT registed.", -1);
            }
            else bReturn = true;
            return bReturn;
        }
        /// <summary>
        /// Event handlers are attached before Open so that the port-opened and powered-on events,
        /// which drive power-up and first tuning, reach this class.
        /// </summary>
        static public void RadioStart(RRRadio mRRRadio)
        {
            _RRRadio = mRRRadio;
            bool isMP3Car = false;

            try
            {
                // Get port number.
                int.TryParse (SDK.GetInfo ("=$radioport$"), out HDPort);
                // The general radio port setting wins; a value of -1 stops setup at once, while 0,
                // a negative value or unparsable text (which TryParse turns into 0) falls back to
                // the HD-specific port setting.
                if (HDPort == -1)
                {
                    return;
                }
                if (HDPort <= 0)
                    int.TryParse (SDK.GetInfo ("=$hdradioport$"), out HDPort);
                if (HDPort <= 0)
                    return;

                // Initialize HDRadio.
                MyHDRadio = new HDRadioComm.HDRadio ();

                MyHDRadio.HDRadioEventCommError += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventCommError);
                MyHDRadio.HDRadioEventSysErrorRadioNotFound += new HDRadioComm.NoParamsEvent (MyHDRadio_HDRadioEventSysErrorRadioNotFound);
                MyHDRadio.HDRadioEventSysPortOpened += new HDRadioComm.NoParamsEvent (MyHDRadio_HDRadioEventSysPortOpened);
                MyHDRadio.HDRadioEventHWPoweredOn += new HDRadioComm.NoParamsEvent (MyHDRadio_HDRadioEventHWPoweredOn);
                MyHDRadio.HDRadioEventHWPoweredOff += new HDRadioComm.NoParamsEvent (MyHDRadio_HDRadioEventHWPoweredOff);
                MyHDRadio.HDRadioEventTunerTuned += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventTunerTuned);
                MyHDRadio.HDRadioEventHDStreamLock += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventHDStreamLock);
                MyHDRadio.HDRadioEventHDCallSign += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventHDCallSign);
                MyHDRadio.HDRadioEventHDSubChannelCount += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventHDSubChannelCount);
                MyHDRadio.HDRadioEventHDSubChannel += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventHDSubChannel);
                MyHDRadio.HDRadioEventHDStationName += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventHDStationName);
                MyHDRadio.HDRadioEventHDArtist += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventHDArtist);
                MyHDRadio.HDRadioEventHDTitle += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventHDTitle);
                MyHDRadio.HDRadioEventHDActive += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventHDActive);

                MyHDRadio.HDRadioEventRDSEnble += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventRDSEnble);
                MyHDRadio.HDRadioEventRDSProgramService += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventRDSProgramService);
                MyHDRadio.HDRadioEventRDSRadioText += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventRDSRadioText);
                MyHDRadio.HDRadioEventRDSGenre += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventRDSGenre);

                MyHDRadio.HDRadioEventHDSignalStrength += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventHDSignalStrength);
                MyHDRadio.HDRadioEventTunerSignalStrength += new HDRadioComm.IntParamsEvent (MyHDRadio_HDRadioEventTunerSignalStrength);
                MyHDRadio.HDRadioEventTunerSeeking += new HDRadioComm.StringParamsEvent (MyHDRadio_HDRadioEventTunerSeeking);

                DoLog("HDRadioPowerOn: Create MyHDRadio");

                // Load debug settings.
                bool.TryParse (SDK.GetInfo ("=$RadioDebug$"), out RadioDebug);
                if (RadioDebug == false)
                    bool.TryParse (SDK.GetInfo ("=$HDDebug$"), out RadioDebug);

                if (MyHDRadio != null)
                {
                    // The hardware type string is compared case-insensitively; any other value
                    // selects the EclipseAAmodule type.
                    isMP3Car = SDK.GetInfo ("=$hdradiotype$").ToLower () == "mp3car";
                    MyHDRadio.RadioType = isMP3Car ? HDRadioComm.HDRadio.HardwareType.MP3Car : HDRadioComm.HDRadio.HardwareType.EclipseAAmodule;

                    UsingExternalAudioCapture = false;

                    if (isMP3Car)
                    {
                        // With this hardware type, a true setting here stops the powered-on
                        // handler from creating its own Audio capture.
                        bool.TryParse (SDK.GetInfo ("=$uselineinplugin$"), out UsingExternalAudioCapture);
                        DoLog("Mp3Car.com Tuner, using external audio capture: " + UsingExternalAudioCapture.ToString());
                    }
                     
                    MyHDRadio.ComPort = HDPort;

                    MyHDRadio.Open();
                    
                    DoLog("HDRadioPowerOn: MyHDRadio.Open");
                    // The presets loader returns the frequency to resume; the powered-on handler
                    // and RadioActive tune to it, or to the FM lower edge when it is 0.
                    Radio.CurrentFreq = Presets.RLoadPresets("", _RRRadio.CachePath, _RRRadio.LocalMode);

                }
            }
            catch(Exception e)
            {
                // Any exception during setup, including from the tuner library, is recorded as an
                // unregistered assembly rather than rethrown.
                Radio.HDNotRegistered = true;
                DoLog("HDRadioPowerOn: Error-" + e.Message);
            }
        }
        static public void RadioStop()
        {
            // Active is cleared first, so the presets are saved here before the audio capture is
            // stopped and the port closed.
            Active = false;

            if (!Active) 
                Presets.RSavePresets("", _RRRadio.CachePath, _RRRadio.LocalMode);

            if (myHDAudio != null) 
            {
                myHDAudio.Stop();
                myHDAudio = null;
            }
            if (MyHDRadio != null)
            {
                // MyHDRadio is closed but kept, so IsOpen and IsPowered decide whether a later
                // RadioActive call does anything.
                MyHDRadio.Close();
                DoLog("RadioStop: MyHDRadio.Close (DTR Drop, HD Powered off...)");
            }
        }
        static public void RadioActive(bool state)
        {
            Active = state;
            if (Active)
            {
                DoLog("RadioActive: Active = True");
                // Activation only acts once the port is open and the tuner powered; before that,
                // the powered-on handler does the tuning and unmuting instead.
                if (MyHDRadio != null && MyHDRadio.IsOpen && MyHDRadio.IsPowered)
                {
                    if (!RadioFirstTuned)
                    {
                        // A stored frequency of 0 means nothing to resume, so the FM lower edge
                        // 8790 is used.
                        if (Radio.CurrentFreq != 0)
                            Radio.RadioTune(Radio.CurrentFreq);
                        else
                            Radio.RadioTune(Radio.FM_L_FREQ);
                    }
                    if (myHDAudio != null && myHDAudio.IsActive) 
                    {
                        myHDAudio.Start();
                    }
                    MyHDRadio.MuteOff();
                    DoLog("RadioActive: Active = True, .MuteOff");
                }
            }
            else
            {
                DoLog("RadioActive: Active = false");
                // Deactivation mutes the tuner and pauses, but keeps, the audio capture, so
                // RadioActive(true) can restart it.
                if (MyHDRadio != null && MyHDRadio.IsPowered)
                {
                    MyHDRadio.MuteOn();
                    if (myHDAudio != null && myHDAudio.IsActive)
                    {
                        myHDAudio.Pause();
                    }
                    DoLog("RadioActive: Active = false, .MuteOn");
                }
            }
            // Presets are saved on each deactivation so a later stop or crash keeps the latest
            // list.
            if (!Active) 
                Presets.RSavePresets("", _RRRadio.CachePath, _RRRadio.LocalMode);
        }
        static public void RadioRefresh(ref Object frm)
        {
            // The preset list is refreshed before the current-preset check, so the check sees the
            // updated entries.
            Presets.RUpdateList(ref frm);
            Presets.RCheckPreset(ref frm);
        }
        static public void RadioMuteSet(bool state)
        {
            // The flag is stored before MyHDRadio is called, so RadioMuteToggle flips the
            // requested state even if the tuner later reports otherwise.
            CurrentMuteState = state;
            DoLog("RadioMuteSet="+CurrentMuteState.ToString());
            if (CurrentMuteState) MyHDRadio.MuteOn();
            else MyHDRadio.MuteOff();
        }
        static public void RadioMuteToggle()
        {
            RadioMuteSet(!CurrentMuteState);
        }
        static public void RadioTune(int F)
        {
            // Zero is the unset frequency and is ignored without sending a command.
            if (F == 0) return;
            // Values from 8790 up are treated as FM: 10150 becomes 101.50M and formats as "101.5
            // FM"; 1010 becomes "1010 AM".
            string freq = F >= FM_L_FREQ ? string.Format( "{0:0.0} FM", F / 100M ) : F.ToString() + " AM";
            // Cultures with a comma decimal separator would produce "101,5 FM", so the comma is
            // replaced to give the dotted form.
            freq = freq.Replace(",", ".");
            MyHDRadio.TuneToFormatedChannel(freq);
            // CurrentFreq is set before the tuner confirms; the tuned event later overwrites it
            // with the frequency the tuner reports.
            CurrentFreq = F;
        }
        static public void RadioSeekUp()
        {
            MyHDRadio.SeekUp(HDRadioComm.HDRadio.HDRadioSeekType.skAll);
        }
        static public void RadioSeekDown()
        {
            MyHDRadio.SeekDown(HDRadioComm.HDRadio.HDRadioSeekType.skAll);
        }
        static public void RadioTuneUp()
        {
            MyHDRadio.TuneUp();
        }
        static public void RadioTuneDown()
        {
            MyHDRadio.TuneDown();
        }
        static public void RadioFineUp()
        {
            int freq;
            bool allowAllFreq = false;

            // A missing or unparsable setting leaves allowAllFreq false, so FM steps keep to
            // values ending in an odd tenth.
            bool.TryParse (SDK.GetInfo("=$allowallfreqs$"), out allowAllFreq);

            freq = CurrentFreq;
            if (freq >= FM_L_FREQ)
            {
                if (allowAllFreq)
                {
                    freq += 10;
                    if (freq > FM_U_FREQ)
                    {
                        freq = FM_L_FREQ;
                    }
                }
                else
                {
                    // The step lands on the next value that leaves 10 modulo 20: 8790 (remainder
                    // 10) goes to 8810, 8800 (remainder 0) goes to 8810, and 8795 (remainder 15)
                    // goes to 8820.
                    freq += (freq % 20 == 10 ? 20 : freq % 20 + 10);
                    if (freq > FM_U_FREQ)
                    {
                        // Wraps past the top: 10790 steps to 10810, which is above 10790, so
                        // tuning goes to 8790.
                        freq = FM_L_FREQ;
                    }
                }

            }
            else
            {
                freq += 10;
                // AM moves in steps of 10 and wraps from 1710 to 530.
                if (freq > AM_U_FREQ)
                {
                    freq = AM_L_FREQ;
                }
            }
            RadioTune(freq);
        }
        static public void RadioFineDown()
        {
            int freq;
            bool allowAllFreq = false;

            bool.TryParse (SDK.GetInfo("=$allowallfreqs$"), out allowAllFreq);

            freq = CurrentFreq;
            if (freq >= FM_L_FREQ)
            {
                if (allowAllFreq)
                {
                    freq -= 10;
                    if (freq < FM_L_FREQ)
                    {
                        freq = FM_U_FREQ;
                    }
                }
                else
                {
                    // Mirror of the upward step: 8810 goes to 8790, 8800 goes to 8790, and 8795
                    // goes down 25 to 8770.
                    freq -= (freq % 20 == 10 ? 20 : freq % 20 + 10);
                    if (freq < FM_L_FREQ)
                    {
                        // Wraps past the bottom: 8790 steps to 8770, which is below 8790, so
                        // tuning goes to 10790.
                        freq = FM_U_FREQ;
                    }
                }
            }
            else
            {
                freq -= 10;
                if (freq < AM_L_FREQ)
                {
                    // AM wraps from 530 down to 1710.
                    freq = AM_U_FREQ;
                }
            }
            RadioTune(freq);
        }
        static public void RadioMonoSet(bool state)
        {
            // Not implemented.
            return;
        }
        static public void RadioMonoToggle()
        {
            // Not implemented.
            return;
        }
        /// <summary>
        /// Returns the HD signal while an HD signal is active and the analog tuner signal
        /// otherwise; both are on the 0 to 65535 scale.
        /// </summary>
        static public int RSignal
        {
            get
            {
                if (_HDActive)
                    return _HDSignal;
                return _RSignal;
            }
        }
        static public string RDS_PTY
        {
            get
            {
                return _RDSPTY;
            }
        }
        static public string RDS_PTY_String
        {
            get
            {
                return _RDSPTYString;
            }
        }
        static public string RDS_PI
        {
            get
            {
                return _RDSPI;
            }
        }
        static public bool RDS_TA
        {
            get
            {
                return _RDSTA;
            }
        }
        static public bool RDS_TP
        {
            get
            {
                return _RDSTP;
            }
        }
        static public bool RDS_MS
        {
            get
            {
                return _RDSMS;
            }
        }
        static public string RDS_Text
        {
            get
            {
                return _RDSText;
            }
            set
            {
                _RDSText = value;
            }
        }
        static public string RDS_Name
        {
            get
            {
                return _RDSName;
            }
            set
            {
                _RDSName = value;
            }
        }

        static public void HDRadioSubChannelSelect(int SubChannel)
        {
            // Sub-channel numbers of 0 or below are ignored without a command.
            if (SubChannel > 0)
            {
                MyHDRadio.HDSubChannelSelect(SubChannel);
            }
        }

        /// <summary>Receives each new Band event from RR</summary>
        static public void Band()
        {
            //Called every time RR received a New Band Event
            if (MyHDRadio.CurrentBand == HDRadioComm.HDRadio.HDRadioBands.rb_AM)
            {
                // The band comes from the tuner, and each band resumes the last frequency its
                // tuned events stored, or its lower edge (530 or 8790) when none was stored.
                if (LastAMFreq == 0)
                    LastAMFreq = AM_L_FREQ;
                RadioTune(LastAMFreq);
            }
            else
            {
                if (LastFMFreq == 0)
                    LastFMFreq = FM_L_FREQ;
                RadioTune(LastFMFreq);
            }
        }

        #region HD Specific Tuner Methods

        /// <summary>
        /// Reports 0 whenever HD is inactive, even if a stale HD signal value remains stored.
        /// </summary>
        static public int HDSignal
        {
            get
            {
                if (_HDActive)
                    return _HDSignal;
                return 0;
            }
        }

        static public bool HDActive
        {
            get
            {
                return _HDActive;
            }
        }
        static public int HDSubChannel
        {
            get
            {
                return _HDSubChannel;
            }
        }
        static public int HDSubCount
        {
            get
            {
                return _HDSubCount;
            }
        }
        static public string HDArtist(int index)
        {
            // Indexes outside 1 to 6 give an empty string instead of throwing.
            if(index > 0 && index < 7)
            return _HDArtist[index];
            return "";
        }
        static public string HDTitle(int index)
        {
            if (index > 0 && index < 7)
            return _HDTitle[index];
            return "";
        }

        #endregion

        #region Event handlers
        static private void MyHDRadio_HDRadioEventCommError(string message)
        {
            DoLog("HDRadioEventCommError: Error= " + message);
        }
        static private void MyHDRadio_HDRadioEventSysErrorRadioNotFound()
        {
            HDNotFound = true;
            DoLog("HDRadioEventSysErrorRadioNotFound");
            // Besides flagging the state for RadioCheck, the error screen is shown at once when
            // the event arrives.
            SDK.ErrScrn("Northwind Tuners", "HD Radio Error", "Sorry, The HD Radio could not be found. Check comport settings", -1);
        }
        static private void MyHDRadio_HDRadioEventSysPortOpened()
        {
            DoLog("HDRadioEventSysPortOpened: .PowerOn");
            // Powering on from this handler makes the powered-on handler below the next step of
            // start-up.
            MyHDRadio.PowerOn();
        }
        static private void MyHDRadio_HDRadioEventHWPoweredOn()
        {
            DoLog("HDRadioEventHWPoweredOn");

            int volume;
            // Default volume depends on the hardware type; a non-zero hdvolume setting overrides
            // it, and an unparsable one parses to 0 and keeps the default.
            if (MyHDRadio.RadioType == HDRadioComm.HDRadio.HardwareType.MP3Car)
            {
                volume = 70;
            }
            else
            {
                volume = 75;
            }
            int configVolume;
            int.TryParse(SDK.GetInfo("=$hdvolume$"), out configVolume);
            if (configVolume != 0)
                volume = configVolume;
            MyHDRadio.SetVolume(volume);
            DoLog("HDRadioEventHWPoweredOn.Setting Volume=" + volume.ToString());

            String[] FWStrings = MyHDRadio.HDTunerInfo;
            // The library's own Audio capture is only made for this hardware type, when the second
            // tuner info string is exactly this firmware text and external capture is off.
            if ((MyHDRadio.RadioType == HDRadioComm.HDRadio.HardwareType.MP3Car) && (FWStrings[1] == "HDSDKV1.12Beta1 HMA1.0.13") && (UsingExternalAudioCapture == false))
            {
                myHDAudio = new Audio();
                if (myHDAudio.DeviceExists)
                {
                    myHDAudio.Start();
                    DoLog("Created audio capture");
                }
            }
            // After each power-on the tuner has not yet reported a station, so RadioActive may
            // tune again.
            RadioFirstTuned = false; 
            if (Active)
            {
                if (Radio.CurrentFreq != 0)
                    Radio.RadioTune(Radio.CurrentFreq);
                else
                    Radio.RadioTune(Radio.FM_L_FREQ);
                MyHDRadio.MuteOff();
                DoLog("HDRadioEventHWPoweredOn: Active = True, MuteOff");
                DoLog("HDRadioEventHWPoweredOn: Active = True, tune to " + Radio.CurrentFreq.ToString());
            }
        }
        static private void MyHDRadio_HDRadioEventHWPoweredOff()
        {
            DoLog("HDRadioEventHWPoweredOff");
        }

        
        static private void MyHDRadio_HDRadioEventTunerTuned(string message)
        {
            DoLog("HDRadioEventTunerTuned: TUNED to " + message);
            RadioFirstTuned = true; 
            // The message carries the band suffix: "101.5 FM" is parsed with the invariant culture
            // to 101.5 and stored as 10150, while "1010 AM" is stored as 1010; unparsable text
            // stores 0.
            if (message.EndsWith("FM"))
            {
                message = message.Replace(" FM","");
                decimal freq;
                decimal.TryParse(message, NumberStyles.Number, CultureInfo.InvariantCulture, out freq);
                Radio.CurrentFreq = (int)(freq * 100);
                Radio.LastFMFreq = Radio.CurrentFreq;
            }
            else
            {
                message = message.Replace(" AM", "");
                Int32.TryParse(message, out Radio.CurrentFreq);
                Radio.LastAMFreq = Radio.CurrentFreq;
            }

            // Text from the previous station is cleared so it is not shown against the new one.
            _RDSText = "";
            _RDSName = "";

            if (rPForm!= null)
            {
                // In preset-learn search mode the preset check is skipped on each tuned event.
                if (_RRRadio.SearchMode != RRRadio.SModes.PresetLearn)
                    Presets.RCheckPreset(ref rPForm);
            }
     
        }
        static private void MyHDRadio_HDRadioEventHDStreamLock(int state)
        {
            //  0 = Unlocked
            //  1 = Locked
            _HDStreamLock = (state == 1);
            DoLog("HD Radio Stream Lock:" + _HDStreamLock.ToString());
        }

        static private void MyHDRadio_HDRadioEventHDCallSign(string message)
        {
            DoLog("HD Radio Call Sign: " + message);
            _RDSName = message;
        }
        static private void MyHDRadio_HDRadioEventHDSubChannelCount(int count)
        {
            DoLog("HD Radio Sub Count: " + count.ToString());
            _HDSubCount = count;
        }
        static private void MyHDRadio_HDRadioEventHDSubChannel(int state)
        {
            DoLog("HD Radio Sub Channel: " + state.ToString());
            _HDSubChannel = state;
        }
        static private void MyHDRadio_HDRadioEventHDStationName(string message)
        {
            DoLog("HD Radio Station text: " + message);
            _RDSText = message;
        }
        static private void MyHDRadio_HDRadioEventHDArtist(string message)
        {
            DoLog("Artist: " + message);
            int i;
            // The first character is read as the slot digit and the text starts after the next
            // character, so "3 Song" stores "Song" in slot 3; a non-digit gives slot 0.
            Int32.TryParse(message.Substring(0,1), out i);
             _HDArtist[i]= message.Substring(2);
        }
        static private void MyHDRadio_HDRadioEventHDTitle(string message)
        {
            DoLog("Title: " + message);
            int i;
            Int32.TryParse(message.Substring(0, 1), out i);
            _HDTitle[i] = message.Substring(2);
        }
        static private void MyHDRadio_HDRadioEventHDActive(int state)
        {
            _HDActive = (state == 1);
            DoLog ("HDActive: " + _HDActive.ToString());

            // When HD drops out, artist and title slots 1 to 6 and the station text are cleared;
            // when it returns, the sub-channel is reset to 1 until the tuner reports another.
            if (_HDActive == false)
            {
                for (int i = 1; i <= 6; ++i)
                {
                    _HDArtist[i] = "";
                    _HDTitle[i] = "";
                }
                _RDSText = "";
                _RDSName = "";
            }
            else
            {
                _HDSubChannel = 1;
            }
        }
        static private void MyHDRadio_HDRadioEventRDSEnble(int state)
        {
            _RDSEnabled = (state == 1);
            DoLog ("RDS Enabled: " + _RDSEnabled.ToString());

            // Disabling RDS clears the name and text, which the HD call-sign and station-name
            // events also write.
            if(_RDSEnabled == false)
            {
                _RDSName = "";
                _RDSText = "";
            }
        }
        static private void MyHDRadio_HDRadioEventRDSProgramService(string message)
        {
            _RDSName = message;
            DoLog("RDS Station Name: " + _RDSName);
        }
        static private void MyHDRadio_HDRadioEventRDSRadioText(string message)
        {
            _RDSText = message;
            DoLog("RDS Text: " + _RDSText);
        }
        static private void MyHDRadio_HDRadioEventRDSGenre(string message)
        {
            _RDSPTYString = message;
        }
        static private void MyHDRadio_HDRadioEventHDSignalStrength(int state)
        {
            // Scales the reading against the tuner's maximum: a reading equal to half of
            // HDSignalLevelMax gives 32767.
            _HDSignal = (int)((decimal)state / MyHDRadio.HDSignalLevelMax * 65535M);
        }
        static private void MyHDRadio_HDRadioEventTunerSignalStrength(int state)
        {
            // Readings are clamped to 3000 and a reading of 0 is treated as 3000, so 1500 gives
            // 32767 and both 0 and 3000 give 65535.
            if (state == 0) state = 3000;
            if (state > 3000) state = 3000;

            _RSignal = (int)(state / 3000M * 65535M);
        }
        static private void MyHDRadio_HDRadioEventTunerSeeking(string message)
        {
            DoLog("HD Radio Seeking: " + message);

            // Seeking updates CurrentFreq with the same parsing as the tuned event but leaves
            // LastFMFreq and LastAMFreq alone, so only stations the tuner settles on are
            // remembered per band.
            if (message.EndsWith("FM"))
            {
                message = message.Replace(" FM","");
                decimal freq;
                decimal.TryParse(message, NumberStyles.Number, CultureInfo.InvariantCulture, out freq);
                Radio.CurrentFreq = (int)(freq * 100);
            }
            else
            {
                message = message.Replace(" AM","");
                Int32.TryParse(message, out Radio.CurrentFreq);
            }
        }

        static public void Setfrm(ref Object frm)
        {
            // The stored reference is what the tuned handler passes to the preset check.
            rPForm = frm;
        }
        #endregion

    }



}
