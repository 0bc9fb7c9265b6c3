/*
 * Checks the console front ends from outside. Hosted.Run starts the console program with a command
 * line and returns its exit code and output. The Main window is driven through InvokeHelper, which
 * reaches its private fields and methods by name. HTMLResourceHelper is checked by extracting this
 * assembly's embedded files into a temporary folder. Renaming outputBox, commandBox, runButton or
 * OnClick in the window breaks these tests, since those names are given only as strings.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BlueRider.Sharepoint;
using WelveVex.HookingLibrary;
using WelveVex.Localization.Console;
using Xunit;

namespace WelveVex.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void The_program_runs_one_command_and_exits_with_its_result()
        {
            string output;
            // Exit code 0 follows a successful command and 1 a failed one. With /quiet the program
            // does not end with the "Press any key" prompt, while the plain modules run does.
            Assert.Equal(0, Hosted.Run("WelveVexLocalizationConsole.exe", "help /quiet", out output));
            Assert.Contains("CheckLicense", output);
            Assert.DoesNotContain("Press any key", output);

            Assert.Equal(1, Hosted.Run("WelveVexLocalizationConsole.exe", "nothing /quiet", out output));
            Assert.Contains("Unknown command 'nothing'", output);

            Assert.Equal(0, Hosted.Run("WelveVexLocalizationConsole.exe", "modules", out output));
            Assert.Contains("12  SharePoint", output);
            Assert.Contains("Press any key to continue", output);
        }

        [Fact]
        public void The_window_runs_a_command_and_shows_what_it_tells()
        {
            Hosted.AddLocalizers();
            using (Main window = new Main())
            {
                try
                {
                    TextBox output = (TextBox)new InvokeHelper(window).GetField("outputBox");
                    // A blank command succeeds and leaves the output box empty.
                    Assert.True(window.ExecuteCommand("  "));
                    Assert.Equal("", output.Text);
                    Assert.True(window.ExecuteCommand("/win modules "));
                    Assert.Contains("13  ProjectServer", output.Text);
                    TextBox command = (TextBox)new InvokeHelper(window).GetField("commandBox");
                    // The command box keeps the command trimmed, so "/win modules " is shown as
                    // "/win modules".
                    Assert.Equal("/win modules", command.Text);
                    command.Text = "trace";
                    // Calling the button's OnClick runs whatever text the command box holds, here
                    // "trace".
                    new InvokeHelper(new InvokeHelper(window).GetField("runButton")).Invoke("OnClick", System.EventArgs.Empty);
                    Assert.Contains("Global trace: ", output.Text);
                }
                finally
                {
                    // The window adds listeners of types nested in Main to the shared
                    // Utils.ConsoleTraceSource. Removing them stops later output from also going
                    // to this disposed window.
                    foreach (TraceListener listener in Utils.ConsoleTraceSource.Listeners.Cast<TraceListener>().Where(l => l.GetType().DeclaringType == typeof(Main)).ToList())
                        Utils.ConsoleTraceSource.Listeners.Remove(listener);
                }
            }
        }

        [Fact]
        public void Embedded_files_are_extracted_into_a_folder_named_after_their_assembly()
        {
            System.Reflection.Assembly assembly = typeof(ConsoleTests).Assembly;
            string root = Path.Combine(Path.GetTempPath(), "WelveVex.Tests.Extract");
            // A folder left by an earlier run is removed so that only this run's files are
            // counted.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            try
            {
                Assert.True(HTMLResourceHelper.ExtractHTMLResources(assembly, null, root));
                string folder = Path.Combine(root, "WelveVex.Tests");
                // The resource WelveVex.Tests.Data.index.htm is written as index.htm in a folder
                // named WelveVex.Tests, and it must be the only file there.
                Assert.Equal(new[] { Path.Combine(folder, "index.htm") }, Directory.GetFiles(folder));
                MemoryStream embedded = new MemoryStream();
                assembly.GetManifestResourceStream("WelveVex.Tests.Data.index.htm").CopyTo(embedded);
                Assert.Equal(embedded.ToArray(), File.ReadAllBytes(Path.Combine(folder, "index.htm")));

                string notAFolder = Path.Combine(root, "file");
                File.WriteAllText(notAFolder, "");
                // Here the target root is an existing file, so extraction throws IOException
                // rather than returning false.
                Assert.Throws<IOException>(() => HTMLResourceHelper.ExtractHTMLResources(assembly, null, notAFolder));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
