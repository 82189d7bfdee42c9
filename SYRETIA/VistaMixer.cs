using System;
using System.Runtime.InteropServices;
using CoreAudioApi;
           
namespace SYRETIA
{
    /// <summary>
    /// The DispId values fix the member numbering that late-bound COM callers bind to, so
    /// renumbering them changes what existing callers invoke.
    /// </summary>
    [Guid("40A4FCC1-F9A4-492d-B11C-4BFCBD4894C7")]
    public interface IVistaMixerControl
    {
        [DispId(1)]
        int SourceCount
        {
            get;
        }

        [DispId(2)]        
        string GetLineName(int line);

        [DispId(3)]
        void SetLineMute(int line, bool state);

        [DispId(4)]
        bool GetLineMute(int line);

        [DispId(5)]
        void SetLineLevel(int line, int level);

        [DispId(6)]
        int GetLineLevel(int line);
               
        [DispId(7)]
        int GetMasterLevelBalance();

        [DispId(8)]
        void SetMasterLevelwBalance(int level,int balance);
    }

    [Guid("39F50F4D-8CDB-422d-955B-48277CD53DAE"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVistaMixerControlEvents
    {
        /// <summary>
        /// ComSourceInterfaces on the class routes the .NET event of this same name to COM sinks,
        /// so the two names and signatures must match.
        /// </summary>
        void VistaVolumeChanged(int volume, bool mute);
    }

    [Guid("139CE8B1-15D6-486d-9F1F-4100A6F08A4C"),
     ClassInterface(ClassInterfaceType.None),
     ComSourceInterfaces(typeof(IVistaMixerControlEvents))]
    public class VistaMixerControl : IVistaMixerControl
    {
        [ComVisible(false)]
        public delegate void VolumeChangedDelegate(int volume, bool mute);

        public event VolumeChangedDelegate VistaVolumeChanged;
                                             
        MMDevice device;
        MMDeviceCollection dev;
        DeviceTopology DevTop;
        PlaybackMixerEnum PlaybackEnum;

        /// <summary>
        /// If any step throws, the remaining fields stay null and construction still succeeds;
        /// later calls then fault inside their own catch blocks and return defaults.
        /// </summary>
        public VistaMixerControl()
        {
            CoreAudioApi.MMDeviceEnumerator DevEnum = null;

            try
            {
                DevEnum = new CoreAudioApi.MMDeviceEnumerator();
                dev = DevEnum.EnumerateAudioEndPoints(
                                    EDataFlow.eAll,
                                    EDeviceState.DEVICE_STATE_ACTIVE
                                );
                                                
                device = DevEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                // Subscribing before the topology lookup means volume notifications still arrive
                // even if building the mixer list fails.
                device.AudioEndpointVolume.OnVolumeNotification +=new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification);

                DevTop = device.GetDeviceTopology;
                PlaybackEnum = new PlaybackMixerEnum(DevTop);
                
            }
            catch
            { }
        }

        /// <summary>
        /// The 0–1 scalar is turned into a 0–100 integer, e.g. 0.456 becomes 46.
        /// </summary>
        private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            // The event is only raised when a COM or .NET client has subscribed.
            //CoreAudio returns the volume level as a float (0-1)
            VistaVolumeChanged?.Invoke((int)Math.Round(data.MasterVolume * 100), data.Muted);
        }

        #region VMClient implementation
        
        public int SourceCount
        {
            get
            {
                // -1 tells the caller the list could not be read, for example when the constructor
                // failed.
                int retval = -1;
                try
                {
                    retval = PlaybackEnum.PlaybackMixerControls.Count;
                }
                catch
                { }

                return retval;
            }
        }
        public string GetLineName(int line)
        {
            string retval = "";
            try
            {
                if (line == 0)
                {
                    //First Line is Master volume control
                    retval = device.FriendlyName;
                }
                else if (line > 0 && line <= PlaybackEnum.PlaybackMixerControls.Count )
                {
                    retval = PlaybackEnum.PlaybackMixerControls[line-1].Name;
                }
                    
            }
            catch
            { }

            return retval;
        }

        /// <summary>
        /// An unknown line also returns false, which looks the same as unmuted.
        /// </summary>
        public bool GetLineMute(int line)
        {
            bool retval = false;
            try
            {
                if (line == 0)
                {
                    //First Line is Master volume control
                    retval = device.AudioEndpointVolume.Mute;
                }
                else if (line > 0 && line <= PlaybackEnum.PlaybackMixerControls.Count)
                {
                    retval = PlaybackEnum.PlaybackMixerControls[line - 1].Mute;
                }

            }
            catch
            { }

            return retval;
        }

        /// <summary>
        /// Line numbers outside 0 to SourceCount are ignored without any error.
        /// </summary>
        public void SetLineMute(int line, bool state)
        {
            try
            {
                if (line == 0 )
                {
                    //First Line is Master volume control
                    device.AudioEndpointVolume.Mute = state;
                }
                else if (line > 0 && line <= PlaybackEnum.PlaybackMixerControls.Count)
                {
                    PlaybackEnum.PlaybackMixerControls[line - 1].Mute = state;
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Only the master is rescaled from 0–1 to 0–100 (0.42 gives 42); mixer controls return
        /// their VolumeLevelScaler value unchanged.
        /// </summary>
        public int GetLineLevel(int line)
        {
            int retval = -1;
            try
            {
                if (line == 0)
                {
                    //First Line is Master volume control
                    retval = (int)Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
                }
                else if (line > 0 && line <= PlaybackEnum.PlaybackMixerControls.Count)
                {
                    retval = PlaybackEnum.PlaybackMixerControls[line - 1].VolumeLevelScaler;
                }

            }
            catch
            { }

            return retval;
        }


        /// <summary>
        /// The master takes level/100, so 50 sets 0.5; mixer controls receive the level as given.
        /// </summary>
        public void SetLineLevel(int line, int level)
        {
            try
            {

                if (line == 0)
                {
                    //First Line is Master volume control
                    device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)level / 100;
                }
                else if (line > 0 && line <= PlaybackEnum.PlaybackMixerControls.Count)
                {
                    PlaybackEnum.PlaybackMixerControls[line - 1].VolumeLevelScaler = level;
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Cached so that a failed read, or both channels at zero, returns the last computed
        /// balance, initially 0.
        /// </summary>
        private int _Balance = 0;
        public int GetMasterLevelBalance()
        {
            try
            {
                float left = device.AudioEndpointVolume.GetChannelVolumeLevelScalar(0);
                float right = device.AudioEndpointVolume.GetChannelVolumeLevelScalar(1);
                // 0 is full left, 50 centred and 100 full right; with left 0.4 and right 0.8 the
                // result is 50 + (50 - 25) = 75, and with left 0.8 and right 0.4 it is 0.4*50/0.8
                // = 25.
                if (left < right)
                {
                    if (right > 0)
                    {
                        _Balance = (int)Math.Round(50 + (50 - (left * 50 / right)));
                    }
                }
                else
                {
                    if (left > 0)
                    {
                        _Balance = (int)Math.Round(right * 50 / left);
                    }
                }
            }
            catch
            {}

            return _Balance;
        }

        public void SetMasterLevelwBalance(int level, int balance)
        {
            try
            {
                // Out-of-range level or balance leaves both channels untouched and reports
                // nothing.
                if ((level < 0) || (level > 100)) return;
                if ((balance < 0) || (balance > 100)) return;

                float soundLevel = (float)level / 100;
                float soundLevelLeft;
                float soundLevelRight = soundLevel;

                soundLevelLeft = soundLevel;

                // The louder side keeps the full level and the other is scaled down; level 80 with
                // balance 75 gives left 0.8*25/50 = 0.4 and right 0.8, which GetMasterLevelBalance
                // reads back as 75.
                if (balance > 50)
                    soundLevelLeft *= (float)(50 + (50 - balance)) / 50;
                if (balance < 50)
                    soundLevelRight *= (float)balance / 50;

                device.AudioEndpointVolume.SetChannelVolumeLevelScalar(0, soundLevelLeft);
                device.AudioEndpointVolume.SetChannelVolumeLevelScalar(1, soundLevelRight);
            }
            catch
            { }
        }
        
        #endregion 
    }
}
