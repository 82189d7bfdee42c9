/*
 * Holds one FM or DAB station as a serializable set of properties: names, genre, multiplex,
 * frequency text, radio text, audio mode, bit rate, BER, signal quality, tuning status and a raw
 * tuning byte block. The band decides how the derived members work: for DAB, validity and the hash
 * come from the raw tuning bytes, and for FM from the frequency text. Clear resets a station for
 * reuse, Clone makes a copy with its own byte array, and GetStationHash reduces the station to a
 * 16-bit CRC.
 */
namespace DABRadio
{
    using System;
    using System.Text;

    [Serializable]
    public class Station
    {
        /// <summary>
        /// Starts as 33 zero bytes; the setter swaps in the caller's array by reference, so its
        /// length can differ afterwards.
        /// </summary>
        private byte[] rawTuningInfo = new byte[33];
        public byte[] RawTuningInfo
        {
            get
            {
                return rawTuningInfo;
            }
            set
            {
                rawTuningInfo = value;
            }
        }
        private RadioBand band;
        public RadioBand Band
        {
            get
            {
                return band;
            }
            set
            {
                band = value;
            }
        }
        private string stationName;
        private string shortStationName;
        private string stationGenre;
        private string stationMux;
        private string stationFreq;
        private string stationText;
        private AudioMode audio;
        private string _BitRate;
        private byte _BER;
        private TuningStatus _StationTuning;
        private int _Signal;

        public string Frequency
        {
            get
            {
                return stationFreq;
            }
            set
            {
                stationFreq = value;
            }
        }

        /// <summary>
        /// Only FM parses the text: "87.5" gives 87500 after multiplying by 1000 and truncating,
        /// unparsable text gives 0, and every other band returns 0.
        /// </summary>
        public int Freq
        {
            get
            {
                decimal f = 0;
                if (band == RadioBand.FM)
                {
                    decimal.TryParse(stationFreq, out f);
                    f = f * 1000;
                }
                return (int)f;
            }
        }

        public string ServiceName
        {
            get
            {
                return stationName;
            }
            set
            {
                stationName = value;
            }
        }

        public string ShortServiceName
        {
            get
            {
                return shortStationName;
            }
            set
            {
                shortStationName = value;
            }
        }

        public string Text
        {
            get
            {
                return stationText;
            }
            set
            {
                stationText = value;
            }
        }

        public AudioMode Audiomode
        {
            get
            {
                return audio;
            }
            set
            {
                audio = value;
            }
        }

        public int SignalQuality
        {
            get
            {
                return _Signal;
            }
            set
            {
                _Signal = value;
            }
        }

        public string Genre
        {
            get
            {
                return stationGenre;
            }
            set
            {
                stationGenre = value;
            }
        }

        public string Multiplex
        {
            get
            {
                return stationMux;
            }
            set
            {
                stationMux = value;
            }
        }

        public string BitRate
        {
            get
            {
                return _BitRate;
            }
            set
            {
                _BitRate = value;
            }
        }

        public byte BER
        {
            get
            {
                return _BER;
            }
            set
            {
                _BER = value;
            }
        }

        public TuningStatus Tuning
        {
            get
            {
                return _StationTuning;
            }
            set
            {
                _StationTuning = value;
            }
        }

        /// <summary>
        /// DAB is valid when any raw tuning byte is nonzero; bytes are unsigned, so the sum is zero
        /// only when all are zero, and even 33 bytes of 255 sum to just 8415. Other bands rely on
        /// Freq, so FM needs a parsable nonzero frequency and a band that is neither FM nor DAB is
        /// never valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (band == RadioBand.DAB)
                {
                    int t = 0;
                    foreach (byte b in rawTuningInfo)
                    {
                        t += b;
                    }
                    return !(t == 0);
                }
                else
                {
                    return !(Freq == 0);
                }
            }
        }

        /// <summary>
        /// Resets to an empty, idle, stereo state with zero signal; Band and ShortServiceName keep
        /// their values.
        /// </summary>
        public void Clear()
        {
            stationFreq = "";
            Array.Clear(rawTuningInfo, 0, rawTuningInfo.Length);
            stationName = "";
            stationText = "";
            stationGenre = "";
            stationMux = "";
            _StationTuning = TuningStatus.Idle;
            _BitRate = "";
            audio = AudioMode.Stereo;
            _BER = 0;
            _Signal = 0;
        }

        public Station Clone()
        {
            Station NewStation = new Station();
            NewStation.Frequency = this.Frequency;
            NewStation.Audiomode = this.Audiomode;
            NewStation.Band = this.Band;
            NewStation.BER = this.BER;
            NewStation.BitRate = this.BitRate;
            NewStation.Genre = this.Genre;
            NewStation.Multiplex = this.Multiplex;
            NewStation.ServiceName = this.ServiceName;
            NewStation.ShortServiceName = this.ShortServiceName;
            NewStation.SignalQuality = this.SignalQuality;
            NewStation.Text = this.Text;
            NewStation.Tuning = this.Tuning;
            // The copy writes into the new station's own 33-byte array, so the clone never shares
            // bytes with the source; a source array longer than 33 bytes makes Array.Copy throw.
            Array.Copy(this.RawTuningInfo, NewStation.RawTuningInfo, this.RawTuningInfo.Length);

            return NewStation;
        }

        /// <summary>
        /// DAB stations hash their raw tuning bytes; others hash the ASCII bytes of the frequency
        /// text followed by the band name, so "98.5" on FM hashes the text "98.5FM". The value
        /// comes from a 16-bit CRC, so it lies in 0 to 65535 and the initial -1 is always
        /// overwritten.
        /// </summary>
        public int GetStationHash()
        {
            int hash = -1;
            if (band == RadioBand.DAB)
            {
                hash = BufferCRC(RawTuningInfo);
            }
            else
            {
                hash = BufferCRC(Encoding.ASCII.GetBytes(Frequency + Band.ToString()));
            }
            return hash;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF and an inverted result, most
        /// significant bit first: each byte is XORed into the high byte, then the inner loop shifts
        /// eight times, XORing in 0x1021 whenever the top bit was set. Because both loops are
        /// do-while, an empty buffer throws IndexOutOfRangeException on Buffer[0].
        /// </summary>
        private UInt16 BufferCRC(byte[] Buffer)
        {
            UInt16 i;
            UInt16 CRC = 0xffff;
            int j = 0;
            do
            {
                CRC ^= (UInt16)(Buffer[j] << 8);
                i = 0;
                do
                {
                    if ((CRC & 0x8000) == 0x8000)
                    {
                        CRC = (UInt16)((CRC << 1) ^ 0x1021);
                    }
                    else
                    {
                        CRC = (UInt16)(CRC << 1);
                    }
                    i++;
                }
                while (i <= 7);
                j++;
            }
            while (j < Buffer.Length);
            return (UInt16)(CRC ^ 0xFFFF);
        }

    }
}
