using System;
using System.Diagnostics;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using Xunit;

namespace Autodesk.AutoCADApps.AppManagerPlugin.Tests
{
    // One class: the tests share the host's product key, so they must not run in parallel.
    public class AppManagerCommandTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs before any test touches the registry, so this process and every host it starts use
        /// the same registry file.
        /// </summary>
        static AppManagerCommandTests()
        {
            // a Mono registry of the tests' own, which the host inherits
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AppManagerCommand.Tests.registry"));
        }

        // Sets the ProductID (none for null), starts the host with the plug-in from pluginFolder,
        // types APPMANAGER and returns all that was printed, the launched AppManager's included.
        static string RunAppManager(string productId, string pluginFolder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HostApplicationServices.Current.MachineRegistryProductRootKey))
            {
                if (null == productId)
                {
                    // Passing false allows the value to be absent already, for example on the
                    // first run.
                    key.DeleteValue("ProductID", false);
                }
                else
                {
                    key.SetValue("ProductID", productId);
                }
            }

            // Both paths are quoted so folders containing spaces reach the host as one argument
            // each.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "acad.exe") + "\" \"" + Path.Combine(pluginFolder, "AppManagerCommand.dll") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // The test that expects "/L 1031" relies on this German locale.
            start.EnvironmentVariables["LANG"] = "de_DE.UTF-8";
            using (Process host = Process.Start(start))
            {
                host.StandardInput.WriteLine("APPMANAGER");
                // Closing input makes the host's ReadLine return null, so it runs Terminate and
                // exits. Without it, ReadToEnd would wait forever.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();

                Assert.Equal(0, host.ExitCode);
                // Fails if the plug-in never registered APPMANAGER.
                Assert.DoesNotContain("Unknown command", output);
                return output;
            }
        } // RunAppManager

        [Fact]
        public void AppManagerLaunchesAppManagerWithProductLanguageAndVersion()
        {
            string version = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.ToString(2);

            // The trailing NewLine makes sure nothing follows the version on that line.
            Assert.Contains("AppManager: AutoCAD MEP /L 1031 /V " + version + Environment.NewLine, RunAppManager("7106", Bin));
        }

        [Theory]
        [InlineData(null)]    // no ProductID
        [InlineData("7101")]  // naked AutoCAD, not "AutoCAD AutoCAD"
        public void AppManagerNamesPlainAutoCAD(string productId)
        {
            Assert.Contains("AppManager: AutoCAD /L ", RunAppManager(productId, Bin));
        }

        [Fact]
        public void AppManagerLaunchesNothingWithoutAppManagerExe()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AppManagerCommand.Tests.plugin");
            Directory.CreateDirectory(folder);
            // Overwriting keeps reruns working. The folder holds the plug-in alone, with no
            // AppManager.exe beside it.
            File.Copy(Path.Combine(Bin, "AppManagerCommand.dll"), Path.Combine(folder, "AppManagerCommand.dll"), true);

            Assert.DoesNotContain("AppManager:", RunAppManager("7106", folder));
        }
    } // AppManagerCommandTests
}
