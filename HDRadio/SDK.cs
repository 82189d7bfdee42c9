using System;


namespace HDRadio
{
    /// <summary>
    /// Wraps the host's COM SDK through late binding, so the plugin needs no compile-time reference
    /// to it. Every call is a no-op while no SDK object exists.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SDK
    {
        /// <summary>
        /// Starts true, so calls go through as soon as SetSDK succeeds unless Enabled is later set
        /// to false.
        /// </summary>
        private static bool _Enabled = true;
        private static object RRSDK;
        private static Type objAddType;

        /// <summary>
        /// Sets the RRSDK Object
        /// </summary>
        public static void SetSDK()
        {
            // Any failure to resolve or create the COM object is swallowed, leaving RRSDK null so
            // every wrapper silently does nothing.
            try
            {
                // GetTypeFromProgID returns null for an unregistered ProgID, and CreateInstance
                // then throws, which lands in the catch.
                objAddType = Type.GetTypeFromProgID("RoadRunner.SDK");
                RRSDK = Activator.CreateInstance(objAddType);
                // A successful SetSDK re-enables calls even after Enabled was set to false.
                _Enabled = true;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Enables or disables the RRSDK calls
        /// </summary>
        public static bool Enabled
        {
            set { _Enabled = value; }
        }

        /// <summary>
        /// Writes a message to the log file, this has to be enabled in RR first
        /// </summary>
        /// <param name="message"></param>
        public static void DoLog(string message)
        {
            if (RRSDK == null)
            {
                return;
            }
            if (_Enabled == false)
            {
                return;
            }
            
            // InvokeMember exceptions from the host are not caught here and reach the caller.
            objAddType.InvokeMember(
                "RRLog",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { message });
        }
        /// <summary>
        /// Executes a RR SDK command, the plugin will continue whilst the command executes.
        /// </summary>
        /// <param name="CMD"></param>
        public static void Execute(string CMD)
        {
            if (RRSDK == null)
            {
                return;
            }
            if (_Enabled == false)
            {
                return;
            }
            
            // Passes false for the wait flag, so the call returns while the command runs.
            objAddType.InvokeMember(
                "Execute",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { CMD, false });
        }
        
        /// <summary>
        /// Executes a RR SDK command, with the option to wait untill the command finishes.
        /// </summary>
        /// <param name="CMD">Command</param>
        /// <param name="Wait">true if it should wait</param>
        public static void Execute(string CMD, bool Wait)
        {
            if (RRSDK == null)
            {
                return;
            }
            if (_Enabled == false)
            {
                return;
            }
            
            objAddType.InvokeMember(
                "Execute",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { CMD, Wait });
        }

        /// <summary>
        /// Returns a string from RR (eg Artist, Comment, Vehicle model, etc), returns null if not found.
        /// </summary>
        /// <param name="inf"></param>
        /// <returns></returns>
        public static string GetInfo(string inf)
        {
            if (RRSDK == null)
            {
                return null;
            }
            if (_Enabled == false)
            {
                return null;
            }
            
           // The cast needs the host to return a string or null; any other type throws
           // InvalidCastException.
           return (string)objAddType.InvokeMember(
                "GetInfo",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { inf, "" });
        }

        /// <summary>
        /// Returns a string from RR (eg Name, Short Name, Model, etc), with an additional format option. Returns null if not found.
        /// /GetInfo("BuildDate"); builds string "hh:mm dd MMM yy"
        /// Strings supported are d dd ddd dddd h hh m mm M MM MMM MMMM NAME y yy yyyy hRRS SERIAL I i V F UPTIME THOUR
        /// 
        /// STATION/ARTIST/SONG - M, F, I, i, T
        /// PI - I
        /// GetVehicleStatus("MODEL")
        /// Tune("TA_OFF, TP_OFF, SIGNAL_OFF, MUTE");
        /// GetWiFiAPInfo("SSID")
        /// </summary>
        /// <param name="inf">Name</param>
        /// <param name="FMT">Format, see above.</param>
        /// <returns>Value</returns>
        public static string GetInfo(string inf, string FMT)
        {
            if (RRSDK == null)
            {
                return null;
            }
            if (_Enabled == false)
            {
                return null;
            }
                        
            return (string)objAddType.InvokeMember(
                "GetInfo",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { inf, FMT });
        }

        /// <summary>
        /// Returns info from a Reception Report Index.
        /// </summary>
        /// <param name="ind">Index</param>
        /// <returns>Value of index in RR Reception Report</returns>
        public static string GetInd(string ind)
        {
            if (RRSDK == null)
            {
                return null;
            }
            if (_Enabled == false)
            {
                return null;
            }
            
           // Sends an empty second argument so the host reads the default report rather than a
           // scanner's.
           return (string)objAddType.InvokeMember(
                "GetInd",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { ind, "" });
        }

        /// <summary>
        /// Returns info from a Reception Report Index, from a scanner.
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="SCR">Index to get info from</param>
        /// <returns>Respective value</returns>
        public static string GetInd(string ind, string SCR)
        {
            if (RRSDK == null)
            {
                return null;
            }
            if (_Enabled == false)
            {
                return null;
            }
            
          return (string)objAddType.InvokeMember(
                "GetInd",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { ind, SCR });
        }

        /// <summary>
        /// Displays a RR Error screen, you can use \n for a new line.
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Subject"></param>
        /// <param name="Message"></param>
        /// <param name="Timeout">Timeout in seconds</param>
        public static void ErrScrn(string Title, string Subject, string Message, int Timeout)
        {
            if (RRSDK == null)
            {
                return;
            }
            if (_Enabled == false)
            {
                return;
            }
            
            objAddType.InvokeMember(
                "ErrScrn",
                System.Reflection.BindingFlags.InvokeMethod,
                null,
                RRSDK,
                new object[] { Title, Subject, Message, Timeout });
        }

        /// <summary>
        /// Passes -1 as the timeout, so the host's own handling of a negative value applies.
        /// </summary>
        public static void ErrScrn(string Title, string Subject, string Message)
        {
            ErrScrn(Title, Subject, Message, -1);
        }
    }
}
