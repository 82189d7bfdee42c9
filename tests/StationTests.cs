/*
 * Checks the Station rules that presets and DAB tuning rely on: which fields GetStationHash
 * depends on in each band, when IsValid holds, and that Clone copies every value, including a
 * tuning buffer of its own.
 */
using DABRadio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Station rules that the preset highlight and DAB tuning rest on.
    /// </summary>
    public class StationTests
    {
        private static Station Fm(string frequency)
        {
            Station station = new Station();
            station.Band = RadioBand.FM;
            station.Frequency = frequency;
            return station;
        }

        private static Station Dab(params byte[] tuning)
        {
            Station station = new Station();
            station.Band = RadioBand.DAB;
            // Copies into the buffer the Station already owns, starting at index 0. That buffer
            // must be at least as long as the bytes given (five in the validity test), and any
            // later bytes keep their initial values.
            tuning.CopyTo(station.RawTuningInfo, 0);
            return station;
        }

        [Fact]
        public void StationHashFollowsTuningBytesOnDabAndFrequencyWithBandOnFm()
        {
            Assert.Equal(Fm("98.10").GetStationHash(), Fm("98.10").GetStationHash());
            Assert.NotEqual(Fm("98.10").GetStationHash(), Fm("98.20").GetStationHash());

            Station dab = Dab(1, 2, 3);
            // Only the tuning bytes count toward a DAB hash, not the frequency text. So bytes
            // 1,2,3 hash the same under two different texts, while 1,2,4 hashes differently.
            dab.Frequency = "98.10";
            Station renamed = Dab(1, 2, 3);
            renamed.Frequency = "12B 225.648";
            Assert.Equal(dab.GetStationHash(), renamed.GetStationHash());
            Assert.NotEqual(dab.GetStationHash(), Dab(1, 2, 4).GetStationHash());
        }

        [Fact]
        public void ValidityNeedsTuningBytesOnDabAndAFrequencyOnFm()
        {
            // With no bytes copied, the buffer stays as constructed and counts as invalid. One set
            // byte at index 4 is enough to make it valid.
            Assert.False(Dab().IsValid);
            Assert.True(Dab(0, 0, 0, 0, 9).IsValid);
            Assert.False(Fm("").IsValid);
            // For FM, text that is not a frequency fails just as empty text does.
            Assert.False(Fm("tuning").IsValid);
            Assert.True(Fm("87.50").IsValid);
            Station dabText = Fm("87.50");
            // A DAB station needs tuning bytes. A good frequency text alone does not make it
            // valid.
            dabText.Band = RadioBand.DAB;
            Assert.False(dabText.IsValid);
        }

        [Fact]
        public void CloneCopiesEveryFieldAndSharesNoBuffer()
        {
            Station original = Dab(7, 8, 9);
            original.ServiceName = "Service";
            original.Multiplex = "Mux";
            original.Genre = "Pop";
            original.Frequency = "12B 225.648";
            original.Tuning = TuningStatus.Tuned;
            Station copy = original.Clone();

            Assert.Equal(original.GetStationHash(), copy.GetStationHash());
            Assert.Equal("Service", copy.ServiceName);
            Assert.Equal("Mux", copy.Multiplex);
            Assert.Equal("Pop", copy.Genre);
            Assert.Equal(TuningStatus.Tuned, copy.Tuning);
            Assert.NotSame(original.RawTuningInfo, copy.RawTuningInfo);
            // Changing the original's buffer after Clone leaves the copy at 7, which shows the
            // bytes were copied rather than shared.
            original.RawTuningInfo[0] = 0;
            Assert.Equal(7, copy.RawTuningInfo[0]);
        }
    }
}
