// Example of the SYRETIA mixer control: prints its lines, sets line 1 and the master with a
// balance, and prints the balance and each volume change the control reports.
using System;
using SYRETIA;

namespace MixerExample
{
    public static class Program
    {
        public static void Main()
        {
            VistaMixerControl mixer = new VistaMixerControl();
            mixer.VistaVolumeChanged += (volume, mute) => Console.WriteLine("VistaVolumeChanged: volume " + volume + ", mute " + mute);

            Console.WriteLine("SourceCount: " + mixer.SourceCount);
            PrintLines(mixer);
            Console.WriteLine("== Line 1 to level 40, muted");
            mixer.SetLineLevel(1, 40);
            mixer.SetLineMute(1, true);
            Console.WriteLine("== Master to level 80, balance 75");
            mixer.SetMasterLevelwBalance(80, 75);
            Console.WriteLine("GetMasterLevelBalance: " + mixer.GetMasterLevelBalance());
            PrintLines(mixer);
        }

        private static void PrintLines(VistaMixerControl mixer)
        {
            for (int line = 0; line <= mixer.SourceCount; line++)
                Console.WriteLine("Line " + line + ": " + mixer.GetLineName(line) + ", level " + mixer.GetLineLevel(line) + ", mute " + mixer.GetLineMute(line));
        }
    }
}
