using System;
using System.Runtime.InteropServices;

namespace HDRadio
{
    /// <summary>
    /// A fixed GUID keeps the COM identity of this interface stable across builds, so the host can
    /// locate it.
    /// </summary>
    [Guid("1D9B140F-8458-44ab-93D4-A93393558CC6")]
    interface IRRRadio
    {
        /// <summary>Writeable path to the cache directory</summary>
        String CachePath { get; set; }
        /// <summary>Read/Write path to the config file</summary>
        String ConfigPath { get; set; }
        /// <summary>Sets running in local mode; writes to a local cache dir for SDK testing</summary>
        bool LocalMode { get; set; }
        /// <summary>
        /// PresetMode, SeekMode and SearchMode hold the host's current tuning mode. Tune-confirmed
        /// events skip the preset check while SearchMode is PresetLearn.
        /// </summary>
        bool PresetMode { get; set; }
        bool SeekMode { get; set; }
        RRRadio.SModes SearchMode { get; set; }
        RRRadio.TunerTypes TunerType { get; }
        bool nRDSTAEnabled { get; set; }



        /// <summary> First call in your module must return success</summary>
        bool Check();
        /// <summary>Return the name you want displayed in the Tuner Selection box</summary>
        string GetName();
        /// <summary>Called immediately after you have been loaded by RR</summary>
        void StartRadio();
        /// <summary>Called before your SuperClass is exited</summary>
        void StopRadio();
        /// <summary>Called by RR to activeate or deactiveate your tuner</summary>
        void SetActive(bool state);
        bool IsActive { get; }
        /// <summary>
        /// Frequencies use integer units: AM in kHz and FM in hundredths of a MHz, so 10110 means
        /// 101.1 FM.
        /// </summary>
        int Freq { get; }
        void Tune(int freq);
        string GetArtwork();
        void PresetRecall(int preset);
        /// <summary>
        /// CMD and frm are passed by reference so the host's command text and form object can be
        /// handed on or updated.
        /// </summary>
        int ProcessCommand(ref string CMD, ref object frm);
        string ReturnIndicatorEx(ref string IND);
        string ReturnLabel(ref string LBL, string FMT);
        int ReturnSlider(ref string SLD);
    }
}
