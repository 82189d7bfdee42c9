/*
 * Defines event-argument classes for band changes, fault messages, DAB and FM scan progress, power
 * state and new DAB service information, plus a command object holding a system byte, a command
 * byte and a data payload. Each class takes its values in its constructor and exposes them only
 * through read-only properties, so a handler cannot change what the raiser passed.
 */
using System;

namespace DABRadio
{
    public class RadioBandEventArgs : EventArgs
    {
        private RadioBand _band;

        public RadioBandEventArgs(RadioBand band)
        {
            _band = band;
        }

        public RadioBand Band
        {
            get
            {
                return _band;
            }
        }
    }

    public class EventDisplayFaultEventArgs : EventArgs
    {
        private string _Text;

        public EventDisplayFaultEventArgs(string Message)
        {
            _Text = Message;
        }

        public string DebugMessage
        {
            get
            {
                return _Text;
            }
        }
    }

    public class DabScanEventArgs : EventArgs
    {
        private int _pc;
        private int _count;
        private string _mux;

        /// <summary>
        /// Values are stored as given, with no range check on Percent or Count.
        /// </summary>
        public DabScanEventArgs(int Percent, int Count, string Multiplex)
        {
            _pc = Percent;
            _count = Count;
            _mux = Multiplex;
        }

        public int Percent
        {
            get
            {
                return _pc;
            }
        }

        public int Count
        {
            get
            {
                return _count;
            }
        }

        public string Multiplex
        {
            get
            {
                return _mux;
            }
        }

    }

    public class FMScanEventArgs : EventArgs
    {
        private string _frequency;
        private bool _scanning;

        public FMScanEventArgs(bool Scanning, string Frequency)
        {
            _scanning = Scanning;
            _frequency = Frequency;
        }

        public string Frequency
        {
            get
            {
                return _frequency;
            }
        }

        public bool Scanning
        {
            get
            {
                return _scanning;
            }
        }

    }

    public class RadioPowerEventArgs : EventArgs
    {
        private RadioState _power;

        public RadioPowerEventArgs(RadioState Power)
        {
            _power = Power;
        }
        public RadioState Power
        {
            get
            {
                return _power;
            }
        }

    }

    public class ModuleCommand
    {
        private byte _System;
        private byte _Command;
        private byte[] _data;

        /// <summary>
        /// The enum arguments are narrowed to bytes here, so readers see the raw System and Command
        /// bytes rather than the enum types.
        /// </summary>
        public ModuleCommand(Venice5.ModuleSystems system, Venice5.ModuleCommands command, params byte[] data)
        {
            _System = (byte)system;
            _Command = (byte)command;
            // The params array is kept by reference, not copied: an array passed directly stays
            // shared with the caller, and a call with no data bytes yields an empty array rather
            // than null.
            _data = data;
        }

        public byte System
        {
            get
            {
                return _System;
            }
        }

        public byte Command
        {
            get
            {
                return _Command;
            }
        }

        public byte[] Data
        {
            get
            {
                return _data;
            }
        }

    }

    public class DABServiceInformationEventArgs : EventArgs
    {
        private Station _station = new Station();

        public DABServiceInformationEventArgs(Station station)
        {
            // Cloning detaches the event from the caller's Station, so later edits to it,
            // including its raw tuning bytes, do not show in DABNewStation; the Station built by
            // the field initializer is discarded, and a null station throws NullReferenceException
            // here.
            _station = station.Clone();
        }

        public Station DABNewStation
        {
            get
            {
                return _station;
            }
        }

    }

}
