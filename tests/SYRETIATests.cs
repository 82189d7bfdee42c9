using System.Collections.Generic;
using System.Linq;
using CoreAudioApi;
using SYRETIA;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SYRETIA mixer control's jobs, on the Core Audio stand-in: the endpoint "Speakers" and
    /// the mixer lines Line In, CD Audio and Microphone.
    /// </summary>
    public class SYRETIATests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets a control of
        /// its own.
        /// </summary>
        private readonly VistaMixerControl _Mixer = new VistaMixerControl();

        private static AudioEndpointVolume Endpoint
        {
            // Looked up again on every read from the default render endpoint for multimedia, apart
            // from the control, so asserts see what the control actually set on the device.
            get { return new MMDeviceEnumerator().GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia).AudioEndpointVolume; }
        }

        [Fact]
        public void LinesAreTheEndpointThenTheMixerLines()
        {
            Assert.Equal(3, _Mixer.SourceCount);
            Assert.Equal(new[] { "Speakers", "Line In", "CD Audio", "Microphone", "", "" }, new[] { 0, 1, 2, 3, 4, -1 }.Select(_Mixer.GetLineName));
        }

        [Fact]
        public void MuteIsSetAndReadOnTheMasterAndOnAMixerLine()
        {
            foreach (bool state in new[] { true, false })
            {
                _Mixer.SetLineMute(0, state);
                Assert.Equal(state, _Mixer.GetLineMute(0));
                Assert.Equal(state, Endpoint.Mute);
                _Mixer.SetLineMute(2, state);
                Assert.Equal(state, _Mixer.GetLineMute(2));
            }
            _Mixer.SetLineMute(4, true);
            Assert.False(_Mixer.GetLineMute(4));
        }

        [Fact]
        public void LevelsAreThePercentOfTheMasterOnLineZeroAndTheLinesOwnElsewhere()
        {
            _Mixer.SetLineLevel(0, 65);
            Assert.Equal(65, _Mixer.GetLineLevel(0));
            Assert.Equal(0.65f, Endpoint.MasterVolumeLevelScalar, 4);
            _Mixer.SetLineLevel(0, 29);
            Assert.Equal(29, _Mixer.GetLineLevel(0));
            _Mixer.SetLineLevel(0, 65);
            _Mixer.SetLineLevel(2, 20);
            Assert.Equal(20, _Mixer.GetLineLevel(2));
            Assert.Equal(65, _Mixer.GetLineLevel(0));
            // Lines out of range read as -1 rather than throwing.
            Assert.Equal(-1, _Mixer.GetLineLevel(4));
            Assert.Equal(-1, _Mixer.GetLineLevel(-1));
        }

        [Fact]
        public void MasterLevelWithBalanceSetsTheChannelsAndIgnoresValuesOutOfRange()
        {
            foreach (var (balance, left, right) in new[] { (75, 0.4f, 0.8f), (25, 0.8f, 0.4f), (50, 0.8f, 0.8f) })
            {
                // Worked example: level 80 with balance 75 keeps the right channel at 0.8 and
                // halves the left to 0.4. Balance 25 mirrors that, and 50 gives 0.8 on both
                // channels.
                _Mixer.SetMasterLevelwBalance(80, balance);
                Assert.Equal(left, Endpoint.GetChannelVolumeLevelScalar(0), 4);
                Assert.Equal(right, Endpoint.GetChannelVolumeLevelScalar(1), 4);
                Assert.Equal(balance, _Mixer.GetMasterLevelBalance());
            }
            // The loop above ended at balance 50. Each rejected pair, with a level or balance
            // above 100 or below 0, must therefore leave both channels at 0.8.
            foreach (var (level, balance) in new[] { (101, 75), (-1, 75), (80, 101), (80, -1) })
            {
                _Mixer.SetMasterLevelwBalance(level, balance);
                Assert.Equal(0.8f, Endpoint.GetChannelVolumeLevelScalar(0), 4);
                Assert.Equal(0.8f, Endpoint.GetChannelVolumeLevelScalar(1), 4);
            }
        }

        [Fact]
        public void VolumeChangesAreReportedWithTheMasterPercentAndTheMute()
        {
            _Mixer.SetLineMute(0, false);
            // The baseline is set before subscribing, so these two changes are not recorded.
            _Mixer.SetLineLevel(0, 50);
            List<(int, bool)> changes = new List<(int, bool)>();
            _Mixer.VistaVolumeChanged += (volume, mute) => changes.Add((volume, mute));
            _Mixer.SetLineLevel(0, 30);
            _Mixer.SetLineMute(0, true);
            _Mixer.SetLineLevel(2, 10);
            _Mixer.SetLineMute(0, false);
            Assert.Equal(new[] { (30, false), (30, true), (30, false) }, changes);
        }
    }
}
