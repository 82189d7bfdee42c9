// Part of the Venice5 module stand-in (see Module.cs): what its antenna receives.
using System;
using System.Collections.Generic;

namespace Venice5Module
{
    /// <summary>
    /// An FM station: frequency in kHz, RDS name (8 characters at most), radio text and the level
    /// the tuner reads on it (0..1535).
    /// </summary>
    internal class FMStation
    {
        public int Frequency;
        public string Name;
        public string Text;
        public int Level;
    }

    /// <summary>
    /// A DAB multiplex: its name and frequency text, and the services it carries.
    /// </summary>
    internal class Multiplex
    {
        public string Name;
        public string Frequency;
        public List<Service> Services = new List<Service>();
    }

    /// <summary>
    /// A DAB service. Level is the raw signal reading (lower is better), Bitrate the module's
    /// bitrate code. Tuning is the 31-byte block the driver sends back to tune it.
    /// </summary>
    internal class Service
    {
        public Multiplex Multiplex;
        public string Label;
        public string ShortLabel;
        public string Genre;
        public string Text;
        public byte Bitrate;
        public bool Mono;
        public byte Level;
        public byte[] Tuning = new byte[31];
    }

    internal static class BandTable
    {
        public static readonly List<FMStation> FM = new List<FMStation>
        {
            new FMStation { Frequency = 88600, Name = "CLASSIC", Text = "Morning concert in D major", Level = 1100 },
            new FMStation { Frequency = 93700, Name = "NEWS 93", Text = "Headlines every half hour", Level = 900 },
            new FMStation { Frequency = 98100, Name = "HITS 98", Text = "Now playing: Summer Song", Level = 1300 },
            new FMStation { Frequency = 101100, Name = "ROCK 101", Text = "Classic rock all day", Level = 1000 },
            new FMStation { Frequency = 105400, Name = "JAZZ", Text = "Late night jazz session", Level = 700 },
        };

        public static readonly List<Multiplex> DAB = new List<Multiplex>
        {
            Mux(0x11, "National One", "12B 225.648",
                Dab("Radio Alpha", "Alpha", "Pop Music", "The breakfast show with Sam", 0x08, false, 8),
                Dab("Talk Beta", "Beta", "News", "Phone-in: your questions", 0x04, true, 15),
                Dab("Gamma Classic", "Gamma", "Classical", "Symphony hour", 0x09, false, 25)),
            Mux(0x12, "Local Two", "11C 220.352",
                Dab("City Sound", "City", "Rock Music", "Drive time rock", 0x08, false, 9),
                Dab("Sport Live", "Sport", "Sport", "Second half under way", 0x06, true, 35)),
        };

        public static FMStation FMAt(int frequency)
        {
            return FM.Find(s => s.Frequency == frequency);
        }

        /// <summary>
        /// The service whose tuning block starts the given bytes, from any multiplex.
        /// </summary>
        public static Service ServiceFor(byte[] tuning)
        {
            foreach (Multiplex mux in DAB)
                foreach (Service service in mux.Services)
                    if (tuning.Length >= 31 && service.Tuning.AsSpan().SequenceEqual(tuning.AsSpan(0, 31)))
                        return service;
            return null;
        }

        private static Service Dab(string label, string shortLabel, string genre, string text, byte bitrate, bool mono, byte level)
        {
            return new Service { Label = label, ShortLabel = shortLabel, Genre = genre, Text = text, Bitrate = bitrate, Mono = mono, Level = level };
        }

        private static Multiplex Mux(byte id, string name, string frequency, params Service[] services)
        {
            Multiplex mux = new Multiplex { Name = name, Frequency = frequency };
            foreach (Service service in services)
            {
                service.Multiplex = mux;
                // Bytes 0 and 1 name the multiplex and the service, and byte 30 the multiplex
                // again; bytes 8..10 stay equal, as the driver's reassembly of long messages needs.
                service.Tuning[0] = id;
                service.Tuning[1] = (byte)(mux.Services.Count + 1);
                service.Tuning[30] = id;
                mux.Services.Add(service);
            }
            return mux;
        }
    }
}
