/*
 * Drives a radio module over a serial port using fixed 32-byte frames. Public methods such as
 * RadioOn, FMTuneFreq and DABStationUp check the tracked power, band and scan state, then queue
 * commands; a new command is written at once only when the queue was empty, otherwise it waits for
 * the reply to or timeout of the commands ahead of it. Replies arrive on the serial receive
 * thread, are CRC-checked and reassembled from multi-frame sequences, then handed to
 * ProcessMessage, which updates the current Station, raises events and, when the reply's sequence
 * ID matches, dequeues the head and sends the next command. A reply timer retries or drops a
 * command that gets no answer, and a polling timer asks for FM or DAB status while the radio is
 * on. Open must run first: it configures the port and resets the module, and an ATR reply or five
 * seconds of silence is then reported by event.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace DABRadio
{
    /// <summary>
    /// _QueueLock guards enqueue, dequeue and sending. The other fields are shared without a lock
    /// between the serial receive thread, the two timer threads and the caller.
    /// </summary>
    public class Venice5
    {
        /// <summary>
        /// Command bytes for byte 4 of an outgoing frame. Values are reused across subsystems, so a
        /// byte's meaning depends on the ModuleSystems value sent with it: 0x01 is RadioOff under
        /// Power but FMScanUp under FMTuner. Because several names share a value, ToString on one
        /// of these values may print any of the names with that value.
        /// </summary>
        public enum ModuleCommands : byte
        {
            zero = 0x00,
            one = 0x01,
            two = 0x02,
            three = 0x03,
            four = 0x04,
            five = 0x05,
            six = 0x06,
            seven = 0x07,
            eight = 0x08,
            nine = 0x09,
            ten = 0x0a,
            RadioOff = 0x01,
            FMOn = 0xa1,
            DABOnClear = 0x80,
            DABOn = 0x81,
            FMScanUp = 0x01,
            FMScanDown = 0x02,
            FMTune = 0x03,
            FMStatus1 = 0x04,
            FMTuneUp = 0x05,
            FMTuneDown = 0x06,
            FMStatus2 = 0x07,
            FMMono = 0x08,
            FMAuto = 0x09,
            FMStatusFull = 0x0B,
            DABScan = 0x0A,
            DABScrollDown = 0x01,
            DABScrollUp = 0x02,
            DABLast = 0x03,
            DABFirst = 0x04,
            DABTune = 0x02,
            Station = 0x00,
            TimeDate = 0x01,
            DigitalSignal = 0x02,
            DABStatus3 = 0x03,
            DABStatus4 = 0x04,
        }

        /// <summary>
        /// Subsystem byte written at offset 1 of an outgoing frame. Replies echo it at offset 7,
        /// and ProcessMessage uses it there to pick a handler.
        /// </summary>
        public enum ModuleSystems : byte
        {
            Power = 0x02,
            DABScan = 0x03,
            DABStation = 0x04,
            DABTune = 0x05,
            DABStatus = 0x06,
            FMTuner = 0x0C
        }

        /// <summary>
        /// Byte 1 of a reply: what kind of message the module sends.
        /// </summary>
        public enum PacketMessages : byte
        {
            PM_RadioATRUpdate = 0x00,
            PM_CommandUpdate = 0x01,
            PM_DABScanUpdate = 0x02,
            PM_TextUpdate = 0x03,
            PM_DABTuneUpdate = 0x04,
            PM_FMScanUpdate = 0x05,
            PM_FMNameUpdate = 0x06,
            PM_DABTextUpdate = 0x07,
            PM_QualityUpdate = 0x08,
            PM_RDSUpdate = 0x09,
            PM_RDSTextUpdate = 0x0A,
            PM_TimeUpdate = 0x0B
        }

        /// <summary>
        /// Byte 4 of a reply: whether the module accepted the command.
        /// </summary>
        public enum ModuleResultType : byte
        {
            CommandOK = 0x00,
            InvalidCommand = 0x01,
            InvalidParameters = 0x02
        }

        /// <summary>
        /// Byte 5 of a reply: the result of a command.
        /// </summary>
        public enum ModuleCommandResult : byte
        {
            InvalidRequest = 0x01
        }

        #region Private members
        /// <summary>
        /// Counts consecutive reply timeouts. Any reply whose sequence ID matches the last sent
        /// frame resets it to 0, and _TimerCommTimeout_Elapsed reads it to choose between retry,
        /// drop and clear.
        /// </summary>
        private int _ErrorCount;
        /// <summary>
        /// Set by RadioReset and cleared by the ATR reply. While it is true, a comm timeout raises
        /// RadioNotFoundEvent instead of retrying commands.
        /// </summary>
        private bool _WaitingForATR;
        /// <summary>
        /// When true, the polling timer skips its status requests. Only the PollInhibit property
        /// writes it.
        /// </summary>
        private bool _PollInhibit;
		private RadioState _Power;
		private RadioBand _Band;
        /// <summary>
        /// Gates every Dump and DumpBuffer line, since they all pass through
        /// RaiseDisplayFaultEvent. Defaults to on.
        /// </summary>
        private bool _Debugging = true;
        /// <summary>
        /// Number of PM_DABScanUpdate messages since the last scan-start reply. It is passed to
        /// DabScanEvent as the station count.
        /// </summary>
        private byte _DABScanStationsFound;
        private bool _isScanning; 
        private string _DateTime;
        /// <summary>
        /// Set by CMD_RadioOff(true) to withhold RadioPowerEvent across a band switch or scan.
        /// Cleared by the FM-on and DAB-on replies.
        /// </summary>
        private bool _SupressPowerOffEvent;

        private SerialPort _SerialPort = new SerialPort();
        /// <summary>
        /// Pending commands. The head stays in the queue while it is on the wire and is removed
        /// only by a matching reply in ProcessMessage or by the timeout handler.
        /// </summary>
        private Queue<ModuleCommand> _Queue = new Queue<ModuleCommand>();
        private object _QueueLock = new object();
        /// <summary>
        /// Reply timer. The interval is 1000 ms for normal commands and 5000 ms while waiting for
        /// the module's ATR after a reset.
        /// </summary>
        private System.Timers.Timer _TimerCommTimeout = new System.Timers.Timer();
        /// <summary>
        /// Sequence ID of the frame last sent, in the range 0..0x7f. Starting at 0x7f makes the
        /// first frame carry 0, and the increment wraps from 0x7f back to 0.
        /// </summary>
        private byte _SequenceID = 0x7f;
        /// <summary>
        /// Reassembly buffer for multi-frame replies. Start and middle frames fill it, and it is
        /// emptied when an end frame or a single frame is processed.
        /// </summary>
        private List<byte> _Message = new List<byte>();
        
        /// <summary>
        /// Drives PollRadioStatus. Enabled by the power-on replies and by the end of an FM scan;
        /// disabled by power-off, ATR, FM scan progress, CMD_RadioOff, Open and Close.
        /// </summary>
        private System.Timers.Timer _TimerPolling = new System.Timers.Timer();

        /// <summary>
        /// _Station is the live state reported to callers, and _StationLast is the snapshot
        /// CheckForChange compares against. _NewStation collects DAB station records from the
        /// DABStation reply, and DABTuneStation later sends its tuning bytes.
        /// </summary>
        private Station _Station = new Station();
        private Station _StationLast = new Station();
        private Station _NewStation = new Station();
        #endregion

        #region "Constructor"
        /// <summary>
        /// Only wires the handlers. The port stays closed and both timers stay disabled until Open
        /// and RadioReset run, and the comm timer starts here with a 1000 ms interval.
        /// </summary>
        public Venice5()
        {
            _TimerPolling = new System.Timers.Timer();
            _TimerPolling.Elapsed += new System.Timers.ElapsedEventHandler(_TimerPolling_Elapsed);

            _TimerCommTimeout = new System.Timers.Timer(1000);
            _TimerCommTimeout.Elapsed += new System.Timers.ElapsedEventHandler(_TimerCommTimeout_Elapsed);

            _SerialPort.DataReceived += new SerialDataReceivedEventHandler(_SerialPort_DataReceived);
        }
        #endregion

        #region Properties
        public bool Debugging
        {
            get { return _Debugging; }
            set { _Debugging = value; }
        }

        public bool PollInhibit
        {
            get { return _PollInhibit; }
            set { _PollInhibit = value; }
        }

		/// <summary>
		/// Holds the module's last reported power state. It changes on power replies, Open and
		/// Close, not when a power command is queued.
		/// </summary>
		public RadioState Power
		{
			get { return _Power; }
		}

		/// <summary>
		/// Set at once by RadioFM, RadioDAB and RadioOn(band), and again by the power and FM-scan
		/// replies.
		/// </summary>
		public RadioBand Band
		{
			get { return _Band; }
		}

        /// <summary>
        /// True from a DAB scan-start reply until the scan update that ends it, and during FM scan
        /// progress updates.
        /// </summary>
        public bool Scanning
        {
            get { return _isScanning; }
        }

        public Station CurrentStation
        {
            get { return _Station; }
        }
        #endregion

        #region Utility Functions
        /// <summary>
        /// Decodes Length bytes at SourceIndex as ASCII, so bytes above 0x7F come out as '?'. It
        /// throws if the range runs past the array end, and the catch in ProcessMessage logs that.
        /// </summary>
        private string ArrayToString(byte[] SourceArray, byte SourceIndex, byte Length)
        {
            return Encoding.ASCII.GetString(SourceArray, SourceIndex, Length);
        }

        /// <summary>
        /// CRC-16 over bytes 0..29 of a 32-byte frame. It starts at 0xFFFF, XORs each byte into the
        /// high byte, shifts out 8 bits MSB first with polynomial 0x1021, and inverts the result.
        /// Frames carry it big-endian in bytes 30 and 31, which is how both SendQueuedItemToModule
        /// and the receive check use it. The CRC bytes themselves are never part of the sum.
        /// </summary>
        private ushort BufferCRC(byte[] Buffer)
        {
            ushort CRC = 0xFFFF;
            for (int i = 0; i <= 29; i++)
            {
                CRC = (ushort)(CRC ^ (Buffer[i] << 8));
                for (int j = 0; j <= 7; j++)
                {
                    if ((CRC & 0x8000) == 0x8000)
                        CRC = (ushort)((CRC << 1) ^ 0x1021);
                    else
                        CRC = (ushort)(CRC << 1);
                }
            }
            return (ushort)(CRC ^ 0xFFFF);
        }

        /// <summary>
        /// Reads a 4-byte big-endian integer at startIndex, reversed first on little-endian hosts,
        /// and stores it divided by 1000 with two decimals as the FM frequency. For example, bytes
        /// 00 01 80 C4 give 98500, stored as "98.50". It also sets the band to FM and leaves the
        /// other station fields alone.
        /// </summary>
        private void GetFMFreq(byte[] message, int startIndex)
        {
            byte[] valueData = new byte[4];
            Array.Copy(message, startIndex, valueData, 0, 4);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(valueData);
            
            double freq = BitConverter.ToInt32(valueData, 0);
            _Station.Band = RadioBand.FM;
            _Station.Frequency = (freq / 1000).ToString("##.00");
        }

        public string Version()
        {
            return "Version not implemented";
        }

        /// <summary>
        /// Single sink for diagnostic text. Output reaches listeners only when Debugging is true.
        /// </summary>
        private void Dump(string msg)
        {
            RaiseDisplayFaultEvent(msg);
        }

        /// <summary>
        /// Writes three lines through Dump: a blank one, the bytes as two-digit hex, and the same
        /// bytes as characters, with anything outside printable ASCII 32..126 shown as '.'. Both
        /// data lines start with the direction tag, and each character is padded to three columns
        /// so it sits under its hex pair.
        /// </summary>
        private void DumpBuffer(byte[] buff, int start, int length, bool sending)
        {
            string str = "";
            string dir = sending ? "Host  -> " : "Radio -> ";

            int lastByte = start + length - 1;
            Dump("");

            str = dir;
            for (int i = start; i <= lastByte; i++)
            {
                str += buff[i].ToString("X2") + " ";
            }
            Dump(str);


            str = dir;
            for (int i = start; i <= lastByte; i++)
            {
                if ((buff[i] >= 32) && (buff[i] <= 126))
                    str += Encoding.GetEncoding("iso-8859-1").GetChars(new byte[] { buff[i] })[0] + "  ";
                else
                    str += ".  ";
            }
            Dump(str);
        }
        #endregion
        
        #region Command Functions
        #region User Commands
        #region DAB Specific
        void CMD_DABScan_1()
        {
        }

        void CMD_DABScan_2()
        {
        }
        #endregion


        /// <summary>
        /// Stops polling first so that no status request is queued behind the off command.
        /// supressEvent is held until the off reply and the next power-on reply, and hides
        /// RadioPowerEvent for a band switch or scan.
        /// </summary>
        private void CMD_RadioOff(bool supressEvent)
        {
            _TimerPolling.Enabled = false;
            _SupressPowerOffEvent = supressEvent;
            SendCommandToModule(ModuleSystems.Power, ModuleCommands.RadioOff);
            Dump("CMD_RadioOff");
        }
        #endregion

        #region Hardware Commands
        /// <summary>
        /// Pulses DTR high for 200 ms, waits 500 ms and then discards anything in both port
        /// buffers, blocking the caller for about 700 ms. The 5000 ms timer is started first and
        /// covers the wait for the ATR. If the ATR reply arrives, ProcessMessage restores the 1000
        /// ms interval; if not, the timeout handler raises RadioNotFoundEvent.
        /// </summary>
        private void RadioReset()
        {
            _WaitingForATR = true;
            _TimerCommTimeout.Interval = 5000;
            _TimerCommTimeout.Enabled = true;

            _SerialPort.DtrEnable = true;
            Thread.Sleep(200);
            _SerialPort.DtrEnable = false;
            Thread.Sleep(500);

            _SerialPort.DiscardOutBuffer();
            _SerialPort.DiscardInBuffer();
        }
        #endregion

        #region Queue and Serial Port Handling Functions
        /// <summary>
        /// Overload for commands with no data. The frame then has payload size 1, just the command
        /// byte.
        /// </summary>
        private void SendCommandToModule(ModuleSystems system, ModuleCommands command)
        {
            SendCommandToModule(system, command, new byte[0]);
        }

        /// <summary>
        /// Adds the command and writes it at once only if it became the sole entry. Otherwise it
        /// waits until ProcessMessage or the timeout handler removes the commands ahead of it. The
        /// lock is re-entrant, so the nested lock in SendQueuedItemToModule does not deadlock.
        /// </summary>
        private void SendCommandToModule(ModuleSystems system, ModuleCommands command, params byte[] data)
        {
            lock (_QueueLock)
            {
                _Queue.Enqueue(new ModuleCommand(system, command, data));
                if (_Queue.Count == 1)
                    SendQueuedItemToModule();
            }
        }

        /// <summary>
        /// Builds and writes the frames for the head command without removing it. Layout: byte 0
        /// frame type, 1 subsystem, 2 sequence ID, 3 payload size counting the command byte plus
        /// data, 4 command, 5..29 up to 25 data bytes, 30..31 CRC. For FMTuneFreq(98500) that is
        /// payload 5 with 00 01 80 C4 in bytes 5..8. Every call, including a timeout retry,
        /// advances the sequence ID, so a resent command carries a new ID.
        /// </summary>
        private void SendQueuedItemToModule()
        {
            ModuleCommand request;
            ushort crc = 0;
            byte[] message = new byte[32];
            int msgIndex = 0;
            int payloadSize = 0;
            byte type = 0;

            lock (_QueueLock)
            {
                if (_Queue.Count > 0)
                {
                    request = _Queue.Peek();
                    // The payload counts the command byte, so n data bytes give n + 1. A value
                    // above 25, which means 25 or more data bytes, marks the frame as the first of
                    // several.
                    payloadSize = 1 + request.Data.Length;

                    // The ID is advanced before the frame is built, so _SequenceID always names
                    // the frame whose reply ProcessMessage is waiting for.
                    if (_SequenceID == 0x7f)
                        _SequenceID = 0;
                    else
                        _SequenceID++;

                    type = (byte)((payloadSize > 25) ? 1 : 0);
                    message[0] = type;
                    message[1] = (byte)request.System;
                    message[2] = _SequenceID;
                    message[3] = (byte)payloadSize;
                    message[4] = (byte)request.Command;
                    // Copies at most 25 data bytes into bytes 5..29. Any remaining bytes go out in
                    // continuation frames.
                    Array.Copy(request.Data, msgIndex, message, 5, (payloadSize > 25) ? 25 : payloadSize - 1);
                    crc = BufferCRC(message);
                    message[30] = (byte)((crc >> 8) & 0xFF);
                    message[31] = (byte)(crc & 0xFF);
                    DumpBuffer(message, 0, 32, true);
                    _SerialPort.Write(message, 0, 32);

                    if (payloadSize > 25)
                    {
                        // This is frame bookkeeping for the continuation frames. Each one starts
                        // with its type byte followed by up to 25 data bytes, from data index 25 on.
                        payloadSize -= 25;
                        msgIndex = 25;

                        // Type 1 from the first frame becomes type 3 for the continuation frames.
                        switch (type)
                        {
                            case 0x01:
                                type = 0x03;
                                break;
                            case 0x15:
                                type = 0x16;
                                break;
                        }

                        // Trace with 31 data bytes: payload 32 sends a type-1 first frame with
                        // data 0..24. PayloadSize 7 and msgIndex 25 then give one type-3 frame
                        // carrying 6 bytes from offset 1, and payloadSize drops to -18, which ends
                        // the loop.
                        while (payloadSize > 0)
                        {
                            // Clearing first zeroes the slots after short data, so the padding and
                            // the CRC over it do not depend on the previous frame.
                            Array.Clear(message, 0, 32);
                            message[0] = type;
                            Array.Copy(request.Data, msgIndex, message, 1, (payloadSize > 25) ? 25 : payloadSize - 1);
                            crc = BufferCRC(message);
                            message[30] = (byte)((crc >> 8) & 0xFF);
                            message[31] = (byte)(crc & 0xFF);
                            _SerialPort.Write(message, 0, 32);
                            payloadSize -= 25;
                            msgIndex += 25;
                        }
                    }

                    // The reply timer starts once the whole command has been written.
                    // ProcessMessage stops it when the reply to it arrives.
                    _TimerCommTimeout.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on the serial port's secondary thread whenever bytes arrive, and drains only whole
        /// 32-byte frames; a partial frame stays in the port buffer for a later event. A frame
        /// whose bytes 30..31 don't match BufferCRC is logged and dropped. The command it answered
        /// then stays at the head of the queue until the reply timer acts.
        /// </summary>
        void _SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
            while (_SerialPort.BytesToRead >= 32)
            {
                try
                {
                    byte[] message = new byte[32];
                    _SerialPort.Read(message, 0, message.Length);

                    DumpBuffer(message, 0, 32, false);
                    if ((ushort)((message[30] << 8) + message[31]) != BufferCRC(message))
                    {
                        Dump("_SerialPort_DataReceived: CRC Failed");
                        Dump("Radio CRC: " + ((ushort)((message[30] << 8) + message[31])).ToString() + " Calc CRC: " + BufferCRC(message).ToString());
                    }
                    else
                    {
                        // Drops the two CRC bytes and leaves 30 bytes, whose offsets match the
                        // reply layout ProcessMessage reads.
                        Array.Resize(ref message, message.Length - 2);
                        // Byte 0 is the frame type. 0x10/0x20 frames stand alone and also discard
                        // any half-built multi-frame reply. 0x11/0x21 frames start one and are
                        // kept whole, type byte included, so the assembled buffer has the same
                        // offsets as a single frame. 0x12/0x22 and 0x13/0x23 frames continue and
                        // end it with their type byte shifted off the front, and the end frame
                        // triggers processing of the whole buffer.
                        switch (message[0])
                        {
                            case 0x10:
                            case 0x20:
                                ProcessMessage(message);
                                _Message.Clear();
                                break;
                            case 0x11:
                            case 0x21:
                                _Message.AddRange(message);
                                break;
                            case 0x12:
                            case 0x22:
                                Array.Copy(message, 1, message, 0, message.Length - 1);
                                _Message.AddRange(message);
                                break;
                            case 0x13:
                            case 0x23:
                                Array.Copy(message, 1, message, 0, message.Length - 1);
                                _Message.AddRange(message);
                                ProcessMessage(_Message.ToArray());
                                _Message.Clear();
                                break;
                            default:
                                Dump("Unknown command byte received from the Radio: " + message[0].ToString());
                                break;
                        }
                    }
                }
                catch { }  // Possible radio off way in message processing
            }
            }
            catch { }  // The port closed between frames
        }
        #endregion

        #region Message
        /// <summary>
        /// Compares _Station with the _StationLast snapshot, copies each changed field into the
        /// snapshot, and then raises at most one status, one name and one text event. Because the
        /// snapshot is updated first, each change is reported once, and clearing _Station before a
        /// call reports whichever fields the clear changed. For FM the name event carries the
        /// frequency; for DAB it carries the multiplex and frequency joined by a space.
        /// </summary>
        private void CheckForChange()
        {
            bool statusChange = false;
            bool nameChange = false;
            bool textChange = false;
            if (_Station.Audiomode != _StationLast.Audiomode)
            {
                _StationLast.Audiomode = _Station.Audiomode;
                statusChange = true;
            }
            if (_Station.BitRate != _StationLast.BitRate)
            {
                _StationLast.BitRate = _Station.BitRate;
                statusChange = true;
            }
            if (_Station.SignalQuality != _StationLast.SignalQuality)
            {
                _StationLast.SignalQuality = _Station.SignalQuality;
                statusChange = true;
            }

            if (_Station.ServiceName != _StationLast.ServiceName)
            {
                _StationLast.ServiceName = _Station.ServiceName;
                nameChange = true;
            }

            if (_Station.Text != _StationLast.Text)
            {
                _StationLast.Text = _Station.Text;
                textChange = true;
            }

            if (statusChange)
                RaiseRadioStatusEvent(_Station.Audiomode, _Station.BitRate, _Station.SignalQuality);
            if (nameChange)
            {
                if (_Band == RadioBand.FM)
                    RaiseNameEvent(_Station.ServiceName, _Station.Frequency);
                else
                    RaiseNameEvent(_Station.ServiceName, _Station.Multiplex + " " + _Station.Frequency);
            }
            if (textChange)
                RaiseRadioTextEvent(_Station.Text);
        }

        /// <summary>
        /// Reads the reassembled reply header: sequence ID at offset 2, payload size at 3 (counting
        /// bytes 4..7 plus the parameters), sub-result at 6 and subsystem at 7, with the parameters
        /// from offset 8. Within a subsystem, replies are told apart by payload size, not by
        /// command byte. Exceptions are logged by the catch, but the finally block still runs, so a
        /// reply whose ID was read dequeues the head command and CheckForChange reports whatever
        /// changed.
        /// </summary>
        private void ProcessMessage(byte[] message)
        {
            /* Confirm Packet type and length
             * Dispatch to received packet handler
            */
            int commandSequence = -1;

            try
            {
                // Only the reply to the command at the head of the queue resets the retry count
                // and stops the reply timer.
                if (message[2] == _SequenceID)
                {
                    _ErrorCount = 0;
                    _TimerCommTimeout.Enabled = false;
                }
                int packetSequence = message[1];
                commandSequence = message[2];
                int payloadSize = message[3];
                int moduleType = message[4];
                int moduleResult = message[5];
                int moduleSubresult = message[6];
                int moduleSystem = message[7];
                // Payload size 0x0A gives 6 parameter bytes at offsets 8..13. A payload size below
                // 4 makes the length negative, and the array creation throws into the catch.
                byte[] parameters = new byte[payloadSize - 4];
                Array.Copy(message, 8, parameters, 0, payloadSize - 4);

                // An invalid command with the InvalidRequest result passes silently. Every other
                // rejection is dumped.
                switch ((ModuleResultType)moduleType)
                {
                    case ModuleResultType.InvalidCommand:
                        if ((ModuleCommandResult)moduleResult != ModuleCommandResult.InvalidRequest)
                        {
                            Dump("Invalid Command->");
                            DumpBuffer(message, 0, message.Length, false);
                        }
                        break;

                    case ModuleResultType.InvalidParameters:
                        Dump("Invalid Parameters->");
                        DumpBuffer(message, 0, message.Length, false);
                        break;
                }
                // Any non-OK result stops here. Because the return is inside the try, the finally
                // block still dequeues the head when the IDs match, so a rejected command is not
                // retried.
                if (moduleType != (byte)ModuleResultType.CommandOK)
                    return;

                switch ((PacketMessages)packetSequence)
                {
                    // The module's answer to a reset. It ends the ATR wait, so later timeouts go
                    // back to retry handling, restores the 1000 ms reply interval and stops
                    // polling. Power and band are left as they were.
                    case PacketMessages.PM_RadioATRUpdate:
                        {
                            Dump("PM_RadioATRUpdate - ATR received");

                            RaiseRadioInitializedEvent();
                            _WaitingForATR = false;
                            _TimerCommTimeout.Enabled = false;
                            _TimerCommTimeout.Interval = 1000;
                            _Station.Clear();
                            _isScanning = false;
                            _TimerPolling.Enabled = false;
                        }
                        break;
                    case PacketMessages.PM_CommandUpdate:
                        switch ((ModuleSystems)moduleSystem)
                        {
                            #region PM_CommandUpdate : Power
                            case ModuleSystems.Power:
                                switch (payloadSize)    // Easy to mistake this for message number as in message
                                {
                                    // Payload 4 carries no parameters and means the radio is off.
                                    // The power event goes out unless CMD_RadioOff(true)
                                    // suppressed it.
                                    case 0x04:
                                        _Power = RadioState.RadioOff;
                                        RaiseRadioPowerEvent(Power);
                                        _Station.Clear();
                                        _isScanning = false;
                                        _TimerPolling.Enabled = false;
                                        break;
                                    // Payload 0x0A is the FM-on reply, with the tuned frequency in
                                    // parameters 0..3. The power event is raised before
                                    // _SupressPowerOffEvent is cleared, so after a band switch it
                                    // is still withheld, while the band and tune events still go
                                    // out.
                                    case 0x0a:
                                        _Power = RadioState.RadioOn;
                                        RaiseRadioPowerEvent(Power);
                                        _SupressPowerOffEvent = false;
                                        _Band = RadioBand.FM;
                                        RaiseRadioBandEvent(Band);
                                        _Station.Clear();
                                        GetFMFreq(parameters, 0);
                                        RaiseFmTuneEvent(_Station);
                                        _TimerPolling.Interval = 1000;
                                        _TimerPolling.Enabled = true;
                                        _isScanning = false;
                                         break;
                                    // Payload 5 is the DAB-on reply, with one parameter byte.
                                    // Polling starts at once, as it does for FM.
                                    case 0x05:
                                        _Power = RadioState.RadioOn;
                                        RaiseRadioPowerEvent(Power);
                                        _SupressPowerOffEvent = false;
                                        _Band = RadioBand.DAB;
                                        RaiseRadioBandEvent(Band);
                                        _Station.Clear();

                                        _TimerPolling.Interval = 1000;
                                        _TimerPolling.Enabled = true;
                                        _isScanning = false;

                                        if (parameters[0] == 0) // No stations
                                        {
                                            SendCommandToModule(ModuleSystems.DABScan, ModuleCommands.DABScan);
                                        }
                                        break;
                                }
                                break;
                            #endregion
                            #region PM_CommandUpdate : DAB Scan
                            case ModuleSystems.DABScan:
                                switch (payloadSize)
                                {
                                    case 0x04:  // Start DAB Scan
                                        // Resets the found count, which each later
                                        // PM_DABScanUpdate increments.
                                        _isScanning = true;
                                        _DABScanStationsFound = 0;
                                        break;
                                }
                                break;
                            #endregion
                            #region PM_CommandUpdate : DAB Station
                            #region DAB Decode Table
                            // **********************************************
                            // Digital Radio Specific
                            // **********************************************
                            // Schedule speed - see Table E7
                            // 
                            // Offset Size Type     Variable Reference
                            // Bit  0..7    0000000000hhhhhh
                            // 0           6 BYTE  ExtendedCountryCode     c5.2.3
                            // 7           1 BYTE  EnsembleECC             m8.5
                            // 8           2 BYTE  EnsembleID              m5.1
                            // Bytes10..11 are reserved
                            // Services
                            // Offset Size  Type      Variable                MSB         Reference
                            // 12       16  STRING    Label                   first       c5.1.4
                            // 28        1  BYTE      OutputMode              Bit 0 (LSB) c5.4
                            // 29       16  BYTE      Multiplex               first       m8.5
                            // 45        2  SHORT     FrameCount              MSB first
                            // 47        2  SHORT     FrameCountDown          MSB first
                            // 49       16  BYTE      SubChannelID            first       m5.1, c5.3.2.1
                            // 65        2  SHORT     SubChannelStartAddress  MSB first   c6.2.1 CIF
                            // 67        1  BYTE      SubChannelAFCheck       Bit 7 (LSB) c6.2.2.4
                            // 68       16  STRING    Frequency               first       From c5.2.4 - c5.2.5£
                            // 84       16  BYTE      Genre                   first       c5.3.2.3, c5.3.2.4
                            // 100       1  BYTE      RFU                     -           Low = DAB, High = DAB+
                            // **********************************************
                            #endregion
                            case ModuleSystems.DABStation:
                                switch (payloadSize)
                                {
                                    case 0x88:  // Scan results is same as return when station tuned
                                        // Payload 0x88 gives 132 parameter bytes, so the 31 tuning
                                        // bytes at 101..131 end exactly at the array's end. The
                                        // record goes into _NewStation, not the current station,
                                        // so that DABTuneStation can later send its tuning bytes.
                                        _NewStation.Band = RadioBand.DAB;
                                        _NewStation.ServiceName = ArrayToString(parameters, 0, 16).Trim();
                                        _NewStation.ShortServiceName = ArrayToString(parameters, 16, 8).Trim();
                                        _NewStation.Multiplex = ArrayToString(parameters, 29, 16).Trim();
                                        _NewStation.Frequency = ArrayToString(parameters, 68, 16).Trim();
                                        _NewStation.Genre = ArrayToString(parameters, 84, 16).Trim();

                                        Array.Copy(parameters, 101, _NewStation.RawTuningInfo, 0, 31);
                                        RaiseDabStationEvent(_NewStation);
                                        break;
                                }
                                break;
                            #endregion
                            #region PM_CommandUpdate : DAB Status
                            case ModuleSystems.DABStatus:
                                switch (payloadSize)
                                {
                                    // Payload sizes 1, 7 and 9 are accepted and ignored.
                                    case 0x01:
                                        break;
                                    case 0x07:
                                        break;
                                    case 0x09:
                                        break;
                                    case 0x06: // Digital Signal
                                        // The low nibble of the first parameter selects the bit
                                        // rate: 0x48 gives 8 and so "128Kbps", while 0 or 0x0F
                                        // give an empty string. Bit 1 of the second parameter set
                                        // means mono.
                                        switch (parameters[0] & 0x0F)
                                        {
                                            case 0x01: _Station.BitRate = "32Kbps"; break;
                                            case 0x02: _Station.BitRate = "48Kbps"; break;
                                            case 0x03: _Station.BitRate = "56Kbps"; break;
                                            case 0x04: _Station.BitRate = "64Kbps"; break;
                                            case 0x05: _Station.BitRate = "80Kbps"; break;
                                            case 0x06: _Station.BitRate = "96Kbps"; break;
                                            case 0x07: _Station.BitRate = "112Kbps"; break;
                                            case 0x08: _Station.BitRate = "128Kbps"; break;
                                            case 0x09: _Station.BitRate = "160Kbps"; break;
                                            case 0x0A: _Station.BitRate = "192Kbps"; break;
                                            case 0x0B: _Station.BitRate = "224Kbps"; break;
                                            case 0x0C: _Station.BitRate = "256Kbps"; break;
                                            case 0x0D: _Station.BitRate = "320Kbps"; break;
                                            case 0x0E: _Station.BitRate = "384Kbps"; break;
                                            default: _Station.BitRate = ""; break;
                                        }
                                        _Station.Audiomode = (parameters[1] & 0x02) == 0x02 ? AudioMode.Mono : AudioMode.Stereo;
                                        break;
                                    case 0x08: // Station
                                        // A lower value gives a higher quality on a 0..5 scale.
                                        // For example, 25 falls in the 21..30 band and gives 3,
                                        // and anything above 50 gives 0.
                                        int value = parameters[0];
                                        if (value <= 10)
                                            _Station.SignalQuality = 5;
                                        else if (value <= 20)
                                            _Station.SignalQuality = 4;
                                        else if (value <= 30)
                                            _Station.SignalQuality = 3;
                                        else if (value <= 40)
                                            _Station.SignalQuality = 2;
                                        else if (value <= 50)
                                            _Station.SignalQuality = 1;
                                        else
                                            _Station.SignalQuality = 0;
                                        break;
                                    // Six parameters: minute, hour, day, month and a big-endian
                                    // year in bytes 4..5, which are reversed in place on
                                    // little-endian hosts. Out-of-range fields make the DateTime
                                    // constructor throw, and ProcessMessage's catch logs that. The
                                    // result is only stored in _DateTime and logged.
                                    case 0x0A:
                                        if (BitConverter.IsLittleEndian)
                                            Array.Reverse(parameters, 4, 2);
                                        short year = BitConverter.ToInt16(parameters, 4);
                                        DateTime date = new DateTime(year, parameters[3], parameters[2], parameters[1], parameters[0], 0);
                                        _DateTime = date.ToString();
                                        Dump("DateTime=" + _DateTime);
                                        break;
                                    // Same record layout as the DABStation reply, but written to
                                    // the current station instead of _NewStation.
                                    case 0x88:  // Scan results is same as return when station tuned
                                        _Station.Band = RadioBand.DAB;
                                        _Station.ServiceName = ArrayToString(parameters, 0, 16).Trim();
                                        _Station.ShortServiceName = ArrayToString(parameters, 16, 8).Trim();
                                        _Station.Multiplex = ArrayToString(parameters, 29, 16).Trim();
                                        _Station.Frequency = ArrayToString(parameters, 68, 16).Trim();
                                        _Station.Genre = ArrayToString(parameters, 84, 16).Trim();

                                        Array.Copy(parameters, 101, _Station.RawTuningInfo, 0, 31);
                                        break;
                                }
                                break;
                            #endregion
                            #region PM_CommandUpdate : FM Tuner
                            case ModuleSystems.FMTuner:
                                switch (payloadSize)
                                {
                                    #region PM_CommandUpdate : FMTuner - FM Scan Start
                                    case 0x0A: // Start FM Scan Up/Down
                                        // Marks the station tuned, reports the frequency read from
                                        // parameters 0..3 and clears _isScanning.
                                        _Band = RadioBand.FM;
                                        _Station.Audiomode = AudioMode.Stereo;
                                        GetFMFreq(parameters, 0);
                                        _Station.Tuning = TuningStatus.Tuned;
                                        RaiseFmTuneEvent(_Station);
                                        _isScanning = false;
                                        break;
                                    #endregion
                                    case 0x0E: // Full status command 11 returned
                                        // Here bit 1 of parameters[5] set means stereo, the
                                        // opposite sense to bit 1 in the DAB digital-signal reply.
                                        // The signal level is big-endian in parameters 6..7,
                                        // capped at 1535 and scaled to 0..100. For example, 0x03
                                        // 0x00 is 768, and 768 * 100 / 1535 gives 50 after integer
                                        // division.
                                        _Station.Audiomode = (parameters[5] & 0x02) == 0x02 ? AudioMode.Stereo : AudioMode.Mono;
                                        int level = (parameters[6] * 256) + parameters[7];

                                        if (level > 1535)
                                            level = 1535;
                                        _Station.SignalQuality = level * 100 / 1535;
                                        break;
                                }
                                break;
                            #endregion
                        }
                        break;
                    case PacketMessages.PM_DABScanUpdate:
                        Dump("PM_DABScanUpdate");
                        // Module sends all results in one message with minimal reporting for Event
                        // Send events for reporting as we go
                        // byte 6 = remaining time of scan
                        // 0x3A4L = Scan finish (all other values are min, sec)
                        int TimeLeft = parameters[2] * 256 + parameters[3];
                        TimeLeft = TimeLeft - 0x2AB5;
                        int pc = TimeLeft * 100 / 0xFB1;
                        if (parameters[2] == 0x3A)
                            _isScanning = false;
                        // Every scan update counts as one more station found. A zero byte at
                        // parameters[9] yields an empty multiplex instead of decoding 16 bytes
                        // there.
                        _DABScanStationsFound++;
                        if (parameters[9] == 0)
                            _NewStation.Multiplex = "";
                        else
                            _NewStation.Multiplex = ArrayToString(parameters, 9, 16).Trim();
                        
                        RaiseDabScanEvent(pc, _DABScanStationsFound, _NewStation.Multiplex);
                        break;
                    case PacketMessages.PM_TextUpdate:
                        Dump("PM_TextUpdate - Radio text update.");
                        // parameters[2] holds the text length and the text starts at
                        // parameters[3]. A length that runs past the parameter array makes
                        // ArrayToString throw. The text event itself comes from CheckForChange.
                        _Station.Text = ArrayToString(parameters, 3, parameters[2]).Trim();
                        break;
                    case PacketMessages.PM_DABTuneUpdate:
                        Dump("PM_DABTuneUpdate");
                        // The tuning state sits in parameters[0], so each station field starts one
                        // byte later than in the DABStation record, and the genre two bytes later
                        // at 86.
                        _Station.Band = RadioBand.DAB;
                        _Station.ServiceName = ArrayToString(parameters, 1, 16).Trim();
                        _Station.ShortServiceName = ArrayToString(parameters, 17, 8).Trim();
                        _Station.Multiplex = ArrayToString(parameters, 30, 16).Trim();
                        _Station.Frequency = ArrayToString(parameters, 69, 16).Trim();
                        _Station.Genre = ArrayToString(parameters, 86, 16).Trim();
                        Array.Copy(parameters, 102, _Station.RawTuningInfo, 0, 31);
                        // Tuning states
                        // 0 : Tuning
                        // 1 : ???
                        // 2 : Searching
                        // 3 : ???
                        // 4 : Tuned
                        // 5 : No Service 
                        // 8 : Tune Request Accepted
                        switch (parameters[0])
                        {
                            // States 1, 2 and any unlisted value leave Tuning as it was.
                            case 0: _Station.Tuning = TuningStatus.Tuning; Dump("  - Tuning."); break;
                            case 1: Dump(" - Signal ???"); break;
                            case 2: Dump(" - Searching..."); break;
                            case 4: _Station.Tuning = TuningStatus.Tuned; Dump("  - Tuned."); break;
                            case 5: _Station.Tuning = TuningStatus.NoService; Dump("  - No Service."); break; // Usually coupled with decreasing signal quality until service is possibly available
                        }

                        RaiseDabTuneEvent(_Station);
                        // Once tuned, the two status requests are queued at once, without waiting
                        // for the polling timer.
                        if (_Station.Tuning == TuningStatus.Tuned)
                        {
                            SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.DABStatus3);
                            SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.DABStatus4);
                        }
                        break;
                    case PacketMessages.PM_FMScanUpdate:
                        Dump("PM_FMScanUpdate - FM scan update.");
                        GetFMFreq(parameters, 1);
                        // Bit 1 of parameters[0] set marks the end of the scan, with the frequency
                        // in parameters 1..4: polling resumes and a tune event is raised.
                        // Otherwise the scan is still running, polling stops, and a scan event is
                        // raised only when Freq divided by 100 has no remainder.
                        if ((parameters[0] & 0x02) == 0x02)
                        {
                            _isScanning = false;
                            _TimerPolling.Enabled = true;
                            _Station.Tuning = TuningStatus.Tuned;
                            RaiseFmTuneEvent(_Station);
                        }
                        else
                        {
                            _isScanning = true;
                            _TimerPolling.Enabled = false;
                            _Station.Tuning = TuningStatus.Tuning;
                            if ((_Station.Freq / 100d) % 1 == 0)
                                RaiseFmScanEvent(_isScanning, _Station.Frequency);
                        }
                        break;
                    case PacketMessages.PM_FMNameUpdate: // Only in message 0 per N5 spec
                        Dump("PM_FMNameUpdate - FM station name update.");
                        // An eight-byte name after a one-byte prefix. The name event comes from
                        // CheckForChange.
                        _Station.ServiceName = ArrayToString(parameters, 1, 8).Trim();
                        break;
                    // These packet types, and any unknown value, are only logged.
                    case PacketMessages.PM_DABTextUpdate:
                    case PacketMessages.PM_QualityUpdate:
                    case PacketMessages.PM_RDSUpdate:
                    case PacketMessages.PM_RDSTextUpdate:
                    case PacketMessages.PM_TimeUpdate:
                    default:
                        Dump("Unhandled message");
                        break;
                }
            }
            catch (Exception e)
            {
                Dump(e.Message + e.StackTrace);
            }
            finally
            {
                // commandSequence stays -1 if the header could not be read, so such a message
                // never dequeues anything. A message carrying another ID also leaves the head
                // command in place and its reply timer running.
                lock (_QueueLock)
                {
                    if (commandSequence == _SequenceID)     // Only respond to current command
                    {
                        if (_Queue.Count > 0)
                        {
                            _Queue.Dequeue();   // We are done with this now
                                                // Keep going until we are out of commands
                            if (_Queue.Count > 0)
                                SendQueuedItemToModule();
                        }
                    }
                }

                // Runs after every message, handled or not, so listeners see changes made by any
                // branch above.
                CheckForChange();
            }    
        }
        #endregion
        #endregion

        #region Processing Functions
        #region Host Api Functions
        /// <summary>
        /// Returns 0 after opening and resetting, -2 for an empty port name, and -1 if any step
        /// throws, with the exception logged. A null name passes the first check, fails when
        /// assigned to PortName and returns -1.
        /// </summary>
        public int Open(string SerialPortName)
        {
            int RetVal = 0;
            Dump("Radio Init called");

            try
            {
                if (SerialPortName == "")
                {
                    return -2; // radio_noserialport
                }

                // Resets local state before touching the port, so no old queue entries or
                // half-assembled replies survive a reopen.
                _Power = RadioState.RadioOff;
                _Band = RadioBand.FM;
                _TimerPolling.Enabled = false;
                _Station.Clear();
                _Queue.Clear();
                _Message.Clear();

                Dump("Radio Init on COM Port: " + SerialPortName );

                // A port left open by an earlier call is flushed and closed, then the method
                // pauses for one second before reopening.
                if (_SerialPort.IsOpen)
                {
                    _SerialPort.DiscardOutBuffer();
                    _SerialPort.DiscardInBuffer();
                    _SerialPort.Close();
                    Thread.Sleep(1000);
                }

                _SerialPort.PortName = SerialPortName;
                // 115200 baud, 8 data bits, no parity, one stop bit. A receive threshold of 1
                // raises DataReceived on every arrival, and the handler itself waits until 32
                // bytes are buffered.
                _SerialPort.BaudRate = 115200;
                _SerialPort.DataBits = 8;
                _SerialPort.Parity = Parity.None;
                _SerialPort.StopBits = StopBits.One;
                _SerialPort.ReceivedBytesThreshold = 1;
                _SerialPort.Open();

                // Open returns before the ATR reply or the five-second timeout, and each of those
                // reports the outcome by event.
                RadioReset();
            }
            catch (Exception e)
            {
                Dump("Exception: " + e.ToString() + " in RadioInit");
                RetVal = -1;
            }

            return RetVal; // radio_ok
        }

        /// <summary>
        /// Queues the off command if the radio is on and then closes the port; the off command is
        /// written only if the queue was empty at that point. State is reset either way, and any
        /// exception is logged, not thrown.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_Power == RadioState.RadioOn)
                    CMD_RadioOff(false);

                if (_SerialPort.IsOpen)
                    _SerialPort.Close();

                _Power = RadioState.RadioOff;
                _Band = RadioBand.FM;
                _TimerPolling.Enabled = false;
                _Station.Clear();
                _Queue.Clear();
                _Message.Clear();
            }
            catch (Exception e)
            {
                Dump("Exception: " + e.ToString() + " in Close");
            }
        }

        /// <summary>
        /// Does nothing unless the tracked state is on. _Power changes only when the module's off
        /// reply arrives.
        /// </summary>
        public void RadioOff()
        {
            if (_Power == RadioState.RadioOn)
            {
                Dump("RadioOff()");
                CMD_RadioOff(false);
            }
        }

		/// <summary>
		/// Sets the band that RadioOn powers up into. If the radio is already on, nothing changes.
		/// </summary>
		public void RadioOn(RadioBand band)
		{
			if (_Power == RadioState.RadioOff)
				_Band = band;
			RadioOn();
		}

        /// <summary>
        /// Does nothing if the port is closed or the radio is already on. FM is powered with one
        /// data byte 0x01, DAB with none. _Power is not set here but changes when the power reply
        /// arrives, so a second call before then queues another power-on.
        /// </summary>
        public void RadioOn()
        {
            if (!_SerialPort.IsOpen)
                return;

			if (_Power == RadioState.RadioOff)
			{
				Dump("RadioOn()");
				_Station.Clear();
                _isScanning = false;

				switch (_Band)
				{
					case RadioBand.FM:
						SendCommandToModule(ModuleSystems.Power, ModuleCommands.FMOn, 0x01);
						break;
					case RadioBand.DAB:
						SendCommandToModule(ModuleSystems.Power, ModuleCommands.DABOn);
						break;
				}
			}
        }

        /// <summary>
        /// Runs only while the radio is on, not scanning, and with polling enabled. FM asks for
        /// full tuner status, which the FMTuner branch for payload 0x0E reads, and DAB queues two
        /// status requests.
        /// </summary>
        public void PollRadioStatus()
        {
            if ((_Power == RadioState.RadioOn) && (!_isScanning) && (_TimerPolling.Enabled))
				switch (Band)
				{
					case RadioBand.FM:
						SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMStatusFull);
						break;
					case RadioBand.DAB:
						SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.DABStatus3);
                        SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.DABStatus4);
						break;
				}
        }

        #region DAB Specific
        /// <summary>
        /// Switches bands by queueing an off command with its event suppressed, then a DAB-on
        /// command. The queue sends them in that order, each one after the reply to the one before.
        /// _Band is set at once, before either reply arrives.
        /// </summary>
        public void RadioDAB()
        {
            if (_Power == RadioState.RadioOn)
            {
                Dump("RadioDAB()");
                _Station.Clear();
                CMD_RadioOff(true); // Need message off event before moving on to start DAB
                SendCommandToModule(ModuleSystems.Power, ModuleCommands.DABOn);
                _Band = RadioBand.DAB;
            }
        }

        /// <summary>
        /// All DAB navigation calls require the radio on, the DAB band and no scan in progress;
        /// otherwise they are silently ignored.
        /// </summary>
        public void DABStationDown()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
                SendCommandToModule(ModuleSystems.DABStation, ModuleCommands.DABScrollDown, 0x00);
        }

        public void DABStationUp()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                SendCommandToModule(ModuleSystems.DABStation, ModuleCommands.DABScrollUp, 0x00);
                Dump("DABStationUp()");
            }
        }

        public void DABStationFirst()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                SendCommandToModule(ModuleSystems.DABStation, ModuleCommands.DABFirst);
                Dump("DABStationFirst()");
            }
        }

        public void DABStationLast()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                SendCommandToModule(ModuleSystems.DABStation, ModuleCommands.DABLast);
                Dump("DABStationLast()");
            }
        }

        /// <summary>
        /// Tunes to the last record stored in _NewStation, and sends nothing if that record isn't
        /// valid. The tuning bytes go out as command data, which spans several frames when it holds
        /// 25 bytes or more.
        /// </summary>
        public void DABTuneStation()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                Dump("DABTuneStation()");
                if (_NewStation.IsValid)
                    SendCommandToModule(ModuleSystems.DABTune, ModuleCommands.DABTune, _NewStation.RawTuningInfo);
            }
        }
        /// <summary>
        /// Same checks and frame handling as DABTuneStation, using the given station's tuning
        /// bytes. A null station throws at the IsValid check.
        /// </summary>
        public void DABTuneDirectStation(Station station)
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                Dump("DABTuneStation()");
                if (station.IsValid)
                    SendCommandToModule(ModuleSystems.DABTune, ModuleCommands.DABTune, station.RawTuningInfo);
            }
        }

        /// <summary>
        /// Allowed on either band. It powers off with the event suppressed and then powers on with
        /// DABOnClear. If the reply is the payload-5 DAB-on reply and its parameter is zero,
        /// ProcessMessage queues the scan command. _Band is not changed here; that reply sets it.
        /// </summary>
        public void DABScan()
        {
            if ((_Power == RadioState.RadioOn) && (!_isScanning))
            {
                Dump("DABScan()");
                CMD_RadioOff(true); // Need off event be for DAB Scan so radio can be reset
                SendCommandToModule(ModuleSystems.Power, ModuleCommands.DABOnClear);
            }
        }

        /// <summary>
        /// Items 0, 1 and 2 request station, time/date and digital-signal status. Any other value
        /// is ignored.
        /// </summary>
        public void DABInfo(int item)
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.DAB) && (!_isScanning))
            {
                Dump("DABInfo(" + item.ToString() + ")");
                switch (item)
                {
                    case 0:
                        SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.Station);
                        break;
                    case 1:
                        SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.TimeDate);
                        break;
                    case 2:
                        SendCommandToModule(ModuleSystems.DABStatus, ModuleCommands.DigitalSignal);
                        break;
                }
            }
        }
        #endregion

		/// <summary>
		/// Mirror of RadioDAB for FM: an off command with its event withheld, then FM-on with data
		/// byte 0x01.
		/// </summary>
		public void RadioFM()
		{
			if (_Power == RadioState.RadioOn)
			{
				Dump("RadioFM()");
				_Station.Clear();
                CMD_RadioOff(true); // Need message off event before moving on to start FM
                SendCommandToModule(ModuleSystems.Power, ModuleCommands.FMOn, 0x01);
				_Band = RadioBand.FM;
			}
		}

		/// <summary>
		/// Sends the command with no data. The same command is also queued ahead of each FM scan
		/// start, scan stop and direct tune in this class.
		/// </summary>
		public void FMAuto()
		{
			if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
			{
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMAuto);
				Dump("FMAuto()");
			}
		}

		public void FMMono()
		{
			if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
			{
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMMono);
				Dump("FMMono()");
			}
		}

		/// <summary>
		/// Clearing the station and reporting it first gives listeners empty station values while
		/// the scan runs. FMAuto is queued ahead of the scan command.
		/// </summary>
		public void FMScanDown()
		{
			if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
			{
                _Station.Clear();
                CheckForChange();
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMAuto);
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMScanDown);
				Dump("FMScanDown()");
			}
		}

		/// <summary>
		/// Same sequence as FMScanDown, with the upward scan command.
		/// </summary>
		public void FMScanUp()
		{
			if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
			{
                _Station.Clear();
                CheckForChange();
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMAuto);
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMScanUp);
				Dump("FMScanUp()");
			}
		}

        /// <summary>
        /// Acts only while an FM scan is running. It stops the scan by queueing FMAuto and a
        /// tune-up with data 0x00.
        /// </summary>
        public void FMScanStop()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM) && (_isScanning))
            {
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMAuto);
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMTuneUp, 0x00);
                Dump("FMScanStop()");
            }
        }

        public bool FMTuneFreq(int frequency)
        {
            bool OK = false;

            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
            {
                // Accepts 87500..108000 kHz. Values outside the range return false, as does a
                // call while the radio is off or on DAB.
                switch (frequency)
                {
                    case int n when (n > 108000):
                        Dump("   ERROR: Frequency too high: " + frequency.ToString());
                        return OK;
                    case int n when (n < 87500):
                        Dump("   ERROR: Frequency too low: " + frequency.ToString());
                        return OK;
                }

                // The frequency is sent as a 4-byte big-endian integer: 98500 becomes 00 01 80 C4.
                byte[] data = BitConverter.GetBytes(frequency);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(data);

                // The cleared station, holding only the new frequency as "98.50" for 98500, is
                // reported through CheckForChange before the module confirms the tune.
                _Station.Clear();
                _Station.Frequency = (frequency / 1000d).ToString("##.00");
                CheckForChange();
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMAuto);
                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMTune, data);
                Dump("FMTuneFreq()");
                OK = true;
            }
            return OK;
        }

        /// <summary>
        /// The step byte is 2 when Freq divided by 100 has no fractional part and 1 otherwise: a
        /// Freq of 9800 sends 2, and 9850 sends 1. The decimal cast keeps the division exact.
        /// </summary>
        public void FMTuneUp()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
            {
                byte step = 0x01;

                if (((decimal) CurrentStation.Freq / 100) % 1 == 0)
                    step = 0x02;

                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMTuneUp, step);
                Dump("FMTuneUp()");
            }
        }

        /// <summary>
        /// Same step rule as FMTuneUp, with the downward command.
        /// </summary>
        public void FMTuneDown()
        {
            if ((_Power == RadioState.RadioOn) && (Band == RadioBand.FM))
            {
                byte step = 0x01;

                if (((decimal)CurrentStation.Freq / 100) % 1 == 0)
                    step = 0x02;

                SendCommandToModule(ModuleSystems.FMTuner, ModuleCommands.FMTuneDown, step);
                Dump("FMTuneDown()");
            }
        }
        #endregion
        #endregion

        #region Events
        #region Public Event
        /// <summary>
        /// Handlers run on whichever thread detected the change: the serial receive thread, a timer
        /// thread or the calling thread.
        /// </summary>
        public event EventHandler<RadioStatusEventArgs> RadioStatusEvent;
        public event EventHandler RadioInitializedEvent;
        public event EventHandler RadioNotFoundEvent;
        public event EventHandler<RadioPowerEventArgs> RadioPowerEvent;
        public event EventHandler<RadioTextEventArgs> RadioTextEvent;
        public event EventHandler<RadioBandEventArgs> RadioBandEvent;
        public event EventHandler<DABServiceInformationEventArgs> DabStationEvent;
        public event EventHandler<DabTuneEventArgs> DabTuneEvent;
        public event EventHandler<DabScanEventArgs> DabScanEvent;
        public event EventHandler<FmTuneEventArgs> FmTuneEvent;
        public event EventHandler<FMScanEventArgs> FmScanEvent;
        public event EventHandler<StationNameEventArgs> FmStationNameEvent;
        public event EventHandler<EventDisplayFaultEventArgs> DisplayFaultEvent;
        #endregion

        #region Raise Events
        /// <summary>
        /// Drops the message when Debugging is off, before checking for listeners.
        /// </summary>
        private void RaiseDisplayFaultEvent(string _msg)
        {
            if (!_Debugging)
                return;

            if (DisplayFaultEvent != null)
            {
                EventDisplayFaultEventArgs args = new EventDisplayFaultEventArgs(_msg);
                DisplayFaultEvent(this, args);
            }
        }

        /// <summary>
        /// Raised with null event args, as is RadioInitializedEvent.
        /// </summary>
        private void RaiseRadioNotFoundEvent()
        {
            if (RadioNotFoundEvent != null)
            {
                RadioNotFoundEvent(this, null);
            }
        }

        private void RaiseRadioInitializedEvent()
        {
            if (RadioInitializedEvent != null)
            {
                RadioInitializedEvent(this, null);
            }
        }

        private void RaiseDabScanEvent(int pc, int count, string mux)
        {
            if (DabScanEvent != null)
            {
                DabScanEventArgs args = new DabScanEventArgs(pc, count, mux);
                DabScanEvent(this, args);
            }
        }

        private void RaiseDabStationEvent(Station station)
        {
            if (DabStationEvent != null)
            {
                DABServiceInformationEventArgs args = new DABServiceInformationEventArgs(station);
                DabStationEvent(this, args);
            }
        }

        /// <summary>
        /// Passes the station's fields to the event args, not the Station object.
        /// </summary>
        private void RaiseDabTuneEvent(Station station)
        {
            if (DabTuneEvent != null)
            {
                DabTuneEventArgs args = new DabTuneEventArgs(station.ServiceName, station.Multiplex, station.Frequency, station.Genre, station.Tuning, station.RawTuningInfo);
                DabTuneEvent(this, args);
            }
        }

        private void RaiseFmScanEvent(bool scanning, string frequency)
        {
            if (FmScanEvent != null)
            {
                FMScanEventArgs args = new FMScanEventArgs(scanning, frequency);
                FmScanEvent(this, args);
            }
        }

        private void RaiseFmTuneEvent(Station station)
        {
            if (FmTuneEvent != null)
            {
                FmTuneEventArgs args = new FmTuneEventArgs(station.Frequency);
                FmTuneEvent(this, args);
            }
        }

		private void RaiseRadioBandEvent(RadioBand band)
		{
			if (RadioBandEvent != null)
			{
				RadioBandEventArgs args = new RadioBandEventArgs(band);
				RadioBandEvent(this, args);
			}
		}

		/// <summary>
		/// Every power event, on or off, is withheld while _SupressPowerOffEvent is set.
		/// </summary>
		private void RaiseRadioPowerEvent(RadioState power)
		{
            if (_SupressPowerOffEvent)
                return;

			if (RadioPowerEvent != null)
			{
				RadioPowerEventArgs args = new RadioPowerEventArgs(power);
				RadioPowerEvent(this, args);
			}
		}

		private void RaiseRadioStatusEvent(AudioMode mode, string bitrate, int quality)
		{
			if (RadioStatusEvent != null)
			{
				RadioStatusEventArgs args = new RadioStatusEventArgs(mode, bitrate, quality);
				RadioStatusEvent(this, args);
			}
		}

        /// <summary>
        /// Raised for both FM and DAB. The second argument is the frequency for FM, or the
        /// multiplex and frequency for DAB.
        /// </summary>
        private void RaiseNameEvent(string name, string frequency)
        {
            if (FmStationNameEvent != null)
            {
                StationNameEventArgs args = new StationNameEventArgs(name, frequency);
                FmStationNameEvent(this, args);
            }
        }

        private void RaiseRadioTextEvent(string radioText)
		{
			if (RadioTextEvent != null)
			{	RadioTextEventArgs args = new RadioTextEventArgs(radioText);
				RadioTextEvent(this, args);
			}
		}
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Skips the poll while PollInhibit is set or any command is queued, so polls do not stack
        /// up behind other commands. The queue count is read without the lock.
        /// </summary>
        private void _TimerPolling_Elapsed(object sender, ElapsedEventArgs e) 
        {
            if ((_PollInhibit) || (_Queue.Count > 0))
                 return;

            PollRadioStatus();
      }

        /// <summary>
        /// The first timeout resends the head command. The second drops it and moves on. If the
        /// count goes past 2 before a reply to the head command resets it, the whole queue is cleared.
        /// </summary>
        private void _TimerCommTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            _TimerCommTimeout.Enabled = false;  // Once command out of queue, enable again to check if response received

            // After a reset with no ATR, only RadioNotFoundEvent is raised. The timer stays off
            // and the queued commands are untouched.
            if (_WaitingForATR)
            {
                RaiseRadioNotFoundEvent();
                return;
            }
            
            lock (_QueueLock)
            {
                _ErrorCount++;
                if (_ErrorCount < 2) //  retry once
                {
                    // The resend goes through SendQueuedItemToModule, which gives it a new
                    // sequence ID and restarts the timer.
                    if (_Queue.Count > 0)
                        SendQueuedItemToModule();
                }
                else if (_ErrorCount == 2) // throw away this command
                {
                    // After the drop, the timer restarts only if another command is sent. Because
                    // the count is not reset here, that next command's first timeout pushes it
                    // past 2.
                    if (_Queue.Count > 0)
                        _Queue.Dequeue();               // Made it this far bail it
 
                    if (_Queue.Count > 0)
                        SendQueuedItemToModule();       // Get the next one
                }
                else
                     _Queue.Clear();                    // Major problem Clear the queue
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Sends any command byte to the FMTuner subsystem with no data. The decimal-to-byte
        /// conversion drops any fraction and throws OverflowException outside 0..255.
        /// </summary>
        public void TestCommand(decimal cmd)
        {
            SendCommandToModule(ModuleSystems.FMTuner, (ModuleCommands)cmd);
        }
    }
}
