using System;
using System.Collections.Generic;
using System.IO;
using RoadRunner;
using Venice5Module;

namespace Tests
{
    /// <summary>
    /// A tuner plug-in in the front-end stand-in, in a folder of its own that is the working
    /// directory and the cache and config path, with the module stand-in there as COM3 for the
    /// Venice5 plug-in. What the front end prints is logged.
    /// </summary>
    public sealed class HostRig : IDisposable
    {
        public readonly string Folder;
        public readonly string Plugin;
        public readonly EventLog Log = new EventLog();
        private readonly List<string> _Settings = new List<string>();
        private bool _Started;

        public HostRig(string plugin, params string[] settings)
        {
            Plugin = plugin;
            Folder = Directory.CreateTempSubdirectory(plugin + "-").FullName;
            Directory.SetCurrentDirectory(Folder);
            Host = new Host(plugin, Folder, Log.Add);
            foreach (string setting in settings)
                Do("set " + setting);
        }

        /// <summary>
        /// The Venice5 plug-in, set to radioport 3 unless settings give a port, on the module
        /// stand-in.
        /// </summary>
        public static HostRig Venice5(bool silent, params string[] settings)
        {
            HostRig rig = new HostRig("Venice5", Array.Exists(settings, s => s.Contains("port")) ? settings : [.. settings, "radioport 3"]);
            rig.Module = new Module(3, rig.Folder) { Silent = silent };
            return rig;
        }

        public Host Host { get; private set; }

        public Module Module { get; private set; }

        /// <summary>
        /// Runs one host command and returns its result.
        /// </summary>
        public string Do(string line)
        {
            if (line.StartsWith("set "))
                _Settings.Add(line);
            _Started |= line == "start";
            return Host.Do(line);
        }

        /// <summary>
        /// Runs host commands in turn and returns the last result.
        /// </summary>
        public string Run(params string[] lines)
        {
            string result = null;
            foreach (string line in lines)
                result = Do(line);
            return result;
        }

        /// <summary>
        /// Polls a host command until it gives expected.
        /// </summary>
        public void Until(string line, string expected, double seconds = 5)
        {
            EventLog.Until(() => Host.Do(line) == expected, seconds, line + " to give " + expected + ", it gives " + Host.Do(line));
        }

        public string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>
        /// Stops the plug-in and starts a new host with the same settings in the same folder.
        /// </summary>
        public void Restart()
        {
            Stop();
            Host = new Host(Plugin, Folder, Log.Add);
            foreach (string setting in _Settings)
                Host.Do(setting);
            Do("start");
        }

        private void Stop()
        {
            if (_Started)
                Host.Do("stop");
            _Started = false;
        }

        public void Dispose()
        {
            Stop();
            Module?.Dispose();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }
}
