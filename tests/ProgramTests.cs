/*
 * Runs the net48 builds of DevList and RegUtils as child mono processes and checks their exit
 * codes and standard output. Each test gets its own temporary directory, which stands in for the
 * machine. DevList reads and rewrites a device list named by USBCLASS_DEVICES. RegUtils reads a
 * file-backed registry under MONO_REGISTRY_PATH, and its installer calls are logged to
 * MSIEXEC_LOG. Executables are located relative to the solution root that Root finds, so the tests
 * must run from a build output inside that tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The installer helpers built for net48, run under mono as the installer runs them.</summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh directory, which
        /// Dispose removes with all its contents.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("norrovia").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        internal static string Root
        {
            get
            {
                string d = AppContext.BaseDirectory;
                // Climbs parent directories from the test binary's folder until one holds
                // NorroVia.sln; the loop has no other stop, so it relies on the tests being built
                // inside the solution tree.
                while (!File.Exists(Path.Combine(d, "NorroVia.sln")))
                    d = Path.GetDirectoryName(d);
                return d;
            }
        }

        static (int code, string output) Mono(string exe, Dictionary<string, string> env, params string[] args)
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(Root, exe));
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            // Entries are set on top of the inherited environment, overriding any variable of the
            // same name.
            foreach (var e in env)
                psi.Environment[e.Key] = e.Value;
            using (Process p = Process.Start(psi))
            {
                // Stdout is read to its end before WaitForExit, so the exit code is taken after
                // all output has arrived; stderr is not returned, so assertions only see stdout.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        (int code, string output) DevList(params string[] args)
        {
            return Mono("DevList/bin/Debug/net48/DevList.exe", new Dictionary<string, string> { { "USBCLASS_DEVICES", Path.Combine(dir, "devices") } }, args);
        }

        [Fact]
        public void DevListReportsTheOldDriversAndRemovesThem()
        {
            // Two lines carry the jungo marker in different case and both are reported, while the
            // libusb line is ignored by check and kept by remove.
            File.WriteAllLines(Path.Combine(dir, "devices"), new[] { "253B 0001 jungo C8 controller", "253B 0002 Jungo C2 controller", "AAAA BBBB libusb old C8" });
            string check = DevList("check").output;
            Assert.Contains("C8 driver found", check);
            Assert.Contains("C2 driver found", check);
            Assert.DoesNotContain("Old C8", check);
            Assert.Contains("Previous usb driver found.", check);

            DevList("remove");
            Assert.Equal(new[] { "AAAA BBBB libusb old C8" }, File.ReadAllLines(Path.Combine(dir, "devices")));
            Assert.Equal("Previous usb driver not found", DevList("check").output.Trim());
            // Arguments are matched case-sensitively, so Remove is rejected with the usage line.
            Assert.Equal("usage: DevList remove|check", DevList("Remove").output.Trim());
        }

        const string Product = "{12345678-ABCD-EF01-2345-6789ABCDEF01}";

        (int code, string output) RegUtils(bool withKey, params string[] args)
        {
            if (withKey)
            {
                // Lays out the key in the directory-per-key, values.xml-per-key form that Mono's
                // registry reads from MONO_REGISTRY_PATH; with withKey false the registry stays
                // empty.
                string key = Path.Combine(dir, "LocalMachine/software/microsoft/windows/currentversion/installer/upgradecodes/0711ba4264b44df469a316e841c20462");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"87654321DCBA10FE32547698BADCFE10\"\ntype=\"string\"/>\n</values>");
            }
            var env = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", dir }, { "MSIEXEC_LOG", Path.Combine(dir, "msiexec.log") } };
            return Mono("RegUtils/bin/Debug/net48/RegUtils.exe", env, args);
        }

        [Fact]
        public void RegUtilsDryRunNamesTheInstalledProduct()
        {
            var r = RegUtils(true, "r", "-dry");
            Assert.Equal(0, r.code);
            // The dry run prints the command instead of starting it; path and arguments are
            // printed back to back and without /passive, unlike the real call checked in the next
            // test.
            Assert.Equal("uninstalling " + Product + "\ndry run: \\msiexec.exe/x " + Product, r.output.Trim());
        }

        [Fact]
        public void RegUtilsUninstallsThroughTheInstaller()
        {
            // Under Mono the system folder is empty, so RegUtils starts /msiexec.exe.
            File.Copy(Path.Combine(Root, "stubs/msiexec/msiexec"), "/msiexec.exe", true);
            try
            {
                var r = RegUtils(true, "r");
                Assert.Equal(0, r.code);
                Assert.EndsWith("Done!", r.output.Trim());
                // The stub writes the arguments it received to MSIEXEC_LOG, which shows that a
                // real run adds /passive.
                Assert.Equal("/x " + Product + " /passive", File.ReadAllText(Path.Combine(dir, "msiexec.log")).Trim());
            }
            finally
            {
                // Removed in finally so that a failed assertion does not leave the stub at the
                // filesystem root.
                File.Delete("/msiexec.exe");
            }
        }

        [Fact]
        public void RegUtilsRefusesAMissingProductAndAWrongEdition()
        {
            var r = RegUtils(false, "R");
            // Without the key, R fails with code 1; an unknown letter gives 255 and the usage line
            // even when the product exists.
            Assert.Equal((1, "Program not found"), (r.code, r.output.Trim()));
            r = RegUtils(true, "x");
            Assert.Equal((255, "usage: RegUtils [r|R|d|D] [-dry]"), (r.code, r.output.Trim()));
        }
    }
}
