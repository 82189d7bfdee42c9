/*
 * Defines event-argument classes for radio status (audio mode, bit rate, signal), FM tuning, DAB
 * tuning, station names and radio text. Each stores its constructor values in fields and exposes
 * them through read-only properties. The FM tune arguments also derive an integer frequency from
 * their text, and the DAB tune arguments keep their own copy of the raw tuning bytes.
 */
namespace DABRadio
{
    using System;

    public class RadioStatusEventArgs : EventArgs
    {
        private AudioMode _audioMode;
        private string _bitrate;
        private int _signal;

        public RadioStatusEventArgs(AudioMode audioMode, string bitrate, int signal)
        {
            _audioMode = audioMode;
            _bitrate = bitrate;
            _signal = signal;
        }

        public AudioMode AudioMode
        {
            get
            {
                return _audioMode;
            }
        }

        public string bitrate
        {
            get
            {
                return _bitrate;
            }
        }

        public int Signal
        {
            get
            {
                return _signal;
            }
        }
    }

    public class FmTuneEventArgs : EventArgs
    {
        private string _freq;
        public FmTuneEventArgs(string Frequency)
        {
            _freq = Frequency;
        }

        public string Frequency
        {
            get
            {
                return _freq;
            }
        }

        /// <summary>
        /// Parses the text as a decimal in the current culture's number format, multiplies by 1000
        /// and truncates: "98.5" gives 98500, "87.5005" gives 87500, and text that fails to parse
        /// leaves f at 0 and gives 0.
        /// </summary>
        public int Freq
        {
            get
            {
                decimal f = 0;
                decimal.TryParse(_freq, out f);
                f = f * 1000;
                return (int)f;
            }
        }
    }

    public class DabTuneEventArgs : EventArgs
    {
        private string _service;
        private string _mux;
        private string _freq;
        private string _genre;
        private TuningStatus _tuning;
        /// <summary>
        /// Fixed 34-byte buffer owned by this object; any bytes beyond the input's length stay
        /// zero.
        /// </summary>
        private byte[] _RawTuningInfo = new byte[34];

        public DabTuneEventArgs(string service, string multiplex, string frequency, string genre, TuningStatus tuning, byte[] rawTuningInfo)
        {
            _service = service;
            _mux = multiplex;
            _freq = frequency;
            _genre = genre;
            _tuning = tuning;
            // Copies the input into the owned buffer so later changes to the caller's array are
            // not seen; an input longer than 34 bytes throws ArgumentException and a null one
            // throws ArgumentNullException, with the buffer left unchanged in either case.
            Array.ConstrainedCopy(rawTuningInfo,0, _RawTuningInfo,0,rawTuningInfo.Length);
        }

        public string Service
        {
            get
            {
                return _service;
            }
        }

        public string Multiplex
        {
            get
            {
                return _mux;
            }
        }

        public string Frequency
        {
            get
            {
                return _freq;
            }
        }

        public string Genre
        {
            get
            {
                return _genre;
            }
        }

        public TuningStatus Tuning
        {
            get
            {
                return _tuning;
            }
        }

        public byte[] RawTuningInfo
        {
            get
            {
                // Returns the internal buffer itself, so a handler that writes to it changes this
                // event's data for every other handler.
                return _RawTuningInfo;
            }
        }

    }

    public class StationNameEventArgs : EventArgs
    {
        private string _frequency;
        private string _name;

        public StationNameEventArgs(string Name, string Frequency)
        {
            _name = Name;
            _frequency = Frequency;
        }

        public string Frequency
        {
            get
            {
                return _frequency;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }

    public class RadioTextEventArgs : EventArgs
    {
        private string _text;
        public RadioTextEventArgs(string Text)
        {
            _text = Text;
        }

        public string Text
        {
            get
            {
                return _text;
            }
        }

    }

}
