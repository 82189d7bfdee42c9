using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using DABRadio;
using System.Xml.Serialization;

namespace Venice5
{
    public static class Radio
    {
        public const int FM_L_FREQ = 8770;
        public const int FM_U_FREQ = 10800;

        public static int CurrentFreq;
        public static RadioBand CurrentBand;
        public static int LastFMFreq;
        public static int LastAMFreq;
        public static bool CurrentMuteState;
        public static bool Active;

        static object rPForm;
        static RRRadio _RRRadio;

        static bool RadioDebug;
        static int ComPort;
        static DABRadio.Venice5 _Venice5;
        static bool RadioNotFound;

        static string _DABFrequency;
        static string _DABGenre;
        static string _DABService;
        static string _DABMultiplex;
        static string _DABTuningStatus;
        static string _DABScanStatus;
        static int _DABScanProgress;

        static int _RSignal;
        static bool _RDSEnabled;
        static bool _RDSTA;
        static bool _RDSTP;
        static bool _RDSMS;
        static string _RDSPI;
        static string _RDSPTY;
        static string _RDSPTYString;
        static string _RDSText;
        static string _RDSName;

#region "ROAD RUNNER STUFF"
        public static void Setfrm(ref object frm)
        {
            rPForm = frm;
        }
        public static void DoLog(string message)
        {
            if (RadioDebug)
                SDK.DoLog("Venice5---> " + message);
        }
        #endregion

#region "RADIO COMMS"
        public static bool RadioCheck()
        {
            bool available = false;
            // A port of -1 shows no error screen, but no radio object is made on it, so it is not
            // available. A port of 0 means disabled. Any other port is usable only if the module
            // was found during start-up.
            if (ComPort == -1)
            {
                available = false;
            }
            else if (ComPort == 0)
                SDK.ErrScrn("Venice5", "Device Error", "Sorry, The RadioPort is set to 0(Disabled).", -1);
            else if (RadioNotFound)
                SDK.ErrScrn("Venice5", "Device Error", "Sorry, The Venice5 Radio could not be found. Check comport settings.\nCheck Connections. (Restart Required)", -1);
            else
                available = true;

            return available;
        }
        public static void RadioStart(RRRadio mRRRadio)
        {
            _RRRadio = mRRRadio;
            Presets._skipOne = true;//used to prevent Radio refersh to it presets is presets command used.

            try
            {
                //use expert settings only if radio port is missing or is zero.
                Boolean.TryParse(SDK.GetInfo("=$RadioDebug$"), out RadioDebug);
                // The radioport setting is tried first, and hdradioport is used only when
                // radioport is missing, unparsable or not positive. If both fail, start-up stops
                // before any radio object is created, and later calls that use _Venice5 will
                // throw.
                Int32.TryParse(SDK.GetInfo("=$radioport$"), out ComPort);
                if (ComPort <= 0)
                {
                    Int32.TryParse(SDK.GetInfo("=$hdradioport$"), out ComPort);
                }
                if (ComPort <= 0)
                    return; //No COM port found

                int Vol;
                Int32.TryParse(SDK.GetInfo("=$radiovolume$"), out Vol);
                // Volume is limited to 1..15. Zero, negative or unparsable values fall back to 15.
                // Vol is not used after this point.
                if (Vol <= 0 || Vol > 15)
                    Vol = 15;

                DoLog("RadioPowerOn: Create Radio Object");
                _Venice5 = new DABRadio.Venice5();
                _Venice5.PollInhibit = false;
                //Register for events
                _Venice5.RadioInitializedEvent += new EventHandler(_Venice5_RadioInitializedEvent);
                _Venice5.RadioNotFoundEvent += new EventHandler(_Venice5_RadioNotFoundEvent);
                _Venice5.DisplayFaultEvent += new EventHandler<EventDisplayFaultEventArgs>(_Venice5_DisplayFaultEvent);
                _Venice5.RadioPowerEvent += new EventHandler<RadioPowerEventArgs>(_Venice5_RadioPowerEvent);
                _Venice5.RadioStatusEvent += new EventHandler<RadioStatusEventArgs>(_Venice5_RadioStatusEvent);
                _Venice5.RadioTextEvent += new EventHandler<RadioTextEventArgs>(_Venice5_RadioTextEvent);
                _Venice5.RadioBandEvent += new EventHandler<RadioBandEventArgs>(_Venice5_RadioBandEvent);
                _Venice5.FmTuneEvent += new EventHandler<FmTuneEventArgs>(_Venice5_FmTuneEvent);
                _Venice5.FmStationNameEvent += new EventHandler<StationNameEventArgs>(_Venice5_StationNameEvent);
                _Venice5.FmScanEvent += new EventHandler<FMScanEventArgs>(_Venice5_FmScanEvent);
                _Venice5.DabTuneEvent += new EventHandler<DabTuneEventArgs>(_Venice5_DabTuneEvent);
                _Venice5.DabStationEvent += new EventHandler<DABServiceInformationEventArgs>(_Venice5_DabStationEvent);
                _Venice5.DabScanEvent += new EventHandler<DabScanEventArgs>(_Venice5_DabScanEvent);

                // Presets and the last band are loaded before the port is opened.
                // RadioInitializedEvent powers the module on with CurrentBand, so the band must
                // already be known when that event arrives.
                CurrentBand = Presets.RLoadPresets("", _RRRadio.CachePath, _RRRadio.LocalMode);
                // A zero return means the port opened. Detection finishes later, through
                // RadioInitializedEvent or RadioNotFoundEvent.
                int RadioOpenError = _Venice5.Open(string.Format("COM{0}", ComPort));
                if (RadioOpenError == 0)
                {
                    DoLog("RadioStart: Com Port " + string.Format("COM{0}", ComPort) + " Opened, waiting for ATR");
                }
                else
                {
                    RadioNotFound = true;
                    DoLog("RadioStart: Error #" + RadioOpenError);
                }
            }
            catch (Exception ex)
            {
                // Any failure during start-up is treated the same as a missing module, so
                // RadioCheck will show the "not found" screen.
                RadioNotFound = true;
                DoLog("RadioStart: Error # Exception-" + ex.Message);
            }
        }
        #endregion

        #region "RADIO EVENTS"
        static void _Venice5_DisplayFaultEvent(Object sender, EventDisplayFaultEventArgs e)
        {
            if (e.DebugMessage.Contains("Exception"))
                DoLog(e.DebugMessage);
        }
        static void _Venice5_RadioNotFoundEvent(Object sender, EventArgs e)
        {
            DoLog("RadioStart: Radio not found on " + string.Format("COM{0}", ComPort));
            RadioNotFound = true;
        }
        static void _Venice5_RadioInitializedEvent(Object sender, EventArgs e)
        {
            DoLog("RadioStart: Radio found on " + string.Format("COM{0}", ComPort));
            // The module is powered on only after it confirms initialisation, using the band
            // restored from saved presets.
            _Venice5.RadioOn(CurrentBand);
            DoLog("RadioPowerOn: RadioOn()");
        }
        static void _Venice5_RadioPowerEvent(Object sender, RadioPowerEventArgs e)
        {
        }
        static void _Venice5_RadioBandEvent(Object sender, RadioBandEventArgs e)
        {
            // CurrentBand follows the module's reported band, not the band that was requested.
            // Code that checks the band relies on this event arriving after a band switch.
            CurrentBand = e.Band;
        }
        static void _Venice5_DabStationEvent(Object sender, DABServiceInformationEventArgs e)
        {

            // A clone is stored so later changes by the module to its own station object do not
            // change NewStation.
            _NewStation = e.DABNewStation.Clone();
        }
        static void _Venice5_DabTuneEvent(Object sender, DabTuneEventArgs e)
        {
            _DABFrequency = e.Frequency;
            _DABGenre = e.Genre;
            _DABService = e.Service;
            _DABMultiplex = e.Multiplex;
            _DABTuningStatus = e.Tuning.ToString();

            // The preset highlight is re-checked only once the host has handed over its form
            // through Setfrm.
            if (rPForm != null) Presets.RCheckPreset(ref rPForm);
        }
        static void _Venice5_DabScanEvent(Object sender, DabScanEventArgs e)
        {
            //Check for Aborted Scan and kill the scan dialog
            if (_Venice5.Scanning == false)
            {
                SDK.Execute("cancel");
                return;
            }

            // The first progress report, at 0 percent, opens the scan skin. Later reports only
            // update the status text and the progress shown there.
            if (e.Percent == 0)
            {
                SDK.Execute("menu;dabscan.skin");
            }

            // An empty multiplex name means no multiplex is being reported, so only the running
            // station count is shown.
            if (e.Multiplex == "")
                _DABScanStatus = string.Format("Found {0} Total Stations", e.Count);
            else
                _DABScanStatus = string.Format("Found {0} Multiplex, {1} Total Stations", e.Multiplex, e.Count);
            _DABScanProgress = e.Percent;
        }
        static void _Venice5_RadioStatusEvent(Object sender, RadioStatusEventArgs e)
        {
        }
        static void _Venice5_RadioTextEvent(Object sender, RadioTextEventArgs e)
        {
            _RDSText = e.Text;
        }
        static void _Venice5_StationNameEvent(Object sender, StationNameEventArgs e)
        {
            _RDSName = e.Name;
        }

        static void _Venice5_FmTuneEvent(Object sender, FmTuneEventArgs e)
        {
            DoLog("FmTuneEvent: TUNED to " + e.Frequency);
            Decimal Dec;
            Decimal.TryParse(e.Frequency, out Dec);
            // Parses the frequency string into the same hundredths-based scale as FM_L_FREQ and
            // FM_U_FREQ. For example, "98.10" becomes 9810. If parsing fails, Dec stays 0, so
            // CurrentFreq and LastFMFreq are set to 0.
            CurrentFreq = (int)(Dec * 100);
            LastFMFreq = CurrentFreq;
            // Clears the previous station's RDS text and name so they are not shown against the
            // new frequency until fresh RDS events arrive.
            _RDSText = "";
            _RDSName = "";

            // During preset learning the preset highlight is not re-checked on each tune.
            if (rPForm != null && _RRRadio.SearchMode != RRRadio.SModes.PresetLearn) Presets.RCheckPreset(ref rPForm);
        }

        static void _Venice5_FmScanEvent(Object sender, FMScanEventArgs e)
        {
            // While seeking, only the displayed FM frequency follows the module. RDS text and name
            // are kept, and the preset check waits until the scan settles. In the DAB band this
            // branch only logs.
            if (e.Scanning == true)
            {
                DoLog("Radio Seeking: " + e.Frequency);
                if (CurrentBand == RadioBand.FM)
                {
                    Decimal Dec;
                    Decimal.TryParse(e.Frequency, out Dec);
                    CurrentFreq = (int)(Dec * 100);
                }//DAB handled elsewhere
                return;

            }
            //tune the radio to the scan frequency
            _Venice5_FmTuneEvent(sender, new FmTuneEventArgs(e.Frequency));
        }
        #endregion

        #region "Venice5 Radio Methods and Properties"
        public static void RadioStop()
        {
            // Active is cleared just before the check below, so presets are always saved on stop,
            // before the port is closed. A start that made no radio object loaded no presets, and
            // there is nothing to save or close.
            Active = false;
            if (_Venice5 == null)
                return;
            //Call only if inactive
            if (!Active)
                Presets.RSavePresets("", _RRRadio.CachePath, _RRRadio.LocalMode);
            _Venice5.Close();
            DoLog("RadioStop: Close()");
        }
        public static void RadioActive(bool state)
        {
            // Muting here only records the state. No mute command is sent to the module.
            Active = state;
            if (Active)
            {
                DoLog("RadioActive: Active = True");
                //Click to External Audio Source, Click to Radio to return
                RadioMuteSet(false);
                DoLog("RadioActive: Active = True, RadioMuteSet(false)");
            }
            else
            {
                DoLog("RadioActive: Active = false");
                RadioMuteSet(true);
                DoLog("RadioActive: Active = false, RadioMuteSet(true)");
            }
            //Call only if inactive
            if (!Active)
                Presets.RSavePresets("", _RRRadio.CachePath, _RRRadio.LocalMode);
        }
        public static void RadioRefresh(ref object frm)
        {
            Presets.RUpdateList(ref frm);
            Presets.RCheckPreset(ref frm);
        }
        public static void RadioMuteSet(bool state)
        {
            CurrentMuteState = state;

            DoLog("RadioMuteSet=" + CurrentMuteState.ToString());
        }
        public static void RadioMuteToggle()
        {
            RadioMuteSet(!CurrentMuteState);
        }
        public static void RadioTune(int F)//100Khz
        {
            // Zero is ignored, and direct frequency tuning does not apply in the DAB band.
            if (F == 0 || CurrentBand == RadioBand.DAB)
                return;

            // Tuning values arrive in 100 kHz units, while the module's FM tune call is given ten
            // times that value. For example, F = 9810 is passed on as 98100. CurrentFreq keeps the
            // caller's units.
            _Venice5.FMTuneFreq(F * 10);
            CurrentFreq = F;

            DoLog("Tune To:" + F.ToString());
        }

        public static void RadioSeekUp()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationUp();
                return;
            }
            _Venice5.FMScanUp();
        }
        public static void RadioSeekStop()
        {
            // A stop is sent only when the FM band is current and a scan is running. The FM stop
            // command is what ends it. With no radio object, no scan is running.
            if (CurrentBand == RadioBand.FM)
                if (_Venice5?.Scanning == true)
                    _Venice5.FMScanStop();
        }
        public static void RadioSeekDown()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationDown();
                return;
            }

            _Venice5.FMScanDown();
        }
        public static void RadioTuneUp()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationUp();
                return;
            }

            _Venice5.FMTuneUp();
        }
        public static void RadioTuneDown()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationDown();
                return;
            }
            _Venice5.FMTuneDown();
        }
        public static void RadioFineUp()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationUp();
                return;
            }

            _Venice5.FMTuneUp();
        }
        public static void RadioFineDown()
        {
            if (CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABStationDown();
                return;
            }
            _Venice5.FMTuneDown();
        }

        public static void RadioMonoSet(bool state)
        {
        }
        public static void RadioMonoToggle()
        {
        }
        #endregion

        #region "RADIO PROPERTIES"

        public static int RSignal
        {
            get
            {
                // Rescales signal quality onto 0..65535. FM quality is treated as 0..100, so 50
                // gives 32767. For DAB the divisor is 5, so a DAB value of 3 gives 39321. Reading
                // this property when no station object exists throws.
                int Signal = _Venice5.CurrentStation.SignalQuality; 
                if (_Venice5.CurrentStation.Band == RadioBand.FM)
                    return Signal * 65535 / 100;
                else
                    return Signal*65535/5;
            }
        }

        public static bool RStereo
        {
            get
            {
                return false;
            }
        }

        public static string RDS_PTY
        { get { return _RDSPTY; } }

        public static string RDS_PTY_String
        { get { return _RDSPTYString; } }

        public static string RDS_PI
        { get { return _RDSPI; } }

        public static bool RDS_TA
        { get { return _RDSTA; } }

        public static bool RDS_TP
        { get { return _RDSTP; } }

        public static bool RDS_MS
        { get { return _RDSMS; } }

        public static string RDS_Text
        { get { return _RDSText; } }

        public static string RDS_Name
        { get { return _RDSName; } }

        public static void BandToggle()
        {
            if (CurrentBand == RadioBand.FM)
                _Venice5.RadioDAB();
            else
                _Venice5.RadioFM();
        }

        public static void DABSelect()
        {
            if (CurrentBand == RadioBand.DAB)
                _Venice5.DABTuneStation();
        }

        public static void DABScan()
        {
            _Venice5.DABScan();
        }
        public static void RadioTuneP(Station station)
        {
            // The four band combinations are matched exactly. When switching bands, the band
            // command is sent before tuning. A station whose band is neither FM nor DAB is
            // ignored.
            if (station.Band == RadioBand.FM && CurrentBand == RadioBand.DAB)
            {
                _Venice5.RadioFM();
                _Venice5.FMTuneFreq(station.Freq);
                return;
            }
            if (station.Band == RadioBand.DAB && CurrentBand == RadioBand.FM)
            {
                _Venice5.RadioDAB();
                _Venice5.DABTuneDirectStation(station);
                return;
            }
            if (station.Band == RadioBand.FM && CurrentBand == RadioBand.FM)
            {
                _Venice5.FMTuneFreq(station.Freq);
                return;
            }
            if (station.Band == RadioBand.DAB && CurrentBand == RadioBand.DAB)
            {
                _Venice5.DABTuneDirectStation(station);
                return;
            }
        }
        #region "DAB PROPERTIES"
        static Station _CurrentStation = new Station();
        public static Station CurrentStation
        {
            get
            {
                return _Venice5.CurrentStation;
            }
        }

        static Station _NewStation = new Station();
        public static Station NewStation
        {
            get
            {
                return _NewStation;
            }
        }
        public static bool IsDABScanning
        {
            // A scan counts as a DAB scan only while the DAB band is current, so FM seeks are
            // never reported here.
            get { return _Venice5.Scanning && CurrentBand == RadioBand.DAB; }
        }
        public static string DAB_ScanStatus
        {
            get { return _DABScanStatus; }
        }
        public static int DAB_ScanProgress
        {
            get { return _DABScanProgress; }
        }
        #endregion
        #endregion

        #region "DAB RADIO PROPERTIES"
        public static string DAB_Frequency
        {
            get { return _DABFrequency; }
        }
        public static string DAB_Genre
        {
            get { return _DABGenre; }
        }
        public static string DAB_Multiplex
        {
            get { return _DABMultiplex; }
        }
        public static string DAB_Service
        {
            get { return _DABService; }
        }
        public static string DAB_TuningStatus
        {
            get { return _DABTuningStatus; }
        }
    #endregion
    }

    /// <summary>
    /// The SDK provides standard functions for interfacing with the
    /// RoadRunner core application.
    /// </summary>
    [ComVisible(false)]
    public static class SDK
    {
        #region "SDK Related Functions"
        static object RRSDK;
        static Type objAddType;
        /// <summary>
        /// Enables or Disables the use/calling of all SDK Functions.
        /// </summary>
        static bool _Enabled = true;

        public static void SetSDK()
        {
            try
            {
                // If the ProgID is missing or the object cannot be created, the error is swallowed
                // and RRSDK stays null. Every SDK call then becomes a no-op, and GetInfo returns
                // null.
                objAddType = Type.GetTypeFromProgID("RoadRunner.SDK");
                RRSDK = Activator.CreateInstance(objAddType);
                // Creating the object always re-enables the SDK, even if it was disabled earlier.
                _Enabled = true;//always enable
            }
            catch {}
        }
        public static bool Enabled
        {
            set { _Enabled = value; }
        }

        /// <summary>
        /// Logs a string value to the RoadRunner log.
        /// </summary>
        /// <param name="message">String value of any variable or
        /// debugging notice.</param>
        public static void DoLog(string message)
        {
            if (RRSDK == null) return;
            if (_Enabled == false) return;
            objAddType.InvokeMember("RRLog", BindingFlags.InvokeMethod, null, RRSDK, new object[] { message });
        }

        /// <summary>
        /// Runs a command through the RoadRunner core application.
        /// </summary>
        /// <param name="CMD">Commamd you want to call on RoadRunner
        /// with this method.</param>
        public static void Execute(string CMD)
        {
          if (RRSDK == null) return;
          if (_Enabled == false) return;
          // Runs the command with the wait flag set to false.
          objAddType.InvokeMember("Execute", BindingFlags.InvokeMethod, null, RRSDK, new object[] { CMD,false });
        }
        /// <summary>
        /// Runs a command through the RoadRunner core application.
        /// </summary>
        /// <param name="CMD">Commamd you want to call on RoadRunner
        /// with this method.</param>
        /// <param name="Wait">Wait flag passed on to RoadRunner.</param>
        public static void Execute(string CMD, bool Wait)
        {
            if (RRSDK == null) return;
            if (_Enabled == false) return;
            objAddType.InvokeMember("Execute", BindingFlags.InvokeMethod, null, RRSDK, new object[] { CMD, Wait });
        }

        /// <summary>
        /// Retrieves the value of a RoadRunner variable, given in the
        /// format of "=$varname$"
        /// </summary>
        /// <param name="inf">Name of the variable to retrieve</param>
        /// <returns>The value of the variable.</returns>
        public static string GetInfo(string inf)
        {
            // This overload skips the Enabled check, so settings can still be read while other SDK
            // calls are disabled.
            if (RRSDK == null) return null;
            return (string)objAddType.InvokeMember("GetInfo", BindingFlags.InvokeMethod, null, RRSDK, new object[] { inf, "" });

        }
        /// <summary>
        /// Retrieves the value of a RoadRunner variable, given in the
        /// format of "=$varname$"
        /// </summary>
        /// <param name="inf">Name of the variable to retrieve</param>
        /// <param name="FMT">Format of output string.</param>
        /// <returns>The value of the variable.</returns>
        public static string GetInfo(string inf, string FMT)
        {
            if (RRSDK == null) return null;
            if (_Enabled == false) return null;
            return (string)objAddType.InvokeMember("GetInfo", BindingFlags.InvokeMethod, null, RRSDK, new object[] { inf, FMT });
        }
        /// <summary>
        /// Gets the value of a RoadRunner indicator ("!indicatorname!").
        /// </summary>
        /// <param name="ind">Name of the indicator to retrieve.</param>
        /// <returns>Value of the indicator.</returns>
        public static string GetInd(string ind)
        {
            if (RRSDK == null) return null;
            if (_Enabled == false) return null;
            return (string)objAddType.InvokeMember("GetInd", BindingFlags.InvokeMethod, null, RRSDK, new object[] { ind, "" });
        }
        /// <summary>
        /// Gets the value of a RoadRunner indicator ("!indicatorname!").
        /// </summary>
        /// <param name="ind">Name of the indicator to retrieve.</param>
        /// <param name="SCR">Script value passed on to RoadRunner.</param>
        /// <returns>Value of the indicator.</returns>
        public static string GetInd(string ind, string SCR)
        {
            if (RRSDK == null) return null;
            if (_Enabled == false) return null;
            return (string)objAddType.InvokeMember("GetInd", BindingFlags.InvokeMethod, null, RRSDK, new object[] { ind, SCR });
        }
        /// <summary>
        /// Brings up an error screen with a title, subject, message
        /// and a timeout.
        /// </summary>
        /// <param name="Title">Title string of the error.</param>
        /// <param name="Subject">Subject string of the error.</param>
        /// <param name="Message">Message body of the error.</param>
        /// <param name="Timeout">Length of time to display the error.</param>
        public static void ErrScrn(string Title, string Subject, string Message, int Timeout)
        {
            if (RRSDK == null) return;
            if (_Enabled == false) return;
            objAddType.InvokeMember("ErrScrn", BindingFlags.InvokeMethod, null, RRSDK, new object[] { Title, Subject, Message, Timeout });
        }

        /// <summary>
        /// Brings up an error screen with a title, subject and message,
        /// using a -1 timeout.
        /// </summary>
        /// <param name="Title">Title string of the error.</param>
        /// <param name="Subject">Subject string of the error.</param>
        /// <param name="Message">Message body of the error.</param>
        public static void ErrScrn(string Title, string Subject, string Message)
        {
            // A timeout of -1 is used, the same value this plug-in passes in RadioCheck.
            ErrScrn(Title, Subject, Message, -1);
        }

        #endregion

    }
    /// <summary>
    /// Holds the last band and the station list, saved between sessions. The public setters let the
    /// XML serializer fill both properties.
    /// </summary>
    [Serializable, ComVisible(false)]
    public class SavedData
    {
        RadioBand _Lastband;
        public RadioBand Lastband
        {
            get { return _Lastband; }
            set { _Lastband = value; }
        }
        List<Station> _PlayList = new List<Station>();
        public List<Station> PlayList
        {
            get { return _PlayList; }
            set { _PlayList = value; }
        }
    }
}
