/*
 * Drives the Venice5 plug-in through host commands, with one HostRig per test. Results are checked
 * in host labels, indicators and lists, in the lines the front end logs, in the commands the
 * module records in Received, and in the files written to the rig's folder. Tuning happens
 * asynchronously, so most checks poll with Until or wait for a log line instead of reading once.
 * Helpers bring the radio up in FM, switch to DAB and wait out the first scan, pick a service and
 * add a named preset, and tests chain them in that order.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Commands = DABRadio.Venice5.ModuleCommands;
using Systems = DABRadio.Venice5.ModuleSystems;

namespace Tests
{
    /// <summary>
    /// The Venice5 plug-in's jobs, through the front-end stand-in, driving the module stand-in
    /// through the DABRadio driver: FM stations at 88.6, 93.7, 98.1, 101.1 and 105.4; the services Radio
    /// Alpha, Talk Beta and Gamma Classic on National One, City Sound and Sport Live on Local Two.
    /// </summary>
    public class Venice5Tests
    {
        /// <summary>
        /// Started, powered on in FM at 87.50 and active.
        /// </summary>
        private static HostRig On(params string[] settings)
        {
            // The module answers (not silent), and radioport 3 is added because no setting names a
            // port.
            HostRig rig = HostRig.Venice5(false, settings);
            rig.Do("start");
            // 8750 is the FM frequency, in hundredths of a MHz, that power-on reaches. Reading it
            // shows the module has answered.
            rig.Until("freq", "8750");
            // Commands are ignored until activation, as the activation test shows, so every
            // helper-started rig is activated.
            rig.Do("active 1");
            return rig;
        }

        /// <summary>
        /// Switches to DAB and waits for the first scan, which stores the services, to end.
        /// </summary>
        private static void ToDab(HostRig rig)
        {
            rig.Do("cmd band");
            // Allows ten seconds, because the first DAB scan has to finish before any service can
            // be scrolled to.
            rig.Log.WaitFor("Execute: cancel", 10);
        }

        /// <summary>
        /// Scrolls to Talk Beta, waits for the module's answer and tunes it.
        /// </summary>
        private static void SelectTalkBeta(HostRig rig)
        {
            // The scroll starts at Radio Alpha, so one step up shows Talk Beta as service,
            // multiplex and genre. It is only tuned by dabselect.
            rig.Do("cmd seekup");
            rig.Until("label dabnewstation", "Talk Beta - National One - News");
            rig.Do("cmd dabselect");
            rig.Until("label dabservice", "Talk Beta");
        }

        private static void AddPreset(HostRig rig, string name)
        {
            // addpreset opens the on-screen keyboard, the name is typed and confirmed on the
            // keyboard skin, and the host goes back to the player skin.
            rig.Run("cmd addpreset", "osk " + name, "skin osk.skin", "cmd enter", "skin radio_player.skin");
        }

        private static bool Received(HostRig rig, int from, Systems system, Commands command)
        {
            // Skips the commands recorded before the caller's snapshot, so only those sent since
            // then can match both system and command byte.
            return rig.Module.Received.Skip(from).Any(c => c.System == (byte)system && c.Command == (byte)command);
        }

        [Fact]
        public void StartOpensThePortAndPowersOnWhenTheModuleAnswersStopSavesAndCloses()
        {
            // radioport 3 is not added, because hdradioport contains "port". The asserts still
            // expect the radio to be found on COM3.
            using (HostRig rig = HostRig.Venice5(false, "hdradioport 3", "RadioDebug true"))
            {
                rig.Do("start");
                rig.Until("freq", "8750");
                // check gives True once the radio has been found.
                Assert.Equal("True", rig.Do("check"));
                Assert.Contains("RRLog: Venice5---> RadioStart: Radio found on COM3", rig.Log.Lines);
                rig.Run("active 1", "stop");
                // Stopping after activation writes DABRadio.ini with the band in use.
                Assert.Contains("<Lastband>FM</Lastband>", File.ReadAllText(rig.File("DABRadio.ini")));
                Assert.Contains("RRLog: Venice5---> RadioStop: Close()", rig.Log.Lines);

                // Snapshot of the recorded commands, so that only the FMOn sent by this second
                // start counts.
                int before = rig.Module.Received.Length;
                rig.Do("start");
                EventLog.Until(() => Received(rig, before, Systems.Power, Commands.FMOn));
                File.Delete(rig.File("DABRadio.ini"));
                before = rig.Module.Received.Length;
                // radioreset must write the deleted DABRadio.ini again and power the radio up in
                // FM again.
                rig.Run("active 1", "cmd radioreset");
                Assert.True(File.Exists(rig.File("DABRadio.ini")));
                EventLog.Until(() => Received(rig, before, Systems.Power, Commands.FMOn));
                Assert.Equal("True", rig.Do("check"));
            }
            using (HostRig rig = HostRig.Venice5(false, "radioport 0"))
            {
                rig.Do("start");
                Assert.Equal("False", rig.Do("check"));
                // Port 0 puts up an error screen saying the port is disabled.
                Assert.Contains(rig.Log.Lines, l => l.StartsWith("ErrScrn") && l.Contains("set to 0(Disabled)"));
                // No radio object is made on port 0: stop neither saves the presets it never loaded
                // nor fails.
                File.WriteAllText(rig.File("DABRadio.ini"), "kept");
                Assert.Equal("stopped", rig.Do("stop"));
                Assert.Equal("kept", File.ReadAllText(rig.File("DABRadio.ini")));
            }
            using (HostRig rig = HostRig.Venice5(false, "radioport -1", "hdradioport -1"))
            {
                // With both ports at -1, the radio is not found and no error screen is shown.
                rig.Do("start");
                Assert.Equal("False", rig.Do("check"));
                Assert.DoesNotContain(rig.Log.Lines, l => l.StartsWith("ErrScrn"));
            }
            using (HostRig rig = HostRig.Venice5(true))
            {
                rig.Do("start");
                // A silent module never answers. Within eight seconds check turns False and an
                // error screen says the radio could not be found.
                rig.Until("check", "False", 8);
                Assert.Contains(rig.Log.Lines, l => l.StartsWith("ErrScrn") && l.Contains("The Venice5 Radio could not be found"));
            }
        }

        [Fact]
        public void ActivationSetsTheMuteStateSavesOnDeactivateAndGatesCommands()
        {
            using (HostRig rig = HostRig.Venice5(false, "RadioDebug true"))
            {
                rig.Do("start");
                rig.Until("freq", "8750");
                // Before activation, the command result begins with 0 and the frequency stays at
                // 8750, so no tuning happens.
                Assert.Equal("0 rtune;98.1", rig.Do("cmd rtune;98.1"));
                Assert.Equal("8750", rig.Do("freq"));
                rig.Do("active 1");
                Assert.Contains("RRLog: Venice5---> RadioMuteSet=False", rig.Log.Lines);
                // Activation unmutes but saves nothing. Deactivation mutes and writes
                // DABRadio.ini.
                Assert.False(File.Exists(rig.File("DABRadio.ini")));
                rig.Do("active 0");
                Assert.Contains("RRLog: Venice5---> RadioMuteSet=True", rig.Log.Lines);
                Assert.True(File.Exists(rig.File("DABRadio.ini")));
            }
        }

        [Fact]
        public void FMTuningByNumberCommandAndKeyboard()
        {
            using (HostRig rig = On())
            {
                // The number is in hundredths of a MHz: 9370 tunes 93.70, and the labels show 93.7
                // FM MHz.
                rig.Do("tune 9370");
                rig.Until("label rdsname", "NEWS 93");
                Assert.Equal(new[] { "93.7", "FM", "MHz", "True" }, new[] { rig.Do("label frequency"), rig.Do("label fmam"), rig.Do("label mhzkhz"), rig.Do("ind fmam") });
                rig.Do("cmd rtune;98.1");
                rig.Until("label rdsname", "HITS 98");
                Assert.Equal("98.1", rig.Do("label frequency"));
                // Keyboard entry 101.1 ends up at freq 10110.
                rig.Run("cmd tune", "osk 101.1", "skin osk.skin", "cmd enter");
                rig.Until("label rdsname", "ROCK 101");
                Assert.Equal("10110", rig.Do("freq"));
            }
        }

        [Fact]
        public void FMStepCommandsMoveOneChannel()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("freq", "9810");
                // Worked example: each step moves one channel of 0.1 MHz, so 9810 goes to 9820 and
                // back, for four pairs of up and down commands.
                foreach (var (command, to) in new[] { ("fineup", "9820"), ("finedown", "9810"), ("tuneup", "9820"), ("tunedown", "9810"), ("freq+", "9820"), ("freq-", "9810"), ("next", "9820"), ("prev", "9810") })
                {
                    rig.Do("cmd " + command);
                    rig.Until("freq", to);
                }
            }
        }

        [Fact]
        public void FMSeeksScanAndSurfRunOnTheTimerAndStop()
        {
            // scansecs 1 keeps the scan at each station for about one second, so the test can
            // watch it move.
            using (HostRig rig = On("scansecs 1"))
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("freq", "9810");
                // A seek skips to the next station that answers: up from 98.1 lands on 101.1, and
                // down comes back.
                rig.Do("cmd seekup");
                rig.Until("freq", "10110");
                rig.Do("cmd seekdown");
                rig.Until("freq", "9810");
                // In seek mode, freq+ and freq- seek instead of stepping. The second seekmode
                // turns it off again.
                rig.Do("cmd seekmode");
                Assert.Equal("True", rig.Do("ind seekmode"));
                rig.Do("cmd freq+");
                rig.Until("freq", "10110");
                rig.Do("cmd freq-");
                rig.Until("freq", "9810");
                rig.Do("cmd seekmode");

                rig.Do("cmd scan");
                Assert.Equal("True", rig.Do("ind scan"));
                rig.Until("freq", "10110");
                rig.Until("freq", "10540");
                // After 105.4, the highest station, the scan moves on, so the freq must leave
                // 10540.
                EventLog.Until(() => rig.Do("freq") != "10540");
                int before = rig.Module.Received.Length;
                rig.Do("cmd scan");
                Assert.Equal("False", rig.Do("ind scan"));
                // Stopping the scan must send an FM tune-up command whose first data byte is 0.
                EventLog.Until(() => rig.Module.Received.Skip(before).Any(c => c.Command == (byte)Commands.FMTuneUp && c.Data[0] == 0));

                AddPreset(rig, "Here");
                rig.Do("cmd rtune;93.7");
                rig.Until("freq", "9370");
                AddPreset(rig, "News");
                rig.Do("cmd surf");
                Assert.Equal("True", rig.Do("ind surf"));
                // Surf steps through the presets in list order, Here then News. Any step command
                // such as tuneup ends it.
                rig.Until("label station", "Here");
                rig.Until("label station", "News");
                rig.Do("cmd tuneup");
                Assert.Equal("False", rig.Do("ind surf"));
            }
        }

        [Fact]
        public void SearchPresetsLearnsTheFMStationsUntilTheSeekWraps()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd searchpresets");
                Assert.Equal("True", rig.Do("ind searchpresets"));
                // The search can take up to 30 seconds. It ends on its own when the seek wraps
                // round.
                rig.Until("ind searchpresets", "False", 30);
                string rows = rig.Do("list");
                foreach (string station in new[] { "88.60", "93.70", "98.10", "101.10", "105.40" })
                    Assert.Contains(". " + station + " - Preset ", rows);
                // The learned stations land in the local list, which is left switched on.
                Assert.Equal("True", rig.Do("ind local"));
            }
        }

        [Fact]
        public void FMStationDataComesFromTheModulesNameTextAndStatus()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("label rdsname", "HITS 98");
                // Once the signal reads 84%, the slider shows 84 percent of 65535, which is 55049
                // after truncation.
                rig.Until("label rsignal", "84%");
                // The artist tag takes the RDS name, and the title tag repeats the radio text.
                Assert.Equal(new[] { "Now playing: Summer Song", "HITS 98", "Now playing: Summer Song" }, new[] { "rdstext", "tagartist", "tagtitle" }.Select(l => rig.Do("label " + l)));
                Assert.Equal("55049", rig.Do("slider rsignal"));
            }
        }

        [Fact]
        public void BandSwitchesBetweenFMAndDABAndIsRestoredAtStart()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd band");
                rig.Until("label fmam", "DAB");
                Assert.Equal("False", rig.Do("ind fmam"));
                rig.Do("cmd band");
                rig.Until("label fmam", "FM");
                rig.Do("cmd band");
                rig.Until("label fmam", "DAB");
                int before = rig.Module.Received.Length;
                // The band last used, DAB here, is restored after the restart, and the radio
                // powers on with DABOn.
                rig.Restart();
                Assert.Equal("DAB", rig.Do("label fmam"));
                EventLog.Until(() => Received(rig, before, Systems.Power, Commands.DABOn));
            }
        }

        [Fact]
        public void DABScanShowsItsSkinProgressAndIndicatorUntilCancelled()
        {
            using (HostRig rig = On())
            {
                ToDab(rig);
                // Cleared so that WaitFor only matches lines logged by this scan.
                rig.Log.Clear();
                rig.Do("cmd dabscan");
                rig.Log.WaitFor("Execute: menu;dabscan.skin");
                Assert.Equal("True", rig.Do("ind dabscan"));
                rig.Until("label dabscanstatus", "Found Local Two Multiplex, 2 Total Stations");
                Assert.Equal("50", rig.Do("label dabscanprogress"));
                // Progress 50 on the slider is half of 65535, truncated to 32767.
                Assert.Equal("32767", rig.Do("slider dabscanprogress"));
                rig.Log.WaitFor("Execute: cancel");
                Assert.Equal("False", rig.Do("ind dabscan"));
            }
        }

        [Fact]
        public void DABServicesScrollAndTheSelectedOneIsTuned()
        {
            using (HostRig rig = On())
            {
                ToDab(rig);
                // Each up or down command moves one service, so each pair goes between Radio Alpha
                // and Talk Beta.
                foreach (var (command, service) in new[] { ("seekup", "Talk Beta - National One - News"), ("seekdown", "Radio Alpha - National One - Pop Music"), ("tuneup", "Talk Beta - National One - News"), ("tunedown", "Radio Alpha - National One - Pop Music"), ("fineup", "Talk Beta - National One - News"), ("finedown", "Radio Alpha - National One - Pop Music") })
                {
                    rig.Do("cmd " + command);
                    rig.Until("label dabnewstation", service);
                }
                rig.Do("cmd dabselect");
                rig.Until("label dabbitrate", "128Kbps");
                string[] labels = { "dabservice", "dabmultiplex", "dabgenre", "dabfrequency", "frequency", "dabtuningstatus", "dabsignal", "rsignal" };
                // dabfrequency gives channel and MHz, while frequency gives only the MHz part.
                Assert.Equal(new[] { "Radio Alpha", "National One", "Pop Music", "12B 225.648", "225.648", "Tuned", "5", "100%" }, labels.Select(l => rig.Do("label " + l)));
                Assert.Equal("True", rig.Do("ind dabactive"));
            }
        }

        [Fact]
        public void PresetsOfBothBandsAreAddedEditedMovedDeletedClearedAndKept()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("label rdsname", "HITS 98");
                rig.Do("cmd addpreset");
                // A bare addpreset opens the keyboard already filled with the RDS name.
                Assert.Equal("Execute: OSKTEXT;HITS 98", rig.Log.Lines.Last());
                AddPreset(rig, "Hits");
                ToDab(rig);
                SelectTalkBeta(rig);
                AddPreset(rig, "Talk");
                // FM rows show frequency then name, and DAB rows show name then genre. The number
                // before the colon follows the selected row.
                Assert.Equal("1: 1. 98.10 - Hits | 2. Talk - News", rig.Do("list"));

                rig.Run("select 0", "cmd editpreset", "osk Hits FM", "skin osk.skin", "cmd enter", "skin radio_player.skin");
                Assert.Equal("1: 1. 98.10 - Hits FM | 2. Talk - News", rig.Do("list"));
                // Moving the selected row up takes the selection with it, so the leading number
                // goes from 1 to 0.
                rig.Run("select 1", "cmd movepreset;up");
                Assert.Equal("0: 1. Talk - News | 2. 98.10 - Hits FM", rig.Do("list"));
                rig.Run("select 0", "cmd movepreset;down");
                Assert.Equal("1: 1. 98.10 - Hits FM | 2. Talk - News", rig.Do("list"));
                // Edits and moves are written to DABRadio.ini at once, with no stop needed.
                string saved = File.ReadAllText(rig.File("DABRadio.ini"));
                Assert.Contains("<ServiceName>Hits FM</ServiceName>", saved);
                Assert.Contains("<Band>DAB</Band>", saved);

                rig.Restart();
                Assert.Equal("DAB", rig.Do("label fmam"));
                // After the restart, the DAB service last tuned is tuned again without a preset
                // being recalled.
                rig.Until("label dabservice", "Talk Beta");
                rig.Run("active 1", "preset 1");
                rig.Until("freq", "9810");
                Assert.Equal("Hits FM", rig.Do("label station"));
                rig.Run("select 0", "cmd delpreset");
                Assert.Equal("-2: 1. Talk - News", rig.Do("list"));
                rig.Do("cmd clearpresets");
                Assert.Equal("-2: ", rig.Do("list"));
                // Clearing removes every Station element from the file as well.
                Assert.DoesNotContain("<Station>", File.ReadAllText(rig.File("DABRadio.ini")));
            }
        }

        [Fact]
        public void PresetsAreRecalledAcrossBandsByNumberKeyboardStepsAndPresetMode()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("freq", "9810");
                AddPreset(rig, "Hits");
                ToDab(rig);
                SelectTalkBeta(rig);
                AddPreset(rig, "Talk");

                // Each recall is done once the driver reports the station or service it tunes.
                rig.Do("preset 1");
                // In FM the service label carries the RDS name, so HITS 98 shows that the FM
                // preset was tuned.
                rig.Until("label dabservice", "HITS 98");
                string[] labels = { "fmam", "station", "preset", "radionumber", "tracknumber", "trackname" };
                Assert.Equal(new[] { "FM", "Hits", "1", "1", "1", "98.1 - Hits" }, labels.Select(l => rig.Do("label " + l)));
                rig.Do("preset 2");
                rig.Until("label dabservice", "Talk Beta");
                Assert.Equal("DAB", rig.Do("label fmam"));

                // The preset number can also be typed on the on-screen keyboard.
                rig.Run("cmd preset", "osk 1", "skin osk.skin", "cmd enter", "skin radio_player.skin");
                rig.Until("label dabservice", "HITS 98");
                rig.Until("label station", "Hits");
                // With two presets, each step goes to the other one and changes band with it.
                // presetmode itself changes nothing, but after it next and prev step through the
                // presets.
                foreach (var (command, band) in new[] { ("presetup", "DAB"), ("presetdown", "FM"), ("presetmode", "FM"), ("next", "DAB"), ("prev", "FM") })
                {
                    rig.Do("cmd " + command);
                    rig.Until("label dabservice", band == "FM" ? "HITS 98" : "Talk Beta");
                    rig.Until("label station", band == "FM" ? "Hits" : "Talk");
                    Assert.Equal(command + " " + band, command + " " + rig.Do("label fmam"));
                }
                Assert.Equal("True", rig.Do("ind presetmode"));
            }
        }

        [Fact]
        public void LocalSwitchesListsAndNamedListsLoadInLocalMode()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("freq", "9810");
                AddPreset(rig, "Hits");
                rig.Do("cmd local");
                Assert.Equal("True", rig.Do("ind local"));
                // The local list is separate and starts empty.
                Assert.Equal("-2: ", rig.Do("list"));
                AddPreset(rig, "Local");
                rig.Do("cmd local");
                // Switching local off again shows the main list, with the Local preset left out.
                Assert.Equal("0: 1. 98.10 - Hits", rig.Do("list"));
                Assert.Equal("False", rig.Do("ind local"));

                // The local list is saved to DABRadioLocal.ini, and a copy of it serves as a named
                // list.
                File.Copy(rig.File("DABRadioLocal.ini"), rig.File("other.ini"));
                foreach (string command in new[] { "loadpresets", "loadlist" })
                {
                    // Leaves local mode first, so each load starts from the main list and has to
                    // switch local mode on by itself.
                    if (rig.Do("ind local") == "True")
                        rig.Do("cmd local");
                    rig.Do("cmd " + command + ";" + rig.File("other.ini"));
                    Assert.Equal("0: 1. 98.10 - Local", rig.Do("list"));
                    Assert.Equal("True", rig.Do("ind local"));
                }
                // A preset added to the named list does not reach the built-in local list; no name
                // loads nothing.
                AddPreset(rig, "Other");
                rig.Do("cmd local");
                Assert.DoesNotContain("Other", File.ReadAllText(rig.File("DABRadioLocal.ini")));
                Assert.Equal("2 loadlist", rig.Do("cmd loadlist"));
            }
        }

        [Fact]
        public void SavePresetKeepsAStationThatLoadPresetRecallsInItsBand()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.1");
                rig.Until("freq", "9810");
                rig.Do("cmd savepreset;Hits");
                // An FM preset is saved as FMPresets\Hits.dab, holding the frequency.
                Assert.Contains("<Frequency>98.10</Frequency>", File.ReadAllText(rig.File(@"FMPresets\Hits.dab")));
                ToDab(rig);
                SelectTalkBeta(rig);
                rig.Do("cmd savepreset;Talk");
                rig.Do("cmd seekdown");
                rig.Until("label dabnewstation", "Radio Alpha - National One - Pop Music");
                // Tuning another service first means that loading Talk has to retune.
                rig.Do("cmd dabselect");
                rig.Until("label dabservice", "Radio Alpha");

                rig.Do("cmd loadpreset;Hits");
                // Loading an FM preset from DAB switches the band back to FM.
                rig.Until("label dabservice", "HITS 98");
                Assert.Equal("FM", rig.Do("label fmam"));
                rig.Do("cmd loadpreset;Talk");
                rig.Until("label fmam", "DAB");
                rig.Until("label dabservice", "Talk Beta");
            }
        }

        [Fact]
        public void MuteMonoAndTheModeIndicators()
        {
            using (HostRig rig = On("RadioDebug true"))
            {
                foreach (var (command, muted) in new[] { ("radiomute;on", "True"), ("radiomute;off", "False"), ("radiomute", "True"), ("radiomute;false", "False") })
                {
                    rig.Log.Clear();
                    rig.Do("cmd " + command);
                    // Each command logs exactly one mute change. A bare radiomute toggles from
                    // False to True.
                    Assert.Equal(new[] { "RRLog: Venice5---> RadioMuteSet=" + muted }, rig.Log.Lines.Where(l => l.Contains("RadioMuteSet")));
                }
                // Mono turns the stereo indicator off.
                Assert.Equal("2 mono", rig.Do("cmd mono"));
                Assert.Equal("False", rig.Do("ind stereo"));
                foreach (string mode in new[] { "presetmode", "seekmode", "local" })
                {
                    Assert.Equal("False", rig.Do("ind " + mode));
                    rig.Do("cmd " + mode);
                    // Each mode starts off and is turned on by its command.
                    Assert.Equal("True", rig.Do("ind " + mode));
                }
            }
        }

        [Fact]
        public void ArtworkIsTheFrequencysOrTheServicesPictureElseTheRadios()
        {
            using (HostRig rig = On())
            {
                // The art path is the rig's folder, with a trailing slash. With no pictures
                // present, art is empty.
                rig.Run("set rrartpath " + rig.Folder + "/", "cmd rtune;98.1");
                rig.Until("freq", "9810");
                Assert.Equal("", rig.Do("art"));
                File.WriteAllText(rig.File(@"RadioArt\radio.gif"), "");
                File.WriteAllText(rig.File(@"RadioArt\9810.jpg"), "");
                File.WriteAllText(rig.File(@"RadioArt\Talk Beta.gif"), "");
                // A picture named after the frequency in hundredths of a MHz is preferred over
                // radio.gif.
                Assert.Equal(rig.File(@"RadioArt\9810.jpg"), rig.Do("art"));
                ToDab(rig);
                // In DAB, before any service is tuned, the indicator falls back to radio.gif.
                Assert.Equal(rig.File(@"RadioArt\radio.gif"), rig.Do("ind radioart"));
                SelectTalkBeta(rig);
                // Once Talk Beta is tuned, the picture named after the service is used.
                Assert.Equal(rig.File(@"RadioArt\Talk Beta.gif"), rig.Do("art"));
            }
        }
    }
}
