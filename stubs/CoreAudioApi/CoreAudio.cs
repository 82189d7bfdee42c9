// Stand-in for the Windows Core Audio wrapper and the sound card behind it (a device): one default
// render endpoint, "Speakers", with two channels, and a few playback mixer lines, shared by every
// user in the process.
using System;
using System.Collections.Generic;

namespace CoreAudioApi
{
    public enum EDataFlow
    {
        eRender = 0,
        eAll = 2
    }

    public enum EDeviceState
    {
        DEVICE_STATE_ACTIVE = 1
    }

    public enum ERole
    {
        eMultimedia = 1
    }

    public delegate void AudioEndpointVolumeNotificationDelegate(AudioVolumeNotificationData data);

    /// <summary>
    /// The master level (0 to 1) and mute after a change.
    /// </summary>
    public class AudioVolumeNotificationData
    {
        internal AudioVolumeNotificationData(float masterVolume, bool muted)
        {
            MasterVolume = masterVolume;
            Muted = muted;
        }

        public float MasterVolume { get; }

        public bool Muted { get; }
    }

    /// <summary>
    /// The endpoint's volume: a level per channel (0 to 1), the master level being the louder
    /// channel, and a mute. A change of master level or mute is notified.
    /// </summary>
    public class AudioEndpointVolume
    {
        private readonly float[] _Channels = { 0.5f, 0.5f };
        private bool _Mute;

        public event AudioEndpointVolumeNotificationDelegate OnVolumeNotification;

        public bool Mute
        {
            get { return _Mute; }
            set { Change(() => _Mute = value); }
        }

        public float MasterVolumeLevelScalar
        {
            get { return Math.Max(_Channels[0], _Channels[1]); }
            set
            {
                // Both channels are scaled, so their ratio (the balance) is kept.
                float master = MasterVolumeLevelScalar;
                Change(() =>
                {
                    for (int i = 0; i < _Channels.Length; i++)
                        _Channels[i] = master == 0 ? value : _Channels[i] * value / master;
                });
            }
        }

        public float GetChannelVolumeLevelScalar(int channel)
        {
            return _Channels[channel];
        }

        public void SetChannelVolumeLevelScalar(int channel, float level)
        {
            Change(() => _Channels[channel] = level);
        }

        private void Change(Action change)
        {
            float master = MasterVolumeLevelScalar;
            bool mute = _Mute;
            change();
            if (master != MasterVolumeLevelScalar || mute != _Mute)
                OnVolumeNotification?.Invoke(new AudioVolumeNotificationData(MasterVolumeLevelScalar, _Mute));
        }
    }

    /// <summary>
    /// The endpoint's device topology: the playback mixer lines behind it.
    /// </summary>
    public class DeviceTopology
    {
        internal readonly List<PlaybackMixerControl> Lines = new List<PlaybackMixerControl>
        {
            new PlaybackMixerControl("Line In", 60, false),
            new PlaybackMixerControl("CD Audio", 75, false),
            new PlaybackMixerControl("Microphone", 30, true),
        };
    }

    /// <summary>
    /// One playback mixer line: a level from 0 to 100 and a mute.
    /// </summary>
    public class PlaybackMixerControl
    {
        internal PlaybackMixerControl(string name, int level, bool mute)
        {
            Name = name;
            VolumeLevelScaler = level;
            Mute = mute;
        }

        public string Name { get; }

        public int VolumeLevelScaler { get; set; }

        public bool Mute { get; set; }
    }

    public class PlaybackMixerEnum
    {
        public PlaybackMixerEnum(DeviceTopology topology)
        {
            PlaybackMixerControls = topology.Lines;
        }

        public IReadOnlyList<PlaybackMixerControl> PlaybackMixerControls { get; }
    }

    public class MMDevice
    {
        internal MMDevice(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; }

        public AudioEndpointVolume AudioEndpointVolume { get; } = new AudioEndpointVolume();

        public DeviceTopology GetDeviceTopology { get; } = new DeviceTopology();
    }

    public class MMDeviceCollection
    {
        internal MMDeviceCollection(List<MMDevice> devices)
        {
            Devices = devices;
        }

        internal List<MMDevice> Devices { get; }
    }

    public class MMDeviceEnumerator
    {
        /// <summary>
        /// The one endpoint, an active render device, shared by every enumerator.
        /// </summary>
        private static readonly MMDevice _Speakers = new MMDevice("Speakers");

        public MMDeviceCollection EnumerateAudioEndPoints(EDataFlow dataFlow, EDeviceState stateMask)
        {
            List<MMDevice> devices = new List<MMDevice>();
            if ((stateMask & EDeviceState.DEVICE_STATE_ACTIVE) != 0 && (dataFlow == EDataFlow.eRender || dataFlow == EDataFlow.eAll))
                devices.Add(_Speakers);
            return new MMDeviceCollection(devices);
        }

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return _Speakers;
        }
    }
}
