using System;
using System.Collections.Generic;
using System.Linq;
using WelveVex.HookingLibrary.Localizers;
using WelveVex.HookingLibrary.ParnianHelpers;
using WelveVex.HookingLibrary.Resources;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// One command of the console: its name, description and help come from Resources/Commands.
    /// </summary>
    public class Command
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Help { get; private set; }
        private readonly Func<string[], bool> execute;

        public Command(string name, string description, string help, Func<string[], bool> execute)
        {
            Name = name;
            Description = description;
            Help = help;
            this.execute = execute;
        }

        public bool Execute(string[] args)
        {
            return execute(args);
        }
    }

    /// <summary>
    /// Runs command lines: words starting with "/" are switches, the first other word is the
    /// command (in any case) and the rest are its arguments. Results are told with Utils.Talk.
    /// </summary>
    public class Commander
    {
        private readonly List<Command> commands;

        public Commander()
        {
            commands = new List<Command>
            {
                new Command(Commands.HELP, Commands.HELP_Description, Commands.HELP_Help, Help),
                new Command(Commands.Install, Commands.Install_Description, Commands.Install_Help, args => Report(Parnian.ConfigureParnian(), "Parnian installed and started, localization module registered.", "Parnian could not be installed.")),
                new Command(Commands.UnInstall, Commands.UnInstall_Description, Commands.UnInstall_Help, UnInstall),
                new Command(Commands.InstallLib, Commands.InstallLib_Description, Commands.InstallLib_Help, args => Report(Parnian.Install(), "Parnian service installed.", "Parnian service could not be installed.")),
                new Command(Commands.InstallModules, Commands.IstallModules_Description, Commands.InstallModules_Help, InstallModules),
                new Command(Commands.Modules, Commands.Modules_Description, Commands.Modules_Help, Modules),
                new Command(Commands.Parnian, Commands.Parnian_Description, Commands.Parnian_Help, ParnianCommand),
                new Command(Commands.Switch, Commands.Switch_Description, Commands.Switch_Help, Switch),
                new Command(Commands.Trace, Commands.Trace_Description, Commands.Trace_Help, TraceCommand),
                new Command(Commands.Diagnostics, Commands.Diagnostics_Description, Commands.Diagnostics_Help, Diagnostics),
                new Command(Commands.Activate, Commands.Activate_Description, Commands.Activate_Help, Activate),
                new Command(Commands.CheckLicense, Commands.CheckLicense_Description, Commands.CheckLicense_Help, CheckLicense),
            };
        }

        private static ParnianHelper Parnian
        {
            get { return HookingInstance.CurrentInstance.ParnianHelper; }
        }

        private static HookingSettings Settings
        {
            get { return HookingInstance.CurrentInstance.HookingConfig.Settings; }
        }

        private static Command Find(IEnumerable<Command> list, string name)
        {
            return list.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the command's success. A line with no command does nothing and succeeds.
        /// </summary>
        public bool Execute(string cmdline)
        {
            string[] words = (cmdline ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Where(w => !w.StartsWith("/")).ToArray();
            if (words.Length == 0)
                return true;
            Command command = Find(commands, words[0]);
            if (command == null)
            {
                Utils.Talk("Unknown command '{0}'. Type HELP for the list of commands.", words[0]);
                return false;
            }
            try
            {
                return command.Execute(words.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                Utils.Talk("{0} failed: {1}", command.Name, ex.Message);
                return false;
            }
        }

        private static bool Report(bool success, string done, string failed)
        {
            Utils.Talk(success ? done : failed);
            return success;
        }

        private bool Help(string[] args)
        {
            if (args.Length > 0)
            {
                Command command = Find(commands, args[0]);
                if (command == null)
                {
                    Utils.Talk("Unknown command '{0}'.", args[0]);
                    return false;
                }
                Utils.Talk("{0}: {1}", command.Name, command.Description);
                Utils.Talk(command.Help);
                return true;
            }
            foreach (Command command in commands)
                Utils.Talk("{0,-15}{1}", command.Name, command.Description);
            return true;
        }

        private static bool UnInstall(string[] args)
        {
            bool stopped = Parnian.Stop();
            return Report(Parnian.Uninstall() && stopped, "Parnian stopped and uninstalled.", "Parnian could not be uninstalled.");
        }

        private static bool InstallModules(string[] args)
        {
            Parnian.Ensure();
            Parnian.ParnianInstance.ModulesManagement.Register(new ParnianEntry());
            return Report(ModuleConfigured(), "Localization module registered with Parnian.", "Localization module could not be registered.");
        }

        private static bool ModuleConfigured()
        {
            return Parnian.IsParnianAvailable() && Parnian.ParnianInstance.ModulesManagement.ConfiguredItems[new ParnianEntry().Name] != null;
        }

        private static bool Modules(string[] args)
        {
            foreach (BaseLocalizer localizer in HookingInstance.CurrentInstance.Localizers)
                Utils.Talk("{0,-4}{1,-20}{2}", localizer.ID, localizer.Name, localizer.Targets);
            Utils.Talk("Localization module {0} in Parnian.", ModuleConfigured() ? "is configured" : "is not configured");
            return true;
        }

        private static bool ParnianCommand(string[] args)
        {
            string action = args.Length > 0 ? args[0].ToLowerInvariant() : "check";
            switch (action)
            {
                case "check":
                    return Report(Parnian.CheckParnian(false), "Parnian is installed, running and configured.", "Parnian is not ready. Use 'Parnian repair' or 'Install'.");
                case "repair":
                    return Report(Parnian.CheckParnian(true), "Parnian is installed, running and configured.", "Parnian could not be repaired.");
                case "start":
                    return Report(Parnian.Start(), "Parnian service started.", "Parnian service could not be started.");
                case "stop":
                    return Report(Parnian.Stop(), "Parnian service stopped.", "Parnian service could not be stopped.");
            }
            Utils.Talk("Unknown action '{0}'. {1}", args[0], Commands.Parnian_Help);
            return false;
        }

        private static void TalkSettings()
        {
            Utils.Talk("SingleDomain = {0}", Settings.SingleDomain);
            Utils.Talk("DateFormatInfoOverride = {0}", Settings.DateFormatInfoOverride);
        }

        private static bool Switch(string[] args)
        {
            if (args.Length == 0)
            {
                TalkSettings();
                return true;
            }
            bool singleDomain;
            if (args.Length == 2 && args[0].Equals("SingleDomain", StringComparison.OrdinalIgnoreCase) && bool.TryParse(args[1], out singleDomain))
                Settings.SingleDomain = singleDomain;
            else if (args.Length == 2 && args[0].Equals("DateFormatInfoOverride", StringComparison.OrdinalIgnoreCase))
                Settings.DateFormatInfoOverride = args[1];
            else
            {
                Utils.Talk(Commands.Switch_Help);
                return false;
            }
            HookingInstance.CurrentInstance.HookingConfig.Save();
            TalkSettings();
            return true;
        }

        private static void TalkTrace()
        {
            Utils.Talk("Global trace: {0}", Settings.GlobalTrace ? "on" : "off");
            Utils.Talk("Local trace: {0}", Settings.LocalTrace ? "on" : "off");
        }

        private static bool TraceCommand(string[] args)
        {
            if (args.Length != 0)
            {
                bool global = args.Length == 2 && args[0].Equals("Global", StringComparison.OrdinalIgnoreCase);
                bool local = args.Length == 2 && args[0].Equals("Local", StringComparison.OrdinalIgnoreCase);
                if (!(global || local) || !(args[1].Equals("on", StringComparison.OrdinalIgnoreCase) || args[1].Equals("off", StringComparison.OrdinalIgnoreCase)))
                {
                    Utils.Talk(Commands.Trace_Help);
                    return false;
                }
                bool on = args[1].Equals("on", StringComparison.OrdinalIgnoreCase);
                if (global)
                    Settings.GlobalTrace = Utils.GlobalTrace = on;
                else
                    Settings.LocalTrace = Utils.LocalTrace = on;
                HookingInstance.CurrentInstance.HookingConfig.Save();
            }
            TalkTrace();
            return true;
        }

        private static bool Diagnostics(string[] args)
        {
            Utils.Talk("Parnian: {0}", Parnian.CheckParnian(false) ? "ready" : "not ready");
            TalkSettings();
            TalkTrace();
            return Modules(args);
        }

        private static bool Activate(string[] args)
        {
            if (args.Length == 0)
            {
                Utils.Talk("A licence key is needed. {0}", Commands.Activate_Help);
                return false;
            }
            Parnian.Ensure();
            return Report(Parnian.ParnianInstance.LicenseManagement.Activate(args[0]), "Licence activated.", "The licence server refused the key.");
        }

        private static bool CheckLicense(string[] args)
        {
            Parnian.Ensure();
            return Report(Parnian.ParnianInstance.LicenseManagement.IsLicensed, "This machine is licensed.", "This machine is not licensed.");
        }
    }
}
