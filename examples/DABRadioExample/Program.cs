// Example of the DABRadio driver: opens COM3 in the working directory, prints every event the
// driver raises and runs one fixed sequence of calls, each waiting for the events it leads to.
using System;
using System.Collections.Concurrent;
using DABRadio;

namespace DABRadioExample
{
    public static class Program
    {
        /// <summary>
        /// Filled by the event handlers and drained by Step in arrival order. It is never cleared,
        /// so an event left from one step can satisfy a wait in a later step.
        /// </summary>
        private static readonly BlockingCollection<string> _Events = new BlockingCollection<string>();

        public static int Main()
        {
            Venice5 radio = new Venice5();
            radio.Debugging = false;
            radio.RadioInitializedEvent += (s, e) => Print("RadioInitializedEvent");
            radio.RadioNotFoundEvent += (s, e) => Print("RadioNotFoundEvent");
            radio.RadioPowerEvent += (s, e) => Print("RadioPowerEvent: " + e.Power);
            radio.RadioBandEvent += (s, e) => Print("RadioBandEvent: " + e.Band);
            radio.RadioStatusEvent += (s, e) => Print("RadioStatusEvent: " + e.AudioMode + ", bitrate " + e.bitrate + ", signal " + e.Signal);
            radio.RadioTextEvent += (s, e) => Print("RadioTextEvent: " + e.Text);
            radio.FmStationNameEvent += (s, e) => Print("FmStationNameEvent: " + e.Name + " (" + e.Frequency + ")");
            radio.FmTuneEvent += (s, e) => Print("FmTuneEvent: " + e.Frequency + " MHz");
            radio.FmScanEvent += (s, e) => Print("FmScanEvent: scanning " + e.Scanning + " at " + e.Frequency + " MHz");
            radio.DabScanEvent += (s, e) => Print("DabScanEvent: " + e.Percent + "%, " + e.Count + " found, multiplex " + e.Multiplex);
            radio.DabStationEvent += (s, e) => Print("DabStationEvent: " + e.DABNewStation.ServiceName + ", " + e.DABNewStation.Multiplex + ", " + e.DABNewStation.Genre + ", " + e.DABNewStation.Frequency);
            radio.DabTuneEvent += (s, e) => Print("DabTuneEvent: " + e.Tuning + " " + e.Service + ", " + e.Multiplex + ", " + e.Genre + ", " + e.Frequency);
            radio.DisplayFaultEvent += (s, e) => Print("DisplayFaultEvent: " + e.DebugMessage);

            // The && chain stops at the first step whose events do not come. Each step's awaited
            // prefixes must match the order the driver raises them.
            bool ok = Step("Open COM3", () => Console.WriteLine("Open returned " + radio.Open("COM3")), "RadioInitializedEvent")
                && Step("FM on", () => radio.RadioOn(RadioBand.FM), "FmTuneEvent")
                && Step("Tune 98.5 MHz", () => radio.FMTuneFreq(98500), "FmTuneEvent")
                && Step("Step up", radio.FMTuneUp, "FmTuneEvent")
                && Step("Scan up", radio.FMScanUp, "FmTuneEvent", "FmScanEvent", "FmTuneEvent", "RadioTextEvent")
                && Step("Switch to DAB", radio.RadioDAB, "RadioBandEvent: DAB", "DabScanEvent: 100%")
                && Step("First service", radio.DABStationFirst, "DabStationEvent")
                && Step("Next service", radio.DABStationUp, "DabStationEvent")
                && Step("Last service", radio.DABStationLast, "DabStationEvent")
                && Step("Tune the scrolled service", radio.DABTuneStation, "DabTuneEvent: Tuned")
                && TimeAndDate(radio)
                && Step("FM mono", () => { radio.RadioFM(); radio.FMMono(); }, "RadioBandEvent: FM", "RadioStatusEvent: Mono")
                && Step("FM auto", radio.FMAuto, "RadioStatusEvent: Stereo")
                && Step("Radio off", radio.RadioOff, "RadioPowerEvent: RadioOff");
            // Runs whether or not the chain got through, and waits for no event.
            Step("Close", radio.Close);
            // 0 only when every step saw all of its events.
            return ok ? 0 : 1;
        }

        private static void Print(string line)
        {
            Console.WriteLine("  " + line);
            // Added after printing, so the console shows each event even if no step ever takes it.
            _Events.Add(line);
        }

        /// <summary>
        /// The driver reports the module's time and date only as a Debugging trace, so Debugging
        /// is on for this step alone.
        /// </summary>
        private static bool TimeAndDate(Venice5 radio)
        {
            radio.Debugging = true;
            // The date trace is raised as a DisplayFaultEvent, hence this prefix.
            bool traced = Step("Time and date", () => radio.DABInfo(1), "DisplayFaultEvent: DateTime=");
            // Not in a finally. If Step throws, Debugging stays on.
            radio.Debugging = false;
            return traced;
        }

        /// <summary>
        /// Runs one call, then waits for events starting with each of awaited in turn, 10 s at
        /// most for each.
        /// </summary>
        private static bool Step(string title, Action call, params string[] awaited)
        {
            Console.WriteLine("== " + title);
            call();
            foreach (string start in awaited)
            {
                string line;
                // Lines that do not start with the awaited prefix are taken and dropped, so an
                // event meant for a later prefix is lost.
                do
                {
                    // The 10 s restart with every line taken. A steady stream of other events can
                    // stretch the wait well past 10 s.
                    if (!_Events.TryTake(out line, 10000))
                    {
                        Console.WriteLine("== no " + start + " within 10 s");
                        return false;
                    }
                }
                while (!line.StartsWith(start));
            }
            return true;
        }
    }
}
