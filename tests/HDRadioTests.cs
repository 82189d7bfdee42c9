using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The HD Radio plug-in's jobs, through the front-end stand-in, on the tuner stand-in (port 1)
    /// and its band table: RDS stations at 89.3, 95.5, 98.5 and 105.7, the HD station 101.1 with
    /// three sub channels, AM 1010.
    /// </summary>
    public class HDRadioTests
    {
        /// <summary>
        /// Prepends "radioport 1" to the settings, then starts and activates the plug-in, so a test
        /// begins on a live tuner.
        /// </summary>
        private static HostRig On(params string[] settings)
        {
            HostRig rig = new HostRig("HDRadio", settings.Prepend("radioport 1").ToArray());
            rig.Run("start", "active 1");
            return rig;
        }

        /// <summary>
        /// Writes a preset file with '/' as the line break: "9550|9550|1010/9550,News/" becomes the
        /// first line and one preset.
        /// </summary>
        private static void Presets(HostRig rig, string file, string content)
        {
            File.WriteAllText(rig.File(file), content.Replace('/', '\n'));
        }

        [Fact]
        public void StartOpensPowersSetsTheVolumeAndLoadsPresetsStopSavesAndCloses()
        {
            // The "hdradioport" and "hdvolume" settings are used here instead of "radioport".
            using (HostRig rig = new HostRig("HDRadio", "hdradioport 1", "hdvolume 40", "RadioDebug true"))
            {
                Presets(rig, "Radio.ini", "9550|9550|1010/9550,News/");
                rig.Do("start");
                // The volume from hdvolume, 40, is set when the tuner reports power on.
                Assert.Contains("RRLog: HDRadio---> HDRadioEventHWPoweredOn.Setting Volume=40", rig.Log.Lines);
                Assert.Equal("True", rig.Do("check"));
                // Right after start, freq already reads the current frequency from Radio.ini.
                Assert.Equal("9550", rig.Do("freq"));
                rig.Run("active 1", "cmd rtune;101.1", "stop");
                // Stop saves the file with the last tuned 101.1 as current and last FM, and keeps
                // the preset.
                Assert.Equal(new[] { "10110|10110|1010", "9550,News" }, File.ReadAllLines(rig.File("Radio.ini")));
                Assert.Contains("RRLog: HDRadio---> HDRadioEventHWPoweredOff", rig.Log.Lines);

                rig.Run("start", "active 1", "cmd rtune;98.5");
                rig.Log.Clear();
                // Radioreset answers "2 radioreset". It saves the file, powers off, reopens the
                // port, powers on, and leaves check true.
                Assert.Equal("2 radioreset", rig.Do("cmd radioreset"));
                Assert.Equal("9850|9850|1010", File.ReadLines(rig.File("Radio.ini")).First());
                Assert.Contains("RRLog: HDRadio---> HDRadioEventHWPoweredOff", rig.Log.Lines);
                Assert.Contains("RRLog: HDRadio---> HDRadioEventSysPortOpened: .PowerOn", rig.Log.Lines);
                Assert.Equal("True", rig.Do("check"));
            }
            // With no hdvolume setting, the tuner types mp3car and eclipse power on at volumes 70
            // and 75.
            foreach (var (type, volume) in new[] { ("mp3car", 70), ("eclipse", 75) })
                using (HostRig rig = new HostRig("HDRadio", "radioport 1", "hdradiotype " + type, "uselineinplugin true", "RadioDebug true"))
                {
                    rig.Do("start");
                    Assert.Contains("RRLog: HDRadio---> HDRadioEventHWPoweredOn.Setting Volume=" + volume, rig.Log.Lines);
                }
        }

        [Fact]
        public void CheckTellsADisabledPortAndAMissingTuner()
        {
            // Port -1 fails check with no error screen, port 0 shows the disabled screen, and port
            // 5 has no tuner and shows the not-found screen.
            foreach (var (port, check, screen) in new[] { ("-1", "False", null), ("0", "False", "set to 0(Disabled)"), ("5", "False", "could not be found. Check comport settings.") })
                using (HostRig rig = new HostRig("HDRadio", "radioport " + port))
                {
                    rig.Do("start");
                    Assert.Equal(check, rig.Do("check"));
                    string[] screens = rig.Log.Lines.Where(l => l.StartsWith("ErrScrn")).ToArray();
                    if (screen == null)
                        Assert.Empty(screens);
                    else
                        Assert.Contains(screens, s => s.Contains(screen));
                }
        }

        [Fact]
        public void ActivatingTunesTheSavedFrequencyAndDeactivatingMutesAndSaves()
        {
            using (HostRig rig = new HostRig("HDRadio", "radioport 1", "RadioDebug true"))
            {
                rig.Do("start");
                // Before activation, rtune is answered but tunes nothing, so freq stays 0.
                Assert.Equal("0 rtune;101.1", rig.Do("cmd rtune;101.1"));
                Assert.Equal("0", rig.Do("freq"));
                rig.Do("active 1");
                // With no Radio.ini, activation tunes 8790, the FM band's lower edge.
                Assert.Equal("8790", rig.Do("freq"));
                Assert.Contains("RRLog: HDRadio---> RadioActive: Active = True, .MuteOff", rig.Log.Lines);

                rig.Run("cmd rtune;101.1", "active 0");
                Assert.Contains("RRLog: HDRadio---> RadioActive: Active = false, .MuteOn", rig.Log.Lines);
                // Deactivation mutes and saves. The third field is 0 because no AM frequency was
                // tuned.
                Assert.Equal("10110|10110|0", File.ReadLines(rig.File("Radio.ini")).First());
                rig.Restart();
                rig.Do("active 1");
                // After a restart, activation tunes the 101.1 saved at deactivation.
                Assert.Equal("10110", rig.Do("freq"));
            }
        }

        [Fact]
        public void DirectTuningByNumberCommandAndKeyboard()
        {
            using (HostRig rig = On())
            {
                // "tune" takes the number in the host's units, while rtune takes MHz with a point
                // (101.1) or AM kHz (1010).
                rig.Do("tune 9550");
                Assert.Equal(new[] { "95.5", "FM", "MHz", "True" }, new[] { rig.Do("label frequency"), rig.Do("label fmam"), rig.Do("label mhzkhz"), rig.Do("ind fmam") });
                rig.Do("cmd rtune;1010");
                Assert.Equal(new[] { "1010", "AM", "KHz", "False" }, new[] { rig.Do("label frequency"), rig.Do("label fmam"), rig.Do("label mhzkhz"), rig.Do("ind fmam") });
                rig.Do("cmd rtune;101.1");
                Assert.Equal("10110", rig.Do("freq"));

                // "cmd tune" answers "0 tune", and the number typed on the on-screen keyboard is
                // tuned when enter is pressed in osk.skin.
                Assert.Equal("0 tune", rig.Run("cmd rtune;1010", "cmd tune"));
                rig.Run("osk 98.5", "skin osk.skin", "cmd enter", "skin radio_player.skin");
                Assert.Equal("9850", rig.Do("freq"));
                // Typing ".2" on 101.1 selects HD sub channel 2 and keeps the frequency.
                rig.Run("cmd rtune;101.1", "cmd tune", "osk .2", "skin osk.skin", "cmd enter");
                Assert.Equal("2", rig.Do("label hdsub"));
                Assert.Equal("10110", rig.Do("freq"));

                // The tuner's "98.7 FM" reads the same under a culture with a decimal comma.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    rig.Run("tune 9850", "cmd tuneup");
                    Assert.Equal("9870", rig.Do("freq"));
                }
                finally
                {
                    // Restored in finally, so a failed assert does not leave later tests under
                    // de-DE.
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void FineStepsFollowTheOddTenthGridOrEveryChannelAndWrapAtTheBandEdges()
        {
            using (HostRig rig = On())
            {
                // Fine steps move 0.2 MHz on the odd-tenth grid (98.5 to 98.7). From 98.6, which
                // is off the grid, they land on it (98.7 or 98.5). FM wraps between 107.9 and
                // 87.9, and AM between 1710 and 530. Outside seek mode, freq+, freq-, next and
                // prev act as fine steps.
                foreach (var (from, command, to) in new[]
                {
                    ("9850", "fineup", "9870"), ("9850", "finedown", "9830"), ("9850", "freq+", "9870"), ("9850", "freq-", "9830"),
                    ("9850", "next", "9870"), ("9850", "prev", "9830"), ("9860", "fineup", "9870"), ("9860", "finedown", "9850"),
                    ("10790", "fineup", "8790"), ("8790", "finedown", "10790"), ("1710", "fineup", "530"), ("530", "finedown", "1710"),
                })
                {
                    rig.Run("cmd rtune;" + from, "cmd " + command);
                    // The row is put into both sides, so a failure shows which from and command
                    // gave the wrong frequency.
                    Assert.Equal(from + " " + command + " " + to, from + " " + command + " " + rig.Do("freq"));
                }
                // With allowallfreqs, fine steps move one 0.1 MHz channel: 9850 to 9860 and back.
                rig.Run("set allowallfreqs true", "cmd rtune;9850", "cmd fineup");
                Assert.Equal("9860", rig.Do("freq"));
                rig.Do("cmd finedown");
                Assert.Equal("9850", rig.Do("freq"));
            }
        }

        [Fact]
        public void TuneAndSeekCommandsAndSeekModeTurningStepsIntoSeeks()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.5");
                // Tune steps follow the fine grid (98.5 to 98.7), while seeks skip to the next
                // station, 101.1, or back to 98.5.
                foreach (var (command, to) in new[] { ("tuneup", "9870"), ("tunedown", "9850"), ("seekup", "10110"), ("seekdown", "9850") })
                {
                    rig.Do("cmd " + command);
                    Assert.Equal(command + " " + to, command + " " + rig.Do("freq"));
                }
                // In seek mode the step commands seek instead, so freq+ from 98.5 reaches 101.1
                // and not 98.7.
                rig.Do("cmd seekmode");
                Assert.Equal("True", rig.Do("ind seekmode"));
                foreach (var (command, to) in new[] { ("freq+", "10110"), ("freq-", "9850"), ("next", "10110"), ("prev", "9850") })
                {
                    rig.Do("cmd " + command);
                    Assert.Equal(command + " " + to, command + " " + rig.Do("freq"));
                }
            }
        }

        [Fact]
        public void BandGoesBackToTheLastFrequencyOfTheBand()
        {
            using (HostRig rig = On())
            {
                // 1800 lies above AM's 1710 edge and is still read back by freq. "cmd band" then
                // returns to 1010, the last in-band AM frequency; likewise 11000 above FM falls
                // back to 98.5.
                rig.Run("cmd rtune;1010", "tune 1800");
                Assert.Equal("1800", rig.Do("freq"));
                rig.Do("cmd band");
                Assert.Equal("1010", rig.Do("freq"));
                rig.Run("cmd rtune;98.5", "tune 11000", "cmd band");
                Assert.Equal("9850", rig.Do("freq"));
            }
        }

        [Fact]
        public void ScanSeeksAndSurfStepsPresetsOnTheTimerUntilStopped()
        {
            using (HostRig rig = new HostRig("HDRadio", "radioport 1", "scansecs 1"))
            {
                Presets(rig, "Radio.ini", "9850|9850|1010/9550,News/10570,Rock/");
                rig.Run("start", "active 1", "cmd scan");
                Assert.Equal("True", rig.Do("ind scan"));
                // With scansecs 1, scan seeks at once from 98.5 to 101.1, then the timer moves it
                // on to 105.7.
                Assert.Equal("10110", rig.Do("freq"));
                rig.Until("freq", "10570");
                rig.Do("cmd tuneup");
                // A tune step during a scan leaves the scan running. Only a second "cmd scan" ends
                // it.
                Assert.Equal("True", rig.Do("ind scan"));
                rig.Do("cmd scan");
                Assert.Equal("False", rig.Do("ind scan"));

                rig.Do("cmd surf");
                Assert.Equal("True", rig.Do("ind surf"));
                // Surf starts on the first preset, 95.5, and the timer steps to the next preset,
                // 105.7. A tune step ends surf.
                Assert.Equal("9550", rig.Do("freq"));
                rig.Until("freq", "10570");
                rig.Do("cmd tuneup");
                Assert.Equal("False", rig.Do("ind surf"));
            }
        }

        [Fact]
        public void SearchPresetsLearnsTheStationsIntoTheLocalList()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd searchpresets");
                Assert.Equal("True", rig.Do("ind searchpresets"));
                // Searching switches to the local list at once and ends within 15 seconds.
                Assert.Equal("True", rig.Do("ind local"));
                rig.Until("ind searchpresets", "False", 15);
                Assert.Equal("1. 89.3 - Preset 1 | 2. 95.5 - Preset 2 | 3. 98.5 - Preset 3 | 4. 101.1 - Preset 4 | 5. 105.7 - Preset 5", rig.Do("list").Split(": ")[1]);
                rig.Do("active 0");
                // Deactivation writes RadioLocal.ini as the first line plus the five presets.
                Assert.Equal(6, File.ReadAllLines(rig.File("RadioLocal.ini")).Length);
            }
        }

        [Fact]
        public void PresetsAreAddedEditedMovedDeletedClearedAndKept()
        {
            using (HostRig rig = On())
            {
                foreach (var (channel, rds, name) in new[] { ("98.5", "MIX 98.5", "Mix"), ("101.1", "KHDR", "HD"), ("1010", "", "Talk") })
                {
                    rig.Run("cmd rtune;" + channel, "cmd addpreset");
                    // Adding a preset opens the keyboard with the station's RDS name, which is
                    // empty for AM 1010. The name typed there becomes the preset's name.
                    Assert.Equal("Execute: OSKTEXT;" + rds, rig.Log.Lines.Last());
                    rig.Run("osk " + name, "skin osk.skin", "cmd enter", "skin radio_player.skin");
                }
                Assert.Equal("2: 1. 98.5 - Mix | 2. 101.1 - HD | 3. 1010 - Talk", rig.Do("list"));
                rig.Run("select 0", "cmd editpreset", "osk Mix FM", "skin osk.skin", "cmd enter", "skin radio_player.skin");
                Assert.Equal("2: 1. 98.5 - Mix FM | 2. 101.1 - HD | 3. 1010 - Talk", rig.Do("list"));
                rig.Run("select 2", "cmd movepreset;up");
                Assert.Equal("1: 1. 98.5 - Mix FM | 2. 1010 - Talk | 3. 101.1 - HD", rig.Do("list"));
                rig.Run("select 0", "cmd movepreset;down");
                Assert.Equal("0: 1. 1010 - Talk | 2. 98.5 - Mix FM | 3. 101.1 - HD", rig.Do("list"));

                // With a skin argument, delpreset answers a menu for that skin and deletes only
                // when enter is pressed there, here on the selected 101.1.
                Assert.Equal("3 menu;confirm.skin", rig.Do("cmd delpreset;confirm.skin"));
                rig.Run("select 2", "skin confirm.skin", "cmd enter", "skin radio_player.skin");
                Assert.Equal("0: 1. 1010 - Talk | 2. 98.5 - Mix FM", rig.Do("list"));
                // The file keeps current 1010, last FM 101.1 and last AM 1010, then the presets in
                // their moved order.
                Assert.Equal(new[] { "1010|10110|1010", "1010,Talk", "9850,Mix FM" }, File.ReadAllLines(rig.File("Radio.ini")));
                rig.Restart();
                rig.Run("active 1", "preset 2");
                // Preset numbers count from 1, so after the restart preset 2 is Mix FM.
                Assert.Equal("Mix FM", rig.Do("label station"));

                // Without a skin, delpreset deletes the selected preset at once.
                rig.Run("select 0", "cmd delpreset");
                Assert.Equal("0: 1. 98.5 - Mix FM", rig.Do("list"));
                rig.Do("cmd clearpresets");
                // Clearing answers "-2: " with no presets and leaves only the file's first line.
                Assert.Equal("-2: ", rig.Do("list"));
                Assert.Single(File.ReadAllLines(rig.File("Radio.ini")));
            }
        }

        [Fact]
        public void PresetsAreRecalledByNumberKeyboardStepsAndPresetMode()
        {
            using (HostRig rig = new HostRig("HDRadio", "radioport 1"))
            {
                Presets(rig, "Radio.ini", "9850|9850|1010/9550,News/10110,HD One/1010,Talk/");
                rig.Run("start", "active 1", "preset 2");
                Assert.Equal("10110", rig.Do("freq"));
                string[] labels = { "station", "preset", "radionumber", "tracknumber", "trackname" };
                // Recalling preset 2 fills the station name, the preset and track numbers, and
                // "frequency - name" as the track name.
                Assert.Equal(new[] { "HD One", "2", "2", "2", "101.1 - HD One" }, labels.Select(l => rig.Do("label " + l)));

                rig.Run("cmd preset", "osk 3", "skin osk.skin", "cmd enter", "skin radio_player.skin");
                Assert.Equal("1010", rig.Do("freq"));
                // There are three presets, so presetup from the third (1010) wraps to the first
                // (95.5) and presetdown wraps back. Presetmode keeps the frequency, and then next
                // and prev step through the presets.
                foreach (var (command, to) in new[] { ("presetup", "9550"), ("presetdown", "1010"), ("presetmode", "1010"), ("next", "9550"), ("prev", "1010") })
                {
                    rig.Do("cmd " + command);
                    Assert.Equal(command + " " + to, command + " " + rig.Do("freq"));
                }
                Assert.Equal("True", rig.Do("ind presetmode"));
            }
        }

        [Fact]
        public void LocalSwitchesListsAndNamedListsLoadInLocalMode()
        {
            using (HostRig rig = new HostRig("HDRadio", "radioport 1"))
            {
                Presets(rig, "Radio.ini", "9550|9550|1010/9550,News/");
                Presets(rig, "RadioLocal.ini", "10110|10110|1010/10110,Local HD/");
                Presets(rig, "other.ini", "9850|9850|1010/9850,Other/");
                // Switching to the local list saves Radio.ini first, with 98.5 as current.
                rig.Run("start", "active 1", "cmd rtune;98.5", "cmd local");
                Assert.Equal("9850|9850|1010", File.ReadLines(rig.File("Radio.ini")).First());
                Assert.Equal("-2: 1. 101.1 - Local HD", rig.Do("list"));
                Assert.Equal("True", rig.Do("ind local"));
                rig.Do("cmd local");
                Assert.Equal("-2: 1. 95.5 - News", rig.Do("list"));
                Assert.Equal("False", rig.Do("ind local"));

                // Both commands load the named file as the local list and turn local mode on.
                foreach (string command in new[] { "loadpresets", "loadlist" })
                {
                    rig.Run("cmd local", "cmd " + command + ";" + rig.File("other.ini"));
                    Assert.Equal("0: 1. 98.5 - Other", rig.Do("list"));
                    Assert.Equal("True", rig.Do("ind local"));
                }
                // Leaving the named list keeps the built-in local list; no name loads nothing.
                rig.Do("cmd local");
                // RadioLocal.ini still holds its own preset and not the named file's.
                Assert.Equal("10110,Local HD", File.ReadAllLines(rig.File("RadioLocal.ini"))[1]);
                Assert.Equal("2 loadlist", rig.Do("cmd loadlist"));
            }
        }

        [Fact]
        public void SavePresetKeepsOneFrequencyUnderTheConfigPathForLoadPreset()
        {
            using (HostRig rig = On())
            {
                rig.Run("cmd rtune;101.1", "cmd savepreset;Fav");
                // Savepreset writes only the current frequency to FMPresets/Fav.fm, and loadpreset
                // tunes it back.
                Assert.Equal("10110", File.ReadAllText(rig.File(@"FMPresets\Fav.fm")).Trim());
                rig.Run("cmd rtune;98.5", "cmd loadpreset;Fav");
                Assert.Equal("10110", rig.Do("freq"));
            }
        }

        [Fact]
        public void HDLabelsFollowTheSubChannels()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;101.1");
                Assert.Equal("True", rig.Do("ind hdactive"));
                string[] labels = { "hdsub", "hdsubcount", "hdartist", "hdtitle", "hdtrackname", "hdartist3", "hdtitle2", "hdtrackname3", "hdartist6", "hdsname", "hdlname", "hdsignal", "tagartist", "tagtitle" };
                // Numbered labels read a given sub channel, and hdartist6 is empty past the three
                // channels. The slider is the percent of 65535: 80% gives 52428.
                Assert.Equal(new[] { "1", "3", "Miles Ahead", "So What", "Miles Ahead - So What", "DJ Pulse", "Adagio", "DJ Pulse - Night Drive", "", "KHDR", "Public Radio One", "80%", "Miles Ahead", "So What" },
                    labels.Select(l => rig.Do("label " + l)));
                Assert.Equal("52428", rig.Do("slider hdsignal"));
                rig.Do("cmd hdsub;2");
                Assert.Equal(new[] { "2", "The Strings", "Adagio", "The Strings", "Adagio" }, new[] { "hdsub", "hdartist", "hdtitle", "tagartist", "tagtitle" }.Select(l => rig.Do("label " + l)));
                // Sub channel 4 does not exist, so the request is ignored and sub 2 stays.
                rig.Do("cmd hdsub;4");
                Assert.Equal("2", rig.Do("label hdsub"));
            }
        }

        [Fact]
        public void RDSLabelsFollowTheStationAndClearWhenRDSOrHDDrops()
        {
            using (HostRig rig = On())
            {
                rig.Do("cmd rtune;98.5");
                string[] labels = { "rdsname", "rdstext", "rdsptystring", "rsignal", "tagartist", "tagtitle" };
                Assert.Equal(new[] { "MIX 98.5", "Blue Sky - The Daytrippers", "Top 40", "90%", "MIX 98.5", "Blue Sky - The Daytrippers" }, labels.Select(l => rig.Do("label " + l)));
                // 90% of 65535 is 58981.5, read back as 58981.
                Assert.Equal("58981", rig.Do("slider rsignal"));
                rig.Do("cmd rtune;99.1");
                // 99.1 has no station, so the RDS labels clear and the signal drops to 10%.
                Assert.Equal(new[] { "", "", "10%" }, new[] { "rdsname", "rdstext", "rsignal" }.Select(l => rig.Do("label " + l)));
                rig.Run("cmd rtune;101.1", "cmd rtune;99.1");
                // Leaving HD 101.1 for 99.1 clears hdactive and the HD labels.
                Assert.Equal(new[] { "False", "", "", "" }, new[] { rig.Do("ind hdactive"), rig.Do("label hdartist1"), rig.Do("label hdsname"), rig.Do("label hdlname") });
            }
        }

        [Fact]
        public void RadioMuteSetsClearsAndTogglesAndMonoIsTaken()
        {
            using (HostRig rig = On("RadioDebug true"))
            {
                // "on"/"true" mute, "off"/"false" unmute, and no argument toggles; each logs the
                // new state.
                foreach (var (command, muted) in new[] { ("radiomute;on", "True"), ("radiomute;off", "False"), ("radiomute", "True"), ("radiomute;false", "False"), ("radiomute;true", "True") })
                {
                    rig.Do("cmd " + command);
                    Assert.Equal("RRLog: HDRadio---> RadioMuteSet=" + muted, rig.Log.Lines.Last());
                }
                Assert.Equal("2 mono", rig.Do("cmd mono"));
            }
        }

        [Fact]
        public void ArtworkIsTheFrequencysPictureElseTheRadiosPreferringPngInFastMode()
        {
            using (HostRig rig = On())
            {
                // The art path ends in "/", the folder the RadioArt pictures are looked up under.
                rig.Run("set rrartpath " + rig.Folder + "/", "cmd rtune;101.1");
                Assert.Equal("", rig.Do("art"));
                File.WriteAllText(rig.File(@"RadioArt\radio.gif"), "");
                // With no picture for 101.1, the radio's own radio.gif is used.
                Assert.Equal(rig.File(@"RadioArt\radio.gif"), rig.Do("art"));
                File.WriteAllText(rig.File(@"RadioArt\10110.gif"), "");
                File.WriteAllText(rig.File(@"RadioArt\10110.png"), "");
                // The frequency's own picture wins, and gif is chosen over png until fastmode -1
                // makes "ind radioart" give the png.
                Assert.Equal(rig.File(@"RadioArt\10110.gif"), rig.Do("art"));
                rig.Do("set fastmode -1");
                Assert.Equal(rig.File(@"RadioArt\10110.png"), rig.Do("ind radioart"));
                rig.Do("cmd rtune;98.5");
                Assert.Equal(rig.File(@"RadioArt\radio.gif"), rig.Do("art"));
            }
        }

        [Fact]
        public void CapturedAudioReachesTheOutputDoubledAndFollowsActivation()
        {
            using (HostRig rig = new HostRig("HDRadio", "radioport 1", "hdradiotype mp3car", "uselineinplugin false"))
            {
                // Samples with no zero byte, so the output's silence can be told apart.
                byte[] input = Enumerable.Range(0, 44100 * 8).Select(i => (byte)(i % 251 + 1)).ToArray();
                File.WriteAllBytes(rig.File("in.pcm"), input);
                Environment.SetEnvironmentVariable("MJSGAUDIO_IN", rig.File("in.pcm"));
                Environment.SetEnvironmentVariable("MJSGAUDIO_OUT", rig.File("out.pcm"));
                try
                {
                    Func<byte[]> played = () => File.Exists(rig.File("out.pcm")) ? File.ReadAllBytes(rig.File("out.pcm")).Where(b => b != 0).ToArray() : new byte[0];
                    rig.Do("start");
                    // Audio reaches the output after start, before any activation.
                    EventLog.Until(() => played().Length >= 4000);
                    rig.Do("active 1");
                    rig.Do("active 0");
                    long length = new FileInfo(rig.File("out.pcm")).Length;
                    // Waiting for the file to grow makes sure output after the deactivation has
                    // begun.
                    EventLog.Until(() => new FileInfo(rig.File("out.pcm")).Length >= length + 2);
                    int paused = played().Length;
                    length = new FileInfo(rig.File("out.pcm")).Length;
                    EventLog.Until(() => new FileInfo(rig.File("out.pcm")).Length >= length + 3);
                    // While inactive the file keeps growing with zero bytes only, so the nonzero
                    // count stays the same.
                    Assert.Equal(paused, played().Length);
                    rig.Do("active 1");
                    EventLog.Until(() => played().Length > paused + 4000);
                    rig.Do("stop");
                    length = new FileInfo(rig.File("out.pcm")).Length;

                    byte[] output = played();
                    Assert.True(output.Length % 4 == 0 && output.Length / 2 <= input.Length);
                    // Each 2-byte input sample appears twice in a row. Output bytes i and i+1
                    // match input bytes i/2 and i/2+1: for i = 4, input bytes 2 and 3. Because the
                    // played bytes index the input with no gap, the pause skipped no input.
                    for (int i = 0; i < output.Length; i += 4)
                        Assert.True(output[i] == input[i / 2] && output[i + 1] == input[i / 2 + 1] && output[i + 2] == output[i] && output[i + 3] == output[i + 1], "sample at " + i);
                    System.Threading.Thread.Sleep(300);
                    // Nothing is written after stop.
                    Assert.Equal(length, new FileInfo(rig.File("out.pcm")).Length);
                }
                finally
                {
                    // Cleared in finally so later tests do not get these files.
                    Environment.SetEnvironmentVariable("MJSGAUDIO_IN", null);
                    Environment.SetEnvironmentVariable("MJSGAUDIO_OUT", null);
                }
            }
        }
    }
}
