// Part of the front-end stand-in (see SDK.cs): its console, which loads one tuner plug-in and runs
// commands on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

namespace RoadRunner
{
    /// <summary>
    /// Loads a plug-in (HDRadio or Venice5) in a load context of its own, so each host has the
    /// plug-in's static state to itself, creates its RRRadio and hands it the SDK object as COM
    /// would. Cache and config paths are the host's folder.
    /// </summary>
    public class Host
    {
        private const string Player = "radio_player.skin";

        private readonly dynamic _Radio;
        private readonly Dictionary<string, Form> _Forms = new Dictionary<string, Form>();
        private Form _Skin;

        public Host(string plugin, string folder, Action<string> print)
        {
            Assembly assembly = new AssemblyLoadContext(plugin).LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, plugin + ".dll"));
            _Radio = Activator.CreateInstance(assembly.GetType(plugin + ".RRRadio"));
            SDK = new SDK(print, Skin("osk.skin"));
            Type sdk = assembly.GetType(plugin + ".SDK");
            sdk.GetField("RRSDK", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, SDK);
            sdk.GetField("objAddType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, typeof(SDK));
            _Radio.CachePath = folder + "/";
            _Radio.ConfigPath = folder + "/";
            _Skin = Skin(Player);
        }

        public SDK SDK { get; }

        /// <summary>
        /// The form of a skin, one per name.
        /// </summary>
        public Form Skin(string name)
        {
            if (!_Forms.ContainsKey(name))
                _Forms[name] = new Form(name);
            return _Forms[name];
        }

        /// <summary>
        /// Runs one command line and returns its result.
        /// </summary>
        public string Do(string line)
        {
            string[] words = line.Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "set":
                    string[] setting = argument.Split(' ', 2);
                    SDK.Set(setting[0], setting.Length > 1 ? setting[1] : "");
                    return argument;
                case "start":
                    _Radio.StartRadio();
                    return "started";
                case "stop":
                    _Radio.StopRadio();
                    return "stopped";
                case "check":
                    return _Radio.Check().ToString();
                case "name":
                    return _Radio.GetName();
                case "active":
                    _Radio.SetActive(argument == "1");
                    return _Radio.IsActive.ToString();
                case "skin":
                    _Skin = Skin(argument);
                    return argument;
                case "osk":
                    Skin("osk.skin").OskText = argument;
                    return argument;
                case "select":
                    Skin(Player).PLValue = int.Parse(argument);
                    return argument;
                case "cmd":
                    string cmd = argument;
                    object frm = _Skin;
                    int result = _Radio.ProcessCommand(ref cmd, ref frm);
                    return result + " " + cmd;
                case "label":
                    return _Radio.ReturnLabel(ref argument, "");
                case "ind":
                    return _Radio.ReturnIndicatorEx(ref argument);
                case "slider":
                    return _Radio.ReturnSlider(ref argument).ToString();
                case "tune":
                    _Radio.Tune(int.Parse(argument));
                    return argument;
                case "preset":
                    _Radio.PresetRecall(int.Parse(argument));
                    return argument;
                case "freq":
                    return _Radio.Freq.ToString();
                case "art":
                    return _Radio.GetArtwork();
                case "list":
                    Form player = Skin(Player);
                    return player.PLValue + ": " + string.Join(" | ", player.Rows);
                case "wait":
                    Thread.Sleep(int.Parse(argument));
                    return argument;
            }
            return "unknown command";
        }
    }
}
