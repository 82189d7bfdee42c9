// Stand-in for the car-PC front end that hosts the tuner plug-ins (a host program): the SDK object
// the plug-ins call back through, late-bound as COM would hand it to them.
using System;
using System.Collections.Generic;

namespace RoadRunner
{
    /// <summary>
    /// Answers the front end's variables and prints each command, error screen and log line.
    /// </summary>
    public class SDK
    {
        private readonly Dictionary<string, string> _Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Action<string> _Print;
        private readonly Form _Osk;

        public SDK(Action<string> print, Form osk)
        {
            _Print = print;
            _Osk = osk;
        }

        /// <summary>
        /// Sets a front-end variable, such as radioport.
        /// </summary>
        public void Set(string name, string value)
        {
            _Variables[name] = value;
        }

        public void RRLog(string message)
        {
            _Print("RRLog: " + message);
        }

        /// <summary>
        /// Prints the command; OSKTEXT;TEXT also gives the keyboard (osk.skin) its text.
        /// </summary>
        public void Execute(string cmd, bool wait)
        {
            _Print("Execute: " + cmd);
            if (cmd.StartsWith("OSKTEXT;"))
                _Osk.OskText = cmd.Substring("OSKTEXT;".Length);
        }

        /// <summary>
        /// Answers "=$name$" with the variable of that name, "" when it is unset.
        /// </summary>
        public string GetInfo(string inf, string fmt)
        {
            string value;
            return _Variables.TryGetValue(inf.Trim('=', '$'), out value) ? value : "";
        }

        public void ErrScrn(string title, string subject, string message, int timeout)
        {
            _Print("ErrScrn: " + title + " | " + subject + " | " + message);
        }
    }
}
