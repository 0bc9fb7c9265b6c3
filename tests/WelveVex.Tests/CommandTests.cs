/*
 * Runs console commands in process through HookingInstance.CurrentInstance.Commander. Each command
 * is checked twice: by the boolean it returns, true for success and false for failure, and by the
 * text it writes to the console trace source. Every call goes through Execute, which initializes
 * the instance and adds the localizers again before running the command line, so each command sees
 * the settings as they are freshly loaded. State left by one command, such as an install or a
 * switch value, carries over to the next call. The order of calls inside a test therefore matters,
 * and changed settings are put back in a finally block.
 */
using System.Linq;
using WelveVex.HookingLibrary;
using Xunit;

namespace WelveVex.Tests
{
    /// <summary>
    /// The commands as the console runs them: after Initialize(), with the localizers added.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Each name must appear in the HELP listing followed by a space. Without the space,
        /// "Install" would also match inside "InstallLib", so the space makes each name count only
        /// on its own.
        /// </summary>
        private static readonly string[] CommandNames = { "HELP", "Install", "UnInstall", "InstallLib", "InstallModules", "Modules", "Parnian", "Switch", "Trace", "Diagnostics", "Activate", "CheckLicense" };

        private static bool Execute(string cmdline, out string said)
        {
            HookingInstance.CurrentInstance.Initialize();
            Hosted.AddLocalizers();
            // The text is read inside the using block, while the capture on
            // Utils.ConsoleTraceSource is still attached.
            using (Captured talk = new Captured(Utils.ConsoleTraceSource))
            {
                bool result = HookingInstance.CurrentInstance.Commander.Execute(cmdline);
                said = talk.Text;
                return result;
            }
        }

        [Fact]
        public void Help_lists_every_command_and_shows_the_help_of_one()
        {
            string said;
            Assert.True(Execute("HELP /quiet", out said));
            Assert.All(CommandNames, name => Assert.Contains(name + " ", said));
            // Command names match without regard to case: "help parnian", "parnian" and "PARNIAN
            // stop" all reach the Parnian command.
            Assert.True(Execute("help parnian", out said));
            Assert.Contains("check|repair|start|stop", said);
            Assert.False(Execute("help nothing", out said));
        }

        [Fact]
        public void Install_makes_Parnian_ready_and_UnInstall_takes_it_away()
        {
            string said;
            Assert.True(Execute("Install /quiet", out said));
            Assert.True(Execute("parnian", out said));
            Assert.True(Execute("PARNIAN stop", out said));
            // After stop, check reports failure, and repair then succeeds on the stopped service.
            Assert.False(Execute("parnian check", out said));
            Assert.True(Execute("Parnian repair", out said));
            Assert.True(Execute("UnInstall", out said));
            Assert.False(Execute("Parnian", out said));
            Assert.False(Execute("Parnian start", out said));
            Assert.False(Execute("Parnian restart", out said));
            // InstallLib alone does not make the bare Parnian command succeed. It succeeds only
            // after InstallModules and Parnian start.
            Assert.True(Execute("InstallLib", out said));
            Assert.False(Execute("Parnian", out said));
            Assert.True(Execute("InstallModules", out said));
            Assert.True(Execute("Parnian start", out said));
            Assert.True(Execute("Parnian", out said));
            Assert.True(Execute("UnInstall", out said));
        }

        [Fact]
        public void Modules_and_Diagnostics_report_the_localizers()
        {
            string said;
            Assert.True(Execute("Modules", out said));
            Assert.Contains("12  SharePoint", said);
            Assert.Contains("13  ProjectServer", said);
            Assert.True(Execute("Diagnostics", out said));
            Assert.Contains("Parnian: ", said);
            Assert.Contains("DateFormatInfoOverride = ", said);
            Assert.Contains("Local trace: ", said);
            Assert.Contains("SharePoint", said);
        }

        [Fact]
        public void Switch_and_Trace_settings_survive_a_new_Initialize()
        {
            string said;
            try
            {
                Assert.True(Execute("Switch DateFormatInfoOverride 2", out said));
                Assert.True(Execute("Trace Global on", out said));
                Assert.True(Execute("Switch SingleDomain true", out said));
                HookingInstance.CurrentInstance.Initialize();
                HookingSettings settings = HookingInstance.CurrentInstance.HookingConfig.Settings;
                Assert.Equal("2", settings.DateFormatInfoOverride);
                Assert.True(settings.GlobalTrace && Utils.GlobalTrace && settings.SingleDomain);
                // Each of these makes the command fail: a value that is not a boolean, an unknown
                // switch name, an unknown trace name and an unknown trace level.
                Assert.False(Execute("Switch SingleDomain maybe", out said));
                Assert.False(Execute("Switch Unknown 1", out said));
                Assert.False(Execute("Trace Everything on", out said));
                Assert.False(Execute("Trace Local loud", out said));
            }
            finally
            {
                Execute("Switch DateFormatInfoOverride 0", out said);
                Execute("Switch SingleDomain false", out said);
                Execute("Trace Global off", out said);
            }
            // Confirms that the restore in the finally block also turned global tracing off in
            // Utils.
            Assert.False(Utils.GlobalTrace);
        }

        [Fact]
        public void The_licence_server_refuses_activation_and_licence()
        {
            string said;
            Assert.False(Execute("Activate", out said));
            Assert.Contains("key is needed", said);
            Assert.False(Execute("Activate AAAA-BBBB-CCCC", out said));
            Assert.Contains("refused", said);
            Assert.False(Execute("CheckLicense", out said));
            Assert.Contains("not licensed", said);
        }

        [Fact]
        public void Unknown_commands_fail_and_switches_are_not_commands()
        {
            string said;
            Assert.False(Execute("Frobnicate /quiet", out said));
            Assert.Contains("Unknown command 'Frobnicate'", said);
            Assert.Contains("HELP", said);
            // A line made only of switches runs no command, succeeds and writes nothing.
            Assert.True(Execute("/quiet /win", out said));
            Assert.Equal("", said);
        }
    }
}
