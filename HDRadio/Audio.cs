/*
 * Finds a capture device by matching a substring of its product name and, once started, plays
 * whatever it records straight through a playback device. The constructor picks the device index,
 * with -2 meaning there is nothing to use, and builds the output chain once. Start builds the
 * capture side and hooks its DataAvailable event, which pushes each recorded block into
 * mainOutputStream for waveOut to play. Pause stops both sides but keeps them, and a later Start
 * resumes them. Stop disposes everything and sets the index back to -2, so after that DeviceExists
 * is false and Start does nothing.
 */
using System;
using System.Linq;
using MJSGAudio.Wave;

namespace HDRadio
{
    public class Audio
    {
        /// <summary>
        /// Recording using waveIn api with event notification
        /// </summary>
        WaveIn waveIn;
        /// <summary>
        /// Created once in the constructor and disposed only in Stop, so it is not rebuilt by a
        /// later Start.
        /// </summary>
        WaveOut waveOut;
        /// <summary>
        /// Buffer between the two sides: waveIn_DataAvailable writes into it and waveOut reads from
        /// it.
        /// </summary>
        WaveOutStream mainOutputStream;

        #region Public Variables

        /// <summary>
        /// True from a successful first Start until Stop; reset by Start's catch so a failed start
        /// can be retried.
        /// </summary>
        private bool _Active;
        public bool IsActive
        {
            get { return _Active; }
        }

        private bool _Paused;
        /// <summary>
        /// Index of the matched capture device. -2 is used for no device, for failed output setup
        /// and for after Stop; every public entry point that needs the device checks for it.
        /// </summary>
        private int deviceIndex;
        #endregion

        #region Class Setup

        public Audio()
        {

            _Active = false;
            _Paused = false;
            deviceIndex = -2;  //Fall through value, means none found

            // On OS major version 6 or later the first name is tried and the second is the
            // fallback; earlier versions search only for the second. Matching is a case-sensitive
            // Contains, and the first match wins.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                //Try Vista/Win7 method first
                string deviceName = "HD Radio";
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                {
                    WaveInCapabilities capabilities = WaveIn.GetCapabilities(i);

                    if (capabilities.ProductName.Contains(deviceName))
                    {
                        deviceIndex = i;
                        break;
                    }
                }
                //If still not found, try old XP way
                if (deviceIndex == -2)
                {
                    deviceName = "USB Audio CODEC";
                    for (int i = 0; i < WaveIn.DeviceCount; i++)
                    {
                        WaveInCapabilities capabilities = WaveIn.GetCapabilities(i);
                        if (capabilities.ProductName.Contains(deviceName))
                        {
                            deviceIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                string deviceName = "USB Audio CODEC";
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                {
                    if (WaveIn.GetCapabilities(i).ProductName.Contains(deviceName))
                    {
                        deviceIndex = i;
                        break;
                    }
                }
            }

            //no device found, abort process
            if (deviceIndex == -2)
            {
                return;
            }

            // If any step of the output setup throws, the partly built player is disposed and the
            // device is marked missing, so Start returns at once.
            try
            {
                // Output
                mainOutputStream = new WaveOutStream();
                waveOut = new WaveOut(WaveCallbackInfo.FunctionCallback());

                waveOut.NumberOfBuffers = 3;
                waveOut.Init(mainOutputStream);
            }
            catch
            {
                waveOut?.Dispose();
                deviceIndex = -2;
            }
        }

        /// <summary>
        /// Releases the devices if the instance is collected while still active; Stop returns
        /// immediately when the index is already -2.
        /// </summary>
        ~Audio()
        {
            Stop();
        }

        public bool DeviceExists
        {
            // False when no name matched, when output setup failed, or after Stop has run.
            get { return (deviceIndex != -2); }
        }

        #endregion

        #region Control Routines

        /// <summary>
        /// The first call builds and starts the chain. A call while paused resumes it. A call while
        /// active and not paused does nothing.
        /// </summary>
        public void Start()
        {
            try
            {
                if (deviceIndex == -2) { return; }
                if (!_Active)
                {
                    //Create buffers and audio chain
                    waveIn = new WaveIn(WaveCallbackInfo.FunctionCallback());
                    // Captures at 44100 Hz, 16 bits, 2 channels.
                    waveIn.WaveFormat = new WaveFormat(44100, 16, 2);
                    waveIn.NumberOfBuffers = 3;

                    waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    // The device number must be set before StartRecording, because recording opens
                    // the device chosen here.
                    waveIn.DeviceNumber = deviceIndex;

                    // Start capturing and process first available block
                    waveIn.StartRecording();

                    //Start Output
                    _Active = true;
                    // Output starts only after capture is running. If any step throws, the catch
                    // clears _Active and drops the capture object, and the output side is left as
                    // it was.
                    mainOutputStream.Start();
                    waveOut.Play();
                }
                else if (_Paused)
                {
                    // Resuming reuses the capture object built by the first Start rather than
                    // creating a new one.
                    _Paused = false;
                    waveIn.StartRecording();
                    mainOutputStream.Start();
                }
            }
            catch
            {
                _Active = false;
                waveIn?.Dispose();
                waveIn = null;
            }
        }

        /// <summary>
        /// Does nothing unless active and not already paused. The devices stay open so Start can
        /// resume them.
        /// </summary>
        public void Pause()
        {
            if (_Active && !_Paused)
            {
                _Paused = true;
                waveIn.StopRecording();
                mainOutputStream.Stop();
            }
        }

        public void Stop()
        {
            // Tears down in order: stop feeding output, stop and dispose capture, then stop and
            // dispose the player.
            if (deviceIndex == -2) { return; }
            if (_Active)
            {
                _Active = false;

                //Stop output
                mainOutputStream.Stop();

                //Stop input
                waveIn.StopRecording();
                waveIn.Dispose();
                waveIn = null;

                // Close output device
                waveOut.Stop();
                waveOut.Dispose();
                waveOut = null;
               
                //Flag an error on next check cycle
                deviceIndex = -2;

                _Active = false;
            }
        }

        #endregion

        #region Support Routines

        /// <summary>
        /// Runs once per filled capture buffer. Only the first BytesRecorded bytes of e.Buffer are
        /// passed on, because the buffer can be larger than the data.
        /// </summary>
        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            //Pass data out to output stream
            mainOutputStream.AddSamples(e.Buffer, e.BytesRecorded);
        }

        #endregion
    }
}
