/*
 * Byte-sized enums with fixed values for the radio's power, band, tuning, preset and audio modes.
 */
namespace DABRadio
{
    public enum AudioMode : byte
    {
        Mono = 0,
        Stereo = 1
    }

    public enum PresetStatus : byte
    {
        Empty = 0,
        Tuned = 1,
        Saved = 2,
        Deleted = 3,
        Invalid = 4
    }

    public enum RadioBand : byte
    {
        FM = 0,
        DAB = 1
    }

    public enum RadioState : byte
    {
        RadioOff = 0,
        RadioOn = 1
    }

    public enum StereoMode : byte
    {
        /// <summary>
        /// Auto is declared first, but Mono stays 0, matching AudioMode.Mono.
        /// </summary>
        Auto = 1,
        Mono = 0
    }

    public enum TuningStatus : byte
    {
        Idle = 0,
        Tuning = 1,
        Tuned = 2,
        NoService = 3
    }
}
