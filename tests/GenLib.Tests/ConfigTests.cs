/*
 * Checks the settings store against files in the program folder: saving, loading, falling back to
 * the last working copy, migrating the old XML form, and looking up waste streams. Config.Vars is
 * static and the files are shared, so the assembly attribute turns off parallel test runs, and
 * each test object deletes the four settings files both before and after its test.
 */
using System.IO;
using System.Linq;
using GenLib;
using GenLib.Configuration;
using GenLib.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GenLib.Tests
{
    public class ConfigTests : System.IDisposable
    {
        /// <summary>
        /// These are the JSON and legacy XML settings files, each with a last-working copy.
        /// </summary>
        static readonly string[] Files = { "config.V2.json", "config_Last_Working.v2.json", "config.xml.txt", "config_Last_Working.xml.txt" };

        /// <summary>
        /// The constructor calls Dispose so every test starts with none of these files on disk.
        /// </summary>
        public ConfigTests() { Dispose(); }

        public void Dispose()
        {
            foreach (var f in Files) File.Delete(General.CodePath + f);
        }

        [Fact]
        public void SavedSettingsLoadBackAndDamagedFileFallsBackToLastWorking()
        {
            Assert.False(Config.LoadConfig()); // nothing on disk: defaults, reported as not loaded
            Config.Vars.MTDataShellAddress = "127.0.0.1";
            // The last working copy holds one address and the main file another, which shows which
            // file a later load actually read.
            Assert.True(Config.SaveConfigAsLastWorking());
            Config.Vars.MTDataShellAddress = "127.0.0.2";
            Assert.True(Config.SaveConfig());

            Assert.True(Config.LoadConfig());
            Assert.Equal("127.0.0.2", Config.Vars.MTDataShellAddress);

            File.WriteAllText(General.CodePath + "config.V2.json", "{ damaged");
            // A damaged main file still loads as true, with the values taken from the last working
            // copy.
            Assert.True(Config.LoadConfig());
            Assert.Equal("127.0.0.1", Config.Vars.MTDataShellAddress);
        }

        [Fact]
        public void LegacyXmlIsMigratedToV2WithWasteStreams()
        {
            // Each legacy entry is a code and value pair; arm lift sensor values are semicolon
            // lists whose first field becomes the waste type of a stream.
            File.WriteAllText(General.CodePath + "config.xml.txt",
                "<dsConfig>" +
                "<config><code>Arm_Lift_Sensor_1</code><value>Glass;COM2;;Switch</value></config>" +
                "<config><code>Arm_Lift_Sensor_2</code><value>Paper;COM3;;Switch</value></config>" +
                "<config><code>MTDataShellAddress</code><value>127.0.0.9</value></config>" +
                "</dsConfig>");

            Assert.True(Config.LoadConfig());

            Assert.Equal("127.0.0.9", Config.Vars.MTDataShellAddress);
            Assert.Equal(WasteTypeDetector.ArmLift, Config.Vars.WasteTypeDetector);
            Assert.Equal(new[] { "Glass", "Paper" }, Config.Vars.WasteStreams.Select(s => s.WasteType));
            // Loading the legacy file also writes the V2 JSON file.
            Assert.True(File.Exists(General.CodePath + "config.V2.json"));
        }

        [Fact]
        public void WasteStreamLookupsFallBackToTheFirstStream()
        {
            var bundle = new ConfigBundleV2();
            Assert.Null(bundle.GetWasteStream("Glass"));
            bundle.WasteStreams.Add(new WasteStream { Index = 0, WasteType = "General" });
            bundle.WasteStreams.Add(new WasteStream { Index = 1, WasteType = "Glass", HasRfidReader = true, RfidReaderIndex = 2, HasScale = true });

            // Lookup by name ignores case, and an unknown name or antenna falls back to the first
            // stream; the weight lookup returns only a stream with HasScale set, and null when
            // there is none.
            Assert.Equal(1, bundle.GetWasteStream("glass").Index);
            Assert.Equal(0, bundle.GetWasteStream("Paper").Index);
            Assert.Equal(1, bundle.GetWasteStreamByRfidAntenna(2).Index);
            Assert.Equal(0, bundle.GetWasteStreamByRfidAntenna(5).Index);
            Assert.Equal(1, bundle.GetWasteStreamExpectingWeight().Index);
            bundle.WasteStreams[1].HasScale = false;
            Assert.Null(bundle.GetWasteStreamExpectingWeight());
        }
    }
}
