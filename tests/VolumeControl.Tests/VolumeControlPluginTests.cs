/*
 * Tests the volume control plugin against a mixer whose state is kept in a key=value temp file,
 * which the VECTIR_MIXER environment variable names. Master volume uses commands 0 to 3 and data
 * ID 0, and wave volume uses commands 100 to 103 and data ID 1, in the order up, down, mute,
 * preset. Settings live in a dictionary that both the get and the save delegates use. Level reads
 * a value back by refreshing one source and taking the single event it raises.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvriNo;
using Xunit;

namespace VolumeControl.Tests
{
    public class VolumeControlPluginTests : IDisposable
    {
        /// <summary>
        /// Static, so the constructor and Dispose name the same file. The process ID keeps
        /// concurrent test processes apart.
        /// </summary>
        static readonly string MixerFile = Path.Combine(Path.GetTempPath(), "vectir-mixer-" + Process.GetCurrentProcess().Id);
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        readonly List<DataSourceEventArgs> events = new List<DataSourceEventArgs>();
        readonly VolumeControlPlugin plugin = new VolumeControlPlugin();

        public VolumeControlPluginTests()
        {
            // Every test starts with the stand-in's device at half volume, unmuted
            Environment.SetEnvironmentVariable("VECTIR_MIXER", MixerFile);
            // The file and the environment variable are set before Initialise so the plugin reads
            // this state.
            File.WriteAllText(MixerFile, "master=50\nmute=0\nwave=50\n");
            plugin.BindGetSettingDelegate(key => settings.TryGetValue(key, out string value) ? value : null);
            // Saves land in the same dictionary the get delegate reads, so the plugin reads back
            // what it saved.
            plugin.BindSaveSettingDelegate((key, value) => { settings[key] = value; return true; });
            plugin.DataSourceEvent += (s, e) => events.Add(e);
            plugin.Initialise();
        }

        public void Dispose()
        {
            plugin.ClosePlugin();
            File.Delete(MixerFile);
        }

        int Level(int dataID)
        {
            // Single requires exactly one event for that ID, so a refresh that publishes twice, or
            // not at all, fails the test.
            events.Clear();
            plugin.RefreshDataSource(dataID);
            return events.Single(e => e.DataID == dataID).IntegerData;
        }

        // The monitor is a WinForms timer: it ticks only while this thread pumps messages
        void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Gives up after one second even if the condition never holds; the following asserts
            // then report the failure.
            while (!done() && watch.ElapsedMilliseconds < 1000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The default step is 4: 50+4 gives 54, and two steps down give 54-8 = 46.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 0)]
        [InlineData(100, 101, 1)]
        public void StepCommandsRaiseAndLowerByTheDefaultStep(int up, int down, int dataID)
        {
            Assert.True(plugin.RunStandardCommand(up));
            Assert.Equal(54, Level(dataID));
            plugin.RunStandardCommand(down);
            plugin.RunStandardCommand(down);
            Assert.Equal(46, Level(dataID));
        }

        [Theory]
        [InlineData(2, 0)]
        [InlineData(102, 1)]
        public void MuteSilencesAndASecondMuteRestores(int mute, int dataID)
        {
            // Mute drops the level to 0; the second mute brings back the 60 set beforehand.
            plugin.SetIntegerData(dataID, 60);
            Assert.True(plugin.RunStandardCommand(mute));
            Assert.Equal(0, Level(dataID));
            plugin.RunStandardCommand(mute);
            Assert.Equal(60, Level(dataID));
        }

        [Theory]
        [InlineData(3, 0, 40)]
        [InlineData(103, 1, 100)]
        public void PresetCommandSetsThePayloadLevel(int command, int dataID, int level)
        {
            // The preset level is taken from the first payload's IntegerData.
            Assert.True(plugin.RunExtendedCommand(command, new List<CommandPayload> { new CommandPayload { IntegerData = level } }));
            Assert.Equal(level, Level(dataID));
        }

        [Fact]
        public void LevelChangedOutsideThePluginReachesTheHostWithinASecond()
        {
            // Waits for the monitor's first publication of both levels, so the events after the
            // clear come only from the file change.
            PumpUntil(() => events.Count >= 2);
            events.Clear();
            File.WriteAllText(MixerFile, "master=70\nwave=25\n");
            PumpUntil(() => events.Count >= 2);
            Assert.Contains(events, e => e.DataID == 0 && e.IntegerData == 70);
            Assert.Contains(events, e => e.DataID == 1 && e.IntegerData == 25);
        }

        [Theory]
        [InlineData(0, 70)]
        [InlineData(1, 25)]
        public void SinkSetsTheLevel(int dataID, int level)
        {
            Assert.True(plugin.SetIntegerData(dataID, level));
            Assert.Equal(level, Level(dataID));
        }

        /// <summary>
        /// The step is still 4 but is clamped: 98+4 stops at 100, and 2-4 stops at 0.
        /// </summary>
        [Theory]
        [InlineData(98, 0, 0, 100)]
        [InlineData(2, 1, 0, 0)]
        [InlineData(98, 100, 1, 100)]
        [InlineData(2, 101, 1, 0)]
        public void StepsStopAtTheEnds(int start, int command, int dataID, int expected)
        {
            plugin.SetIntegerData(dataID, start);
            plugin.RunStandardCommand(command);
            Assert.Equal(expected, Level(dataID));
        }

        [Theory]
        [InlineData(0, 110)]
        [InlineData(0, -5)]
        [InlineData(1, 110)]
        [InlineData(1, -5)]
        public void LevelsOutsideZeroToHundredAreDropped(int dataID, int level)
        {
            // Values below 0 or above 100 are ignored, so the level stays at 30.
            plugin.SetIntegerData(dataID, 30);
            plugin.SetIntegerData(dataID, level);
            Assert.Equal(30, Level(dataID));
        }

        [Theory]
        [InlineData("MasterStepSize", 0, 0)]
        [InlineData("WaveStepSize", 100, 1)]
        public void StepSizeComesFromTheSettings(string key, int up, int dataID)
        {
            // The setting is changed after Initialise and is still used: 50+7 gives 57, so the
            // step size is read when the command runs.
            settings[key] = "7";
            plugin.RunStandardCommand(up);
            Assert.Equal(57, Level(dataID));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void EveryPercentReadsBackFromTheMixerScale(int dataID)
        {
            // Every percent from 0 to 100 must come back unchanged after going through the mixer's
            // scale, so the conversion cannot lose a step by rounding.
            for (int level = 0; level <= 100; level++)
            {
                plugin.SetIntegerData(dataID, level);
                Assert.Equal(level, Level(dataID));
            }
        }

        [Fact]
        public void FullWaveVolumeIsTheTopOfTheScale()
        {
            plugin.SetIntegerData(DataID.WAVE_VOLUME, 100);
            // waveOutGetVolume packs both channels into one uint; the test pins the exact value
            // that full volume writes.
            XPVolumeControl.waveOutGetVolume(IntPtr.Zero, out uint raw);
            Assert.Equal(0xFF00FF00u, raw);
        }

        [Fact]
        public void VistaControlWithoutItsVolumeLibraryStillCloses()
        {
            VistaVolumeControl vista = new VistaVolumeControl();
            // Initialise reports false when the volume library is absent, and Close must still not
            // throw afterwards.
            Assert.False(vista.Initialise(e => { }));
            vista.Close();
        }
    }
}
