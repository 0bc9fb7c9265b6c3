// Stand-in for the Parnian injection service's client library, which this machine lacks. It keeps
// the service state (installed, running) and the configured modules in a small file beside this
// assembly, so that separate runs see each other's changes. The licence server always refuses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Parnian.Library
{
    public static class Globals
    {
        public static string ChannelName
        {
            get { return "Parnian"; }
        }
    }

    public interface IModuleEntry
    {
        string Name { get; }
    }

    public static class GNTrace
    {
        public static readonly List<TraceSource> TraceSources = new List<TraceSource>();

        public static void AddTraceSource(TraceSource source)
        {
            TraceSources.Add(source);
        }
    }

    public class GlobalInstance
    {
        public enum InstanceType { Domain, Service }

        private static readonly GlobalInstance current = new GlobalInstance();

        public static GlobalInstance Current
        {
            get { return current; }
        }

        public InstanceType Type { get; private set; }
        public ServiceManagement ServiceManagement { get; private set; }
        public ModulesManagement ModulesManagement { get; private set; }
        public ApplicationManagement ApplicationManagement { get; private set; }
        public LicenseManagement LicenseManagement { get; private set; }

        private GlobalInstance()
        {
            ServiceManagement = new ServiceManagement();
            ModulesManagement = new ModulesManagement();
            ApplicationManagement = new ApplicationManagement();
            LicenseManagement = new LicenseManagement();
        }

        public void Initialize(InstanceType type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// The state file: one "key=value" line each for Installed and Running, and one "Module=name"
    /// line per configured module.
    /// </summary>
    internal static class StateFile
    {
        private static string FileName
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(StateFile).Assembly.Location), "Parnian.state"); }
        }

        public static List<KeyValuePair<string, string>> Read()
        {
            if (!File.Exists(FileName))
                return new List<KeyValuePair<string, string>>();
            return File.ReadAllLines(FileName).Where(l => l.Contains("="))
                .Select(l => new KeyValuePair<string, string>(l.Substring(0, l.IndexOf('=')), l.Substring(l.IndexOf('=') + 1))).ToList();
        }

        public static void Write(List<KeyValuePair<string, string>> values)
        {
            File.WriteAllLines(FileName, values.Select(v => v.Key + "=" + v.Value).ToArray());
        }

        public static bool GetFlag(string key)
        {
            return Read().Any(v => v.Key == key && v.Value == "True");
        }

        public static void SetFlag(string key, bool value)
        {
            var values = Read();
            values.RemoveAll(v => v.Key == key);
            values.Add(new KeyValuePair<string, string>(key, value.ToString()));
            Write(values);
        }
    }

    public class ServiceManagement
    {
        public bool IsInstalled
        {
            get { return StateFile.GetFlag("Installed"); }
        }

        public bool IsRunning
        {
            get { return IsInstalled && StateFile.GetFlag("Running"); }
        }

        public void Install()
        {
            StateFile.SetFlag("Installed", true);
        }

        public void Delete()
        {
            StateFile.SetFlag("Running", false);
            StateFile.SetFlag("Installed", false);
        }

        /// <summary>
        /// A service that is not installed cannot start.
        /// </summary>
        public bool Start()
        {
            if (!IsInstalled)
                return false;
            StateFile.SetFlag("Running", true);
            return true;
        }

        public bool Stop()
        {
            StateFile.SetFlag("Running", false);
            return !IsRunning;
        }
    }

    public class ConfiguredModule
    {
        public string Name { get; private set; }

        public ConfiguredModule(string name)
        {
            Name = name;
        }
    }

    public class ConfiguredItems
    {
        /// <summary>
        /// The configured module of that name, or null.
        /// </summary>
        public ConfiguredModule this[string name]
        {
            get { return StateFile.Read().Any(v => v.Key == "Module" && v.Value == name) ? new ConfiguredModule(name) : null; }
        }
    }

    public class ModulesManagement
    {
        public ConfiguredItems ConfiguredItems
        {
            get { return new ConfiguredItems(); }
        }

        public void Register(IModuleEntry entry)
        {
            Unregister(entry.Name);
            var values = StateFile.Read();
            values.Add(new KeyValuePair<string, string>("Module", entry.Name));
            StateFile.Write(values);
        }

        public void Unregister(string name)
        {
            var values = StateFile.Read();
            values.RemoveAll(v => v.Key == "Module" && v.Value == name);
            StateFile.Write(values);
        }
    }

    public class ApplicationManagement
    {
        public bool IsStarted { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }
    }

    /// <summary>
    /// Licence server stand-in: it never activates a key and never reports a licence.
    /// </summary>
    public class LicenseManagement
    {
        public bool IsLicensed
        {
            get { return false; }
        }

        public bool Activate(string key)
        {
            return false;
        }
    }
}

namespace Parnian.Library.Trace
{
    public class EventItem : EventArgs
    {
        public TraceEventType Type { get; set; }
        public int ID { get; set; }
        public string Message { get; set; }
    }
}
