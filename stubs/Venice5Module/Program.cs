// Starts the Venice5 module stand-in (see Module.cs) from the command line.
using System;
using System.Threading;

namespace Venice5Module
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port number N of the COM&lt;N&gt; link (3 when left out) and the folder
        /// for it (the working directory when left out). Runs until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3;
            string folder = args.Length > 1 ? args[1] : Environment.CurrentDirectory;
            Module module = new Module(port, folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => module.Dispose();
            Console.WriteLine("Venice5 module stand-in: COM{0} -> {1}", port, module.Terminal);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
