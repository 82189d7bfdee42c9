using System;
using System.Linq;
using DABRadio;
using Xunit;
using Commands = DABRadio.Venice5.ModuleCommands;
using Systems = DABRadio.Venice5.ModuleSystems;

namespace Tests
{
    /// <summary>
    /// The DABRadio driver's jobs, through Venice5's public calls against the module stand-in.
    /// </summary>
    public class DABRadioTests
    {
        /// <summary>
        /// Built with the same "System code" format that DriverRig.Sent gives received commands, so
        /// that the two compare directly, as in "FMTuner" followed by the code in two hex digits.
        /// </summary>
        private static readonly string FMAuto = DriverRig.Command(Systems.FMTuner, Commands.FMAuto);
        private static readonly string FMMono = DriverRig.Command(Systems.FMTuner, Commands.FMMono);
        private static readonly string FMTune = DriverRig.Command(Systems.FMTuner, Commands.FMTune);

        [Fact]
        public void OpenReportsBadPortsAtOnceAndTheModuleByItsEvents()
        {
            using (DriverRig rig = new DriverRig())
            {
                // An empty name gives -2 and an unknown port gives -1 at once, and the same driver
                // can still open COM3 afterwards.
                Assert.Equal(-2, rig.Radio.Open(""));
                Assert.Equal(-1, rig.Radio.Open("COM9"));
                rig.Opened();
                // Neither failed Open raises NotFound; only a port that opens but stays unanswered
                // does, as the silent rig below shows.
                Assert.DoesNotContain("NotFound", rig.Log.Lines);
            }
            // A silent module lets COM3 open but never answers.
            using (DriverRig rig = new DriverRig(silent: true))
            {
                DateTime opened = DateTime.Now;
                Assert.Equal(0, rig.Radio.Open("COM3"));
                rig.Log.WaitFor("NotFound", 8);
                // NotFound must arrive between 4.5 and 7 seconds after Open; WaitFor allows 8
                // seconds, so an event that comes too late fails this range and not the wait.
                Assert.InRange((DateTime.Now - opened).TotalSeconds, 4.5, 7);
                Assert.DoesNotContain("Initialized", rig.Log.Lines);
            }
        }

        [Fact]
        public void PowerAndBandFollowTheModuleThroughOnOffAndClose()
        {
            using (DriverRig rig = new DriverRig().Opened())
            {
                rig.Radio.RadioOn(RadioBand.FM);
                // The first power-on in FM tunes 87.50, the lowest frequency FMTuneFreq accepts
                // (87499 is refused below).
                rig.Log.WaitFor("FmTune 87.50");
                // The power event must come before the band event.
                Assert.True(Array.IndexOf(rig.Log.Lines, "Power RadioOn") < Array.IndexOf(rig.Log.Lines, "Band FM"));
                Assert.Equal(RadioState.RadioOn, rig.Radio.Power);
                rig.Radio.RadioOff();
                rig.Log.WaitFor("Power RadioOff");
                Assert.Equal(RadioState.RadioOff, rig.Radio.Power);

                // Clearing the log lets the second power-on be checked the same way: Power RadioOn
                // must again be the first line.
                rig.Log.Clear();
                rig.Radio.RadioOn(RadioBand.DAB);
                rig.Log.WaitFor("Band DAB");
                Assert.Equal("Power RadioOn", rig.Log.Lines[0]);
                Assert.Equal(RadioBand.DAB, rig.Radio.Band);
                rig.Radio.Close();
                // Close resets Power to RadioOff and Band to FM. Both are checked at once, with no
                // wait for an event.
                Assert.Equal(RadioState.RadioOff, rig.Radio.Power);
                Assert.Equal(RadioBand.FM, rig.Radio.Band);
            }
        }

        [Fact]
        public void BandSwitchesWhileOnRaiseNoPowerEvents()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                rig.Log.Clear();
                rig.Radio.RadioDAB();
                rig.Log.WaitFor("Band DAB");
                rig.Radio.RadioFM();
                rig.Log.WaitFor("Band FM");
                // A band switch while the radio is on must raise no event starting with "Power".
                Assert.DoesNotContain(rig.Log.Lines, l => l.StartsWith("Power"));
                Assert.Equal(RadioState.RadioOn, rig.Radio.Power);
            }
        }

        [Fact]
        public void FMTuneFreqTunesInRangeAndSendsNothingOutside()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                // The count taken here makes Sent(before) hold only the commands this test caused.
                int before = rig.Module.Received.Length;
                // 108001 and 87499 lie just outside the range in kHz. The call returns false, and
                // Single below proves that neither sent anything.
                Assert.False(rig.Radio.FMTuneFreq(108001));
                Assert.False(rig.Radio.FMTuneFreq(87499));
                Assert.True(rig.Radio.FMTuneFreq(98100));
                rig.Log.WaitFor("FmTune 98.10");
                Assert.Single(rig.Sent(before), FMTune);
                // The FMTune data, reversed and read by BitConverter on a little-endian machine,
                // gives 98100. So the frequency goes out in kHz as four bytes, most significant
                // first.
                Assert.Equal(98100, BitConverter.ToInt32(rig.Module.Received.Last(c => c.Command == (byte)Commands.FMTune).Data.Reverse().ToArray()));
            }
        }

        [Fact]
        public void FMStepsAre100kHzOnTheGridAnd50kHzOffIt()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                // Steps from 98100, which is on the 100 kHz grid, move a full 100 kHz (98.20 up,
                // 98.00 down). Steps from 98150 move 50 kHz onto the grid (98.20 up, 98.10 down).
                foreach (var (start, step, end) in new[] { (98100, 1, "98.20"), (98100, -1, "98.00"), (98150, 1, "98.20"), (98150, -1, "98.10") })
                {
                    rig.Radio.FMTuneFreq(start);
                    // Formats the start the same way as the event: 98150 / 1000 = 98.15 gives
                    // "98.15".
                    rig.Log.WaitFor("FmTune " + (start / 1000d).ToString("##.00"));
                    // Without this, the last row's wait for "FmTune 98.10" would match the line
                    // left by the second row.
                    rig.Log.Clear();
                    if (step > 0)
                        rig.Radio.FMTuneUp();
                    else
                        rig.Radio.FMTuneDown();
                    rig.Log.WaitFor("FmTune " + end);
                }
            }
        }

        [Fact]
        public void FMScansReportProgressThenTuneTheNextStationOrStop()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                rig.Radio.FMTuneFreq(98100);
                rig.Log.WaitFor("FmTune 98.10");
                rig.Log.Clear();
                rig.Radio.FMScanUp();
                // A scan up from 98.10 reports progress, here 99.00, while scanning, then stops on
                // the next station, 101.10. Scanning must be false once it has tuned.
                rig.Log.WaitFor("FmTune 101.10");
                Assert.Contains("FmScan True 99.00", rig.Log.Lines);
                Assert.False(rig.Radio.Scanning);

                rig.Log.Clear();
                rig.Radio.FMScanDown();
                // A scan down from 101.10 passes 100.00 and stops at 98.10.
                rig.Log.WaitFor("FmTune 98.10");
                Assert.Contains("FmScan True 100.00", rig.Log.Lines);

                rig.Log.Clear();
                rig.Radio.FMScanUp();
                rig.Log.WaitFor("FmScan True");
                Assert.True(rig.Radio.Scanning);
                // Stopping as soon as the first progress line appears must leave the radio short
                // of 101.10.
                rig.Radio.FMScanStop();
                EventLog.Until(() => !rig.Radio.Scanning);
                string stop = rig.Log.Lines.Last(l => l.StartsWith("FmTune"));
                Assert.NotEqual("FmTune 101.10", stop);
                // The stop reaches the module as a command whose first data byte is 0.
                Assert.Equal(0, rig.Module.Received.Last().Data[0]);
            }
        }

        [Fact]
        public void FMMonoAndAutoReachTheModule()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                rig.Radio.FMTuneFreq(98100);
                // Tuning 98.10 first gives a stereo station, so the switch to mono is visible.
                rig.Log.WaitFor("Status Stereo");
                rig.Radio.FMMono();
                rig.Log.WaitFor("Status Mono");
                Assert.Contains(FMMono, rig.Sent());
                // The log already holds "Status Stereo", so it is cleared before waiting for
                // FMAuto's effect.
                rig.Log.Clear();
                rig.Radio.FMAuto();
                rig.Log.WaitFor("Status Stereo");
            }
        }

        [Fact]
        public void StatusPollingReportsSignalStereoNameAndTextOnFMAndBitrateModeAndSignalOnDAB()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                rig.Radio.FMTuneFreq(98100);
                // The two spaces come from the empty bitrate on FM: "Status " + Stereo + " " + ""
                // + " " + 84.
                rig.Log.WaitFor("Status Stereo  84");
                rig.Log.WaitFor("Name HITS 98 at 98.10");
                rig.Log.WaitFor("Text Now playing: Summer Song");
            }
            // A second rig covers DAB, after the first scan has filled the service list.
            using (DriverRig rig = new DriverRig().Scanned())
            {
                rig.Radio.DABStationFirst();
                rig.Log.WaitFor("DabStation Radio Alpha");
                rig.Radio.DABStationUp();
                rig.Log.WaitFor("DabStation Talk Beta");
                rig.Radio.DABTuneStation();
                // On DAB the status carries a bitrate, 64Kbps, and signal 4 for the service tuned.
                rig.Log.WaitFor("Status Mono 64Kbps 4");
                // On DAB the name line adds the multiplex with its channel and frequency.
                rig.Log.WaitFor("Name Talk Beta at National One 12B 225.648");
                rig.Log.WaitFor("Text Phone-in: your questions");
            }
        }

        [Fact]
        public void DABScanReportsPercentCountAndMultiplexWhileScanning()
        {
            using (DriverRig rig = new DriverRig().Scanned())
            {
                // Scanned has already seen one scan end with "DabScan 100", so the log is cleared
                // before the second scan is checked.
                rig.Log.Clear();
                rig.Radio.DABScan();
                // Each scan line holds the percent done, the count of multiplexes found and the
                // current multiplex. Scanning is true until 100 percent.
                rig.Log.WaitFor("DabScan 0 1 National One");
                Assert.True(rig.Radio.Scanning);
                rig.Log.WaitFor("DabScan 50 2 Local Two");
                rig.Log.WaitFor("DabScan 100 3");
                Assert.False(rig.Radio.Scanning);
            }
        }

        [Fact]
        public void DABStationScrollingReportsEachService()
        {
            using (DriverRig rig = new DriverRig().Scanned())
            {
                (Action call, string service)[] steps =
                {
                    (rig.Radio.DABStationFirst, "Radio Alpha|National One|Pop Music|12B 225.648"),
                    (rig.Radio.DABStationUp, "Talk Beta|National One|News|12B 225.648"),
                    (rig.Radio.DABStationDown, "Radio Alpha|National One|Pop Music|12B 225.648"),
                    (rig.Radio.DABStationLast, "Sport Live|Local Two|Sport|11C 220.352"),
                };
                // The expected lines follow the rig's ServiceName|Multiplex|Genre|Frequency order.
                // Last reaches Sport Live, so the list spans both multiplexes.
                foreach (var (call, service) in steps)
                {
                    // WaitFor returns the first matching line, so the log is cleared for each step
                    // to get that step's own line.
                    rig.Log.Clear();
                    call();
                    Assert.Equal("DabStation " + service, rig.Log.WaitFor("DabStation"));
                }
            }
        }

        [Fact]
        public void DABTuningOfTheScrolledOrASavedServiceFillsTheCurrentStation()
        {
            using (DriverRig rig = new DriverRig().Scanned())
            {
                rig.Radio.DABStationLast();
                rig.Log.WaitFor("DabStation Sport Live");
                rig.Log.Clear();
                rig.Radio.DABTuneStation();
                rig.Log.WaitFor("DabTune Tuned Sport Live|Local Two|Sport|11C 220.352");
                // A DAB tune raises a Tuning event before the Tuned one.
                Assert.StartsWith("DabTune Tuning Sport Live", rig.Log.Lines.First(l => l.StartsWith("DabTune")));
                Assert.Equal("Sport Live", rig.Radio.CurrentStation.ServiceName);
                Assert.Equal(TuningStatus.Tuned, rig.Radio.CurrentStation.Tuning);
                // A clone is kept because CurrentStation is refilled when Radio Alpha is tuned
                // next.
                Station saved = rig.Radio.CurrentStation.Clone();

                rig.Radio.DABStationFirst();
                rig.Log.WaitFor("DabStation Radio Alpha");
                rig.Radio.DABTuneStation();
                rig.Log.WaitFor("DabTune Tuned Radio Alpha");
                rig.Log.Clear();
                rig.Radio.DABTuneDirectStation(saved);
                rig.Log.WaitFor("DabTune Tuned Sport Live");
                Assert.Equal("Local Two", rig.Radio.CurrentStation.Multiplex);
                // Direct tuning from the saved copy brings back Sport Live's multiplex, and the
                // station hash matches the saved one.
                Assert.Equal(saved.GetStationHash(), rig.Radio.CurrentStation.GetStationHash());
            }
        }

        [Fact]
        public void DABInfoAsksForTheServiceTheDateAndTheSignal()
        {
            using (DriverRig rig = new DriverRig().Scanned())
            {
                rig.Radio.DABStationUp();
                rig.Log.WaitFor("DabStation Talk Beta");
                rig.Radio.DABTuneStation();
                rig.Log.WaitFor("Status Mono 64Kbps");
                // With PollInhibit set and CurrentStation cleared, the fields awaited below come
                // from the DABInfo replies.
                rig.Radio.PollInhibit = true;
                // Debugging makes the driver raise DisplayFaultEvent traces, which the date check
                // below reads as "Trace DateTime=".
                rig.Radio.Debugging = true;
                rig.Radio.CurrentStation.Clear();

                // DABInfo(0) fills genre and service name, DABInfo(1) traces the module's date,
                // and DABInfo(2) fills bitrate and audio mode.
                rig.Radio.DABInfo(0);
                EventLog.Until(() => rig.Radio.CurrentStation.Genre == "News" && rig.Radio.CurrentStation.ServiceName == "Talk Beta");
                rig.Radio.DABInfo(1);
                DateTime date = DateTime.Parse(rig.Log.WaitFor("Trace DateTime=").Substring("Trace DateTime=".Length));
                Assert.InRange((DateTime.Now - date).TotalMinutes, -1, 2);
                rig.Radio.DABInfo(2);
                EventLog.Until(() => rig.Radio.CurrentStation.BitRate == "64Kbps" && rig.Radio.CurrentStation.Audiomode == AudioMode.Mono);
            }
        }

        [Fact]
        public void AnUnansweredCommandIsSentAgainOnceThenDroppedForTheNext()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                // Polling is held off so that only the commands under test reach the module.
                rig.Radio.PollInhibit = true;
                rig.Radio.FMTuneFreq(93700);
                rig.Log.WaitFor("FmTune 93.70");
                int before = rig.Module.Received.Length;
                // The module leaves the next two commands unanswered.
                rig.Module.Ignore = 2;
                rig.Radio.FMTuneFreq(98100);
                rig.Log.WaitFor("FmTune 98.10", 6);
                // FMTuneFreq sends FMAuto before FMTune. FMAuto is unanswered twice, so it is sent
                // once more and then dropped, and FMTune still goes out and tunes. The 6-second
                // wait leaves room for the retry timeouts.
                Assert.Equal(new[] { FMAuto, FMAuto, FMTune }, rig.Sent(before));

                // Updates that arrive meanwhile, here those of a scan, do not stop the retry.
                rig.Radio.FMScanUp();
                rig.Log.WaitFor("FmScan True");
                before = rig.Module.Received.Length;
                // This time only the first FMMono is ignored, so its one repeat is answered.
                rig.Module.Ignore = 1;
                rig.Radio.FMMono();
                rig.Log.WaitFor("FmTune 101.10");
                // Waits until both sends are recorded, since the scan may end before the repeat.
                EventLog.Until(() => rig.Sent(before).Length == 2);
                Assert.Equal(new[] { FMMono, FMMono }, rig.Sent(before));
            }
        }

        [Fact]
        public void AnUnknownCommandComesBackInvalidAndTheQueueMovesOn()
        {
            using (DriverRig rig = new DriverRig().On(RadioBand.FM))
            {
                rig.Radio.Debugging = true;
                int before = rig.Module.Received.Length;
                // 0x0E is a code the module does not know. It comes back invalid, which the debug
                // trace shows.
                rig.Radio.TestCommand(0x0E);
                rig.Radio.FMMono();
                rig.Log.WaitFor("Trace Invalid Command->");
                EventLog.Until(() => rig.Sent(before).Contains(FMMono));
                // The code goes out under the FMTuner system. It must appear once, with no retry,
                // and before the FMMono queued after it.
                string unknown = "FMTuner 0E";
                Assert.Single(rig.Sent(before), unknown);
                Assert.True(Array.IndexOf(rig.Sent(before), unknown) < Array.IndexOf(rig.Sent(before), FMMono));
            }
        }
    }
}
