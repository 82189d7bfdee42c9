// Starts the front-end stand-in (see SDK.cs) from the command line.
using System;

namespace RoadRunner
{
    public static class Program
    {
        /// <summary>
        /// Argument: the plug-in, HDRadio or Venice5. Reads commands from standard input, one a
        /// line, and prints each with its result.
        /// </summary>
        public static void Main(string[] args)
        {
            Host host = new Host(args[0], Environment.CurrentDirectory, Console.WriteLine);
            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Trim() != "")
                    Console.WriteLine(line.Trim() + " -> " + host.Do(line.Trim()));
        }
    }
}
