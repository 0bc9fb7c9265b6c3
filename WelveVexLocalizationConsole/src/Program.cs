/*
 * Entry point that picks console or Windows Forms mode from the command-line arguments. Both modes
 * call Initialize, which sets up the shared HookingInstance, turns tracing off and registers a
 * Project Server and a SharePoint localizer. Console mode runs the joined command line through the
 * instance's Commander and turns its result into an exit code. Forms mode hands the command line
 * to the Main form before the message loop starts.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using WelveVex.HookingLibrary;
using WelveVex.Localization.ProjectServer;
using System.Diagnostics;
using WelveVex.Localization.SharePoint;
using WelveVex.HookingLibrary.Localizers;



namespace WelveVex.Localization.Console
{
    class ConsoleInstance
    {
        void Initialize()
        {
            
        }
    }

    class Program
    {
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();
        public static  bool  test(int g)
        {
            return true;
        }
        #region Private Members
        /// <summary>
        /// Built in Main by joining the arguments, each followed by a space; for example,
        /// {"/quiet", "x"} gives "/quiet x ".
        /// </summary>
        static string cmdline;
        #endregion

        private static void Initialize()
        {
            // The instance is initialized before tracing is configured and before any localizer is
            // added to it.
            HookingInstance.CurrentInstance.Initialize();
            Utils.GlobalTrace = false;
            Utils.LocalTrace = false;
            Utils.ErrorTraceSource.Switch.Level = SourceLevels.Off;
            HookingInstance.CurrentInstance.AddLocalizer(new ProjectServerLocalizationModule());
            HookingInstance.CurrentInstance.AddLocalizer(new SharePointHttpModule());
            
        }

        static int RunConsoleMode(string cmd)
        {
            
            // Case-insensitive substring test, so "/QUIET" or any argument containing "/quiet"
            // turns on quiet mode.
            bool quiet = cmd.ToLower().Contains("/quiet");
            Initialize();
            Utils.ConsoleTrace = !quiet;

            // A console window is allocated only when output is wanted and the Mono runtime type
            // is absent, that is, on .NET under Windows.
            if (!quiet && Type.GetType("Mono.Runtime") == null)
                AllocConsole();
            Utils.ConsoleTraceSource.Listeners.Add(new WelveVexConsoleTraceListener());
            bool res = HookingInstance.CurrentInstance.Commander.Execute(cmd);
            if (!quiet)
            {
                Utils.Talk("Press any key to continue");
                System.Console.ReadKey();
            }
            // Exit code 0 when the command succeeded, 1 otherwise.
            return res?0:1;

        }

        static int RunWindowsFormMode(string cmdLine)
        {
            Initialize();
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            Main form = new Main();
            form.ExecuteCommand(cmdline);
            System.Windows.Forms.Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            cmdline = string.Empty;
            foreach (string str in args)
                cmdline += str + " ";

            // Console mode runs only when there are arguments and none of them contains "/win";
            // with no arguments the form opens.
            if ((args.Length > 0) && ( cmdline.ToLower().Contains("/win") == false))
            {
                return RunConsoleMode(cmdline);
            }
            else
                return RunWindowsFormMode(cmdline);
            
        }


    }
}
