using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using WelveVex.HookingLibrary;
using WelveVex.Localization.ProjectServer;
using WelveVex.Localization.SharePoint;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelveVex.Tests
{
    /// <summary>
    /// Does the host's part once per process: the hooking instance is initialized, the localizers
    /// are added as the console adds them, and both are injected as the injection service does.
    /// </summary>
    public static class Hosted
    {
        private static bool activated;

        public static void Activate()
        {
            if (activated)
                return;
            HookingInstance.CurrentInstance.Initialize();
            HookingInstance.CurrentInstance.HookingConfig.Settings.DateFormatInfoOverride = "0";
            AddLocalizers();
            Assert.True(new SharePointHttpModule().Inject());
            Assert.True(new ProjectServerLocalizationModule().Inject());
            activated = true;
        }

        public static void AddLocalizers()
        {
            HookingInstance.CurrentInstance.AddLocalizer(new ProjectServerLocalizationModule());
            HookingInstance.CurrentInstance.AddLocalizer(new SharePointHttpModule());
        }

        public static void InCulture(CultureInfo culture, Action action)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// Runs a program of the build under Mono and returns its exit code and output.
        /// </summary>
        public static int Run(string program, string arguments, out string output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Close();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// Collects what a trace source writes while it is attached.
    /// </summary>
    public sealed class Captured : TraceListener
    {
        private readonly TraceSource source;
        public readonly List<string> Lines = new List<string>();

        public Captured(TraceSource source)
        {
            this.source = source;
            source.Listeners.Add(this);
        }

        public string Text
        {
            get { return string.Join("\n", Lines); }
        }

        public override void Write(string message)
        {
            Lines.Add(message);
        }

        public override void WriteLine(string message)
        {
            Lines.Add(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            Lines.Add(message);
        }

        protected override void Dispose(bool disposing)
        {
            source.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Entry of this assembly for the checks that must run in a process of their own, because
    /// the hooks that they apply change every culture of the process.
    /// </summary>
    public static class SeparateProcess
    {
        public static int Main(string[] args)
        {
            HookingInstance.CurrentInstance.Initialize();
            HookingInstance.CurrentInstance.HookingConfig.Settings.DateFormatInfoOverride = args[0];
            new SharePointHttpModule().Inject();
            DateTimeFormatInfo format = (DateTimeFormatInfo)new CultureInfo("en-US").DateTimeFormat.Clone();
            format.LongDatePattern = "";
            format.YearMonthPattern = "";
            format.ShortDatePattern = "";
            Console.WriteLine("{0}|{1}|{2}", format.LongDatePattern, format.YearMonthPattern, format.ShortDatePattern);
            return 0;
        }
    }
}
