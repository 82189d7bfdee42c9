// Stand-in for the sound card and its wave-audio library: one capture device, "USB Audio CODEC",
// whose PCM comes from the file MJSGAUDIO_IN names, and an output that appends what it plays to the
// file MJSGAUDIO_OUT names. One clock drives both, every 100 ms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MJSGAudio.Wave
{
    public class WaveCallbackInfo
    {
        public static WaveCallbackInfo FunctionCallback()
        {
            return new WaveCallbackInfo();
        }
    }

    public class WaveInCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public class WaveInEventArgs : EventArgs
    {
        public WaveInEventArgs(byte[] buffer, int bytesRecorded)
        {
            Buffer = buffer;
            BytesRecorded = bytesRecorded;
        }

        public byte[] Buffer { get; }

        public int BytesRecorded { get; }
    }

    /// <summary>
    /// PCM at a sample rate, sample size and channel count.
    /// </summary>
    public class WaveFormat
    {
        private readonly int _Rate;
        private readonly int _Bits;

        public WaveFormat(int rate, int bits, int channels)
        {
            _Rate = rate;
            _Bits = bits;
            Channels = channels;
        }

        public int Channels { get; }

        internal int BytesPerSecond
        {
            get { return _Rate * _Bits / 8 * Channels; }
        }
    }

    public class WaveFormatExtensible : WaveFormat
    {
        public WaveFormatExtensible(int rate, int bits, int channels) : base(rate, bits, channels)
        {
        }

        public int ChannelMask { get; set; }
    }

    /// <summary>
    /// A stream of PCM to play; WaveFormatEx, where a stream has one, is the format it plays in.
    /// </summary>
    public abstract class WaveStream : Stream
    {
        public abstract WaveFormat WaveFormat { get; }

        public virtual WaveFormatExtensible WaveFormatEx
        {
            get { return null; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The card's clock: every 100 ms it runs each running device once, captures before playback,
    /// on one thread; a device stopped is not run again once Stop returns.
    /// </summary>
    internal static class SoundCard
    {
        private static readonly List<Action> _Devices = new List<Action>();
        private static Thread _Clock;

        public static void Start(Action tick)
        {
            lock (_Devices)
            {
                if (!_Devices.Contains(tick))
                    _Devices.Add(tick);
                if (_Clock == null)
                {
                    _Clock = new Thread(Run) { IsBackground = true, Name = "Sound card" };
                    _Clock.Start();
                }
            }
        }

        public static void Stop(Action tick)
        {
            lock (_Devices)
                _Devices.Remove(tick);
        }

        private static void Run()
        {
            while (true)
            {
                Thread.Sleep(100);
                lock (_Devices)
                    foreach (Action tick in _Devices.ToArray())
                        tick();
            }
        }

        /// <summary>
        /// The file an environment variable names, or null when it is unset.
        /// </summary>
        public static FileStream Open(string variable, FileMode mode)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(path) ? null : new FileStream(path, mode);
        }
    }

    /// <summary>
    /// Captures 100 ms of PCM at each tick from the MJSGAUDIO_IN file, silence once it is used up.
    /// </summary>
    public class WaveIn : IDisposable
    {
        private readonly Action _Tick;
        private FileStream _Input;

        public WaveIn(WaveCallbackInfo callbackInfo)
        {
            _Tick = Capture;
        }

        public static int DeviceCount
        {
            get { return 1; }
        }

        public static WaveInCapabilities GetCapabilities(int device)
        {
            return new WaveInCapabilities { ProductName = "USB Audio CODEC" };
        }

        public WaveFormat WaveFormat { get; set; }

        public int NumberOfBuffers { get; set; }

        public int DeviceNumber { get; set; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public void StartRecording()
        {
            _Input ??= SoundCard.Open("MJSGAUDIO_IN", FileMode.Open);
            SoundCard.Start(_Tick);
        }

        public void StopRecording()
        {
            SoundCard.Stop(_Tick);
        }

        private void Capture()
        {
            byte[] buffer = new byte[WaveFormat.BytesPerSecond / 10];
            _Input?.ReadAtLeast(buffer, buffer.Length, false);
            DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
        }

        public void Dispose()
        {
            StopRecording();
            _Input?.Dispose();
        }
    }

    /// <summary>
    /// Plays a stream: at each tick it reads 100 ms worth at the stream's byte rate and appends
    /// what it read to the MJSGAUDIO_OUT file.
    /// </summary>
    public class WaveOut : IDisposable
    {
        private readonly Action _Tick;
        private WaveStream _Stream;
        private FileStream _Output;

        public WaveOut(WaveCallbackInfo callbackInfo)
        {
            _Tick = Render;
        }

        public int NumberOfBuffers { get; set; }

        public void Init(WaveStream stream)
        {
            _Stream = stream;
        }

        public void Play()
        {
            _Output ??= SoundCard.Open("MJSGAUDIO_OUT", FileMode.Append);
            SoundCard.Start(_Tick);
        }

        public void Stop()
        {
            SoundCard.Stop(_Tick);
        }

        private void Render()
        {
            byte[] buffer = new byte[(_Stream.WaveFormatEx ?? _Stream.WaveFormat).BytesPerSecond / 10];
            int count = _Stream.Read(buffer, 0, buffer.Length);
            _Output?.Write(buffer, 0, count);
            _Output?.Flush();
        }

        public void Dispose()
        {
            Stop();
            _Output?.Dispose();
        }
    }
}
