/*
 * Exercises the module loader end to end: each test writes an XML configuration of modules and
 * wires into a fresh temporary directory, builds a ModuleLoader from it, and checks what the
 * loaded modules do or how the loader refuses bad input. WriteConfiguration and NewDirectory are
 * internal so the other test classes build their configurations the same way. Tests that need a
 * module they control use ProbeModule through the Probe template. The last test checks the hex
 * helpers of StringConverter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;
using Xunit;

namespace NorveTia.Tests {
  public class ModuleLibraryTests {
    /// <summary>
    /// Template for ProbeModule with one property of each configurable kind (string, int, bool,
    /// Encoding); string.Format fills {0} with the nickname, and the doubled quotes of the verbatim
    /// string become single quotes in the XML.
    /// </summary>
    private const string Probe = @"<Module assembly=""Tests"" type=""NorveTia.Tests.ProbeModule"" nickname=""{0}""><Configuration><Property name=""Text"" value=""hello""/><Property name=""Number"" value=""42""/><Property name=""Flag"" value=""True""/><Property name=""TextEncoding"" value=""utf-8""/></Configuration></Module>";

    /// <summary>
    /// Wraps the module and wire fragments in the ModuleLoaderConfiguration root, overwrites
    /// configuration.xml in the given directory and returns its full path; empty fragments give
    /// empty Modules or Wires elements.
    /// </summary>
    internal static string WriteConfiguration(string directory, string modules, string wires) {
      string file = Path.Combine(directory, "configuration.xml");
      File.WriteAllText(file, "<ModuleLoaderConfiguration><Modules>" + modules + "</Modules><Wires>" + wires + "</Wires></ModuleLoaderConfiguration>");
      return file;
    }

    /// <summary>
    /// A directory named by a new GUID, so no two tests share files; nothing here deletes it.
    /// </summary>
    internal static string NewDirectory() {
      string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(directory);
      return directory;
    }

    [Fact]
    public void ConfigurationFileCopiesReaderLinesIntoWriterFileAndDisposeStopsModules() {
      string directory = NewDirectory();
      string input = Path.Combine(directory, "input.txt");
      string output = Path.Combine(directory, "output.txt");
      File.WriteAllLines(input, new[] { "alpha", "beta", "gamma" });
      // Reader sends each line of input.txt on Output, 10 ms apart, and reads the file only once;
      // the wire carries the lines to Writer's Input, which appends to output.txt, absent at first
      // in the new directory.
      string configuration = WriteConfiguration(directory,
        "<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.FileTextWriter\" nickname=\"Writer\"><Configuration><Property name=\"FileName\" value=\"" + output + "\"/><Property name=\"AppendWhenExisting\" value=\"true\"/></Configuration></Module>" +
        "<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.FileTextReader\" nickname=\"Reader\"><Configuration><Property name=\"FileName\" value=\"" + input + "\"/><Property name=\"Repetitive\" value=\"false\"/><Property name=\"LineReadDelay\" value=\"10\"/></Configuration></Module>",
        "<Wire sourceModuleNickname=\"Reader\" sourceConnectionPoint=\"Output\" targetModuleNickname=\"Writer\" targetConnectionPoint=\"Input\"/>");

      ModuleLoader loader = new ModuleLoader(configuration);
      // Kept so its wires can still be checked after the loader is disposed.
      ModuleBase writer = loader.FindModule("Writer");
      // Three lines at 10 ms each take about 30 ms; the 500 ms pause leaves room for start-up.
      System.Threading.Thread.Sleep(500);
      loader.Dispose();

      Assert.Equal(new[] { "alpha", "beta", "gamma" }, File.ReadAllLines(output));
      Assert.Null(loader.FindModule("Reader"));
      Assert.Empty(writer.GetWiresInputConnectionPoints());
      File.Delete(output); // the writer closed its file
    }

    [Fact]
    public void HostWithoutConfigurationPrintsItsUsage() {
      System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelsaRexHostConsoleApplication.exe"));
      start.UseShellExecute = false;
      start.RedirectStandardInput = true;
      start.RedirectStandardOutput = true;
      using (System.Diagnostics.Process host = System.Diagnostics.Process.Start(start)) {
        host.StandardInput.WriteLine();
        // Output is read to the end before WaitForExit, so a full redirected pipe cannot block the
        // host while the test waits.
        string output = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(20000));
        Assert.Contains("usage: PelsaRexHostConsoleApplication <configuration file>", output);
      }
    }

    [Fact]
    public void PulseGeneratorSendsPulsesEveryPulseFrequency() {
      // Taken before the loader exists, so the time of the third pulse includes start-up.
      DateTime start = DateTime.Now;
      ModuleLoader loader = new ModuleLoader(WriteConfiguration(NewDirectory(),
        string.Format(Probe, "Probe") +
        "<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.PulseGenerator\" nickname=\"Pulse\"><Configuration><Property name=\"PulseFrequency\" value=\"50\"/></Configuration></Module>",
        "<Wire sourceModuleNickname=\"Pulse\" sourceConnectionPoint=\"Output\" targetModuleNickname=\"Probe\" targetConnectionPoint=\"InputCommand\"/>"));
      // WaitFor returns once three commands arrive or after five seconds, possibly with more or
      // fewer than three.
      List<ConnectionPointTypeModuleCommand> pulses = ((ProbeModule)loader.FindModule("Probe")).WaitFor<ConnectionPointTypeModuleCommand>(3);
      loader.Dispose();

      // Checked before pulses[2] is used, since a timeout can return fewer items.
      Assert.True(pulses.Count >= 3);
      Assert.All(pulses, pulse => Assert.Equal(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse, pulse.CommandType));
      // The test expects the first pulse one period after start, so the third comes near 3 × 50 =
      // 150 ms; 140 leaves 10 ms of slack.
      Assert.True(pulses[2].TimeStamp - start >= TimeSpan.FromMilliseconds(140));
    }

    [Fact]
    public void ConfigureSetsEveryConfigurableParameterByItsType() {
      ModuleLoader loader = new ModuleLoader(WriteConfiguration(NewDirectory(), "", ""));
      // The loader converts each Property string to the property's type: "42" to int, "True" to
      // bool, "utf-8" to an Encoding, compared by WebName rather than by instance.
      ProbeModule probe = (ProbeModule)loader.CreateModule(string.Format(Probe, "Probe"), false);

      Assert.Equal("Probe", probe.Name);
      Assert.Equal("hello", probe.Text);
      Assert.Equal(42, probe.Number);
      Assert.True(probe.Flag);
      Assert.Equal(Encoding.UTF8.WebName, probe.TextEncoding.WebName);
    }

    [Fact]
    public void DynamicWireCreatesATypedOutputPerTargetAndRemovesItWithTheWire() {
      ModuleLoader loader = new ModuleLoader(WriteConfiguration(NewDirectory(), string.Format(Probe, "Source") + string.Format(Probe, "Target"), ""));
      ProbeModule source = (ProbeModule)loader.FindModule("Source");
      ProbeModule target = (ProbeModule)loader.FindModule("Target");

      // A source connection point starting with '?' names a connection point type, not an existing
      // output; the source gets a dynamic output of that type for this target, which ProbeModule
      // records under the target's nickname.
      Wire wire = loader.CreateWire("<Wire sourceModuleNickname=\"Source\" sourceConnectionPoint=\"?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString\" targetModuleNickname=\"Target\" targetConnectionPoint=\"InputString\"/>");
      source.DynamicOutputs["Target"].Send(new ConnectionPointTypeString { Buffer = "dynamic" }, source);

      Assert.Equal(typeof(ConnectionPointTypeString), source.DynamicOutputs["Target"].Type);
      Assert.Equal("dynamic", target.WaitFor<ConnectionPointTypeString>(1)[0].Buffer);
      // Destroying the wire removes that output, whose name is the target nickname, '?' and the
      // type name, as the lookup below shows.
      loader.DestroyWire(wire);
      Assert.Empty(source.DynamicOutputs);
      Assert.Throws<KeyNotFoundException>(() => source.GetDynamicOutputConnectionPoint("Target?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString"));
    }

    [Fact]
    public void LoaderRefusesUnknownAssemblyUnknownTypeMismatchedWireAndMissingProperty() {
      ModuleLoader loader = new ModuleLoader(WriteConfiguration(NewDirectory(), string.Format(Probe, "Probe"), ""));

      // Each refusal comes from a different stage: the assembly is missing, the type is missing
      // from a found assembly, and PulseGenerator's empty configuration lacks PulseFrequency.
      Assert.Throws<FileNotFoundException>(() => loader.CreateModule("<Module assembly=\"NoSuchAssembly\" type=\"X\" nickname=\"A\"/>", false));
      Assert.Throws<TypeLoadException>(() => loader.CreateModule("<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.NoSuchModule\" nickname=\"B\"/>", false));
      Assert.Throws<KeyNotFoundException>(() => loader.CreateModule("<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.PulseGenerator\" nickname=\"C\"><Configuration/></Module>", false));
      // OutputString carries strings while InputCommand takes module commands, so the wire is
      // refused even though both ends are the same module.
      ArgumentException mismatch = Assert.Throws<ArgumentException>(() => loader.CreateWire("<Wire sourceModuleNickname=\"Probe\" sourceConnectionPoint=\"OutputString\" targetModuleNickname=\"Probe\" targetConnectionPoint=\"InputCommand\"/>"));
      Assert.Contains("incompatible type", mismatch.Message);
      Assert.Null(loader.FindModule("C"));
    }

    [Fact]
    public void StringConverterRoundTripsBytesThroughHex() {
      string ascii = "\x68\x03\x03\x68\x53\xFE\x50\x16";

      // Ascii2Hex writes two lowercase hex digits per character; Hex2ByteArray turns each pair
      // back into one byte.
      string hex = StringConverter.Ascii2Hex(ascii);
      byte[] bytes = StringConverter.Hex2ByteArray(hex);

      Assert.Equal("68030368" + "53fe5016", hex);
      // ByteArray2Hex over the whole array gives back the original characters, including those
      // above 0x7F.
      Assert.Equal(ascii, StringConverter.ByteArray2Hex(bytes, 0, bytes.Length));
      Assert.Equal(0xFE, StringConverter.Hex2Byte("FE"));
      // HexDigit2String takes one hex digit value and gives an uppercase character; 0x10 is past
      // 0xF and yields null.
      Assert.Equal("B", StringConverter.HexDigit2String(0xB));
      Assert.Null(StringConverter.HexDigit2String(0x10));
    }
  }
}
