/*
 * Declares the radio plugin contract, under a fixed COM Guid, that RRRadio implements: path and
 * mode settings, start, stop and activation, tuning and preset recall, and string-keyed command,
 * label, indicator and slider queries.
 */
using System.Runtime.InteropServices;

namespace Venice5
{
    [Guid("E334D1C8-8652-4ad6-9B0B-FFC970252AB5")]
    interface IRRRadio
    {
        string CachePath
        {
            get;
            set;
        }
        string ConfigPath
        {
            get;
            set;
        }

        bool LocalMode
        {
            get;
            set;
        }

        bool PresetMode
        {
            get;
            set;
        }

        bool SeekMode
        {
            get;
            set;
        }

        RRRadio.SModes SearchMode
        {
            get;
            set;
        }

        RRRadio.TunerTypes TunerType
        {
            get;

        }

        bool nRDSTAEnabled
        {
            get;
            set;
        }


        bool Check();

        string GetName();


        void StartRadio();

        void StopRadio();

        void SetActive(bool state);

        bool IsActive
        {
            get;

        }

        int Freq
        {
            get;

        }

 
        void Tune(int freq);

        string GetArtwork();

        void PresetRecall(int preset);


        /// <summary>
        /// CMD and frm are by reference. RRRadio reads the form's properties through reflection and
        /// returns 0 or 2 as a refresh code.
        /// </summary>
        int ProcessCommand(ref string CMD, ref object frm);

        string ReturnIndicatorEx(ref string IND);

        /// <summary>
        /// LBL is by reference. RRRadio clears it to an empty string for the tag and track labels
        /// it answers while active.
        /// </summary>
        string ReturnLabel(ref string LBL, string FMT);

        int ReturnSlider(ref string SLD);
    }
}
