using System;
using System.IO;
using System.Linq;
using DABRadio;
using Venice5Module;

namespace Tests
{
    /// <summary>
    /// The DABRadio driver on the module stand-in, in a folder of its own that is the working
    /// directory, so that COM3 names the stand-in. Every event the driver raises is logged.
    /// </summary>
    public sealed class DriverRig : IDisposable
    {
        public readonly string Folder;
        public readonly Module Module;
        public readonly DABRadio.Venice5 Radio = new DABRadio.Venice5();
        public readonly EventLog Log = new EventLog();

        public DriverRig(bool silent = false)
        {
            Folder = Directory.CreateTempSubdirectory("venice5-").FullName;
            Directory.SetCurrentDirectory(Folder);
            Module = new Module(3, Folder) { Silent = silent };
            Radio.Debugging = false;
            Radio.RadioInitializedEvent += (s, e) => Log.Add("Initialized");
            Radio.RadioNotFoundEvent += (s, e) => Log.Add("NotFound");
            Radio.RadioPowerEvent += (s, e) => Log.Add("Power " + e.Power);
            Radio.RadioBandEvent += (s, e) => Log.Add("Band " + e.Band);
            Radio.RadioStatusEvent += (s, e) => Log.Add("Status " + e.AudioMode + " " + e.bitrate + " " + e.Signal);
            Radio.RadioTextEvent += (s, e) => Log.Add("Text " + e.Text);
            Radio.FmStationNameEvent += (s, e) => Log.Add("Name " + e.Name + " at " + e.Frequency);
            Radio.FmTuneEvent += (s, e) => Log.Add("FmTune " + e.Frequency);
            Radio.FmScanEvent += (s, e) => Log.Add("FmScan " + e.Scanning + " " + e.Frequency);
            Radio.DabScanEvent += (s, e) => Log.Add("DabScan " + e.Percent + " " + e.Count + " " + e.Multiplex);
            Radio.DabStationEvent += (s, e) => Log.Add("DabStation " + e.DABNewStation.ServiceName + "|" + e.DABNewStation.Multiplex + "|" + e.DABNewStation.Genre + "|" + e.DABNewStation.Frequency);
            Radio.DabTuneEvent += (s, e) => Log.Add("DabTune " + e.Tuning + " " + e.Service + "|" + e.Multiplex + "|" + e.Genre + "|" + e.Frequency);
            Radio.DisplayFaultEvent += (s, e) => Log.Add("Trace " + e.DebugMessage);
        }

        /// <summary>
        /// Opens COM3 and waits for the module's ATR.
        /// </summary>
        public DriverRig Opened()
        {
            Xunit.Assert.Equal(0, Radio.Open("COM3"));
            Log.WaitFor("Initialized");
            return this;
        }

        /// <summary>
        /// Opens, powers on in band and waits for the power-on reply.
        /// </summary>
        public DriverRig On(RadioBand band)
        {
            Opened();
            Radio.RadioOn(band);
            Log.WaitFor("Band " + band);
            return this;
        }

        /// <summary>
        /// Powers on in DAB on a fresh module and waits for the scan that starts to end.
        /// </summary>
        public DriverRig Scanned()
        {
            On(RadioBand.DAB);
            Log.WaitFor("DabScan 100");
            return this;
        }

        /// <summary>
        /// The commands the module received from index from on, as "System code" (code in hex).
        /// </summary>
        public string[] Sent(int from = 0)
        {
            return Module.Received.Skip(from).Select(c => (DABRadio.Venice5.ModuleSystems)c.System + " " + c.Command.ToString("X2")).ToArray();
        }

        public static string Command(DABRadio.Venice5.ModuleSystems system, DABRadio.Venice5.ModuleCommands command)
        {
            return system + " " + ((byte)command).ToString("X2");
        }

        public void Dispose()
        {
            Radio.Close();
            Module.Dispose();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }
}
