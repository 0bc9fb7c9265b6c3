/*
 * Holds the process-wide hooking state. HookingConfig reads and writes HookingSettings as XML in a
 * fixed file next to the library assembly. HookingInstance is the single object, created when the
 * class loads, that owns the config, engine, Commander, ParnianHelper and a localizer list keyed
 * by ID. Initialize loads the settings first, so the trace switches are set before
 * ParnianHelper.Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WelveVex.HookingLibrary.Localizers;
using WelveVex.HookingLibrary.ParnianHelpers;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// The settings of the localization, kept in one XML file beside the library assembly.
    /// </summary>
    public class HookingSettings
    {
        /// <summary>
        /// XmlSerializer builds the object with its default constructor, so these initial values
        /// stay for any element missing from the file.
        /// </summary>
        public bool SingleDomain = false;
        public string DateFormatInfoOverride = "0";
        public bool GlobalTrace = false;
        public bool LocalTrace = false;
    }

    public class HookingConfig
    {
        public HookingSettings Settings { get; private set; }

        public HookingConfig()
        {
            Settings = new HookingSettings();
        }

        public static string FileName
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(HookingConfig).Assembly.Location), "WelveVex.HookingLibrary.Settings.xml"); }
        }

        public void Load()
        {
            // Reset first, so a missing or unreadable file yields defaults rather than the
            // previously loaded settings.
            Settings = new HookingSettings();
            if (!File.Exists(FileName))
                return;
            try
            {
                using (FileStream stream = File.OpenRead(FileName))
                    Settings = (HookingSettings)new XmlSerializer(typeof(HookingSettings)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                // Read errors are swallowed after tracing, and Settings keeps the defaults set
                // above.
                Utils.TraceError("Cannot read settings from {0}: {1}", FileName, ex.Message);
            }
        }

        public void Save()
        {
            // File.Create overwrites any existing file; unlike Load, errors propagate to the
            // caller.
            using (FileStream stream = File.Create(FileName))
                new XmlSerializer(typeof(HookingSettings)).Serialize(stream, Settings);
        }
    }

    /// <summary>
    /// The one instance of the hooking library in a process: its settings, localizers, hooking
    /// engine and command interpreter.
    /// </summary>
    public class HookingInstance
    {
        /// <summary>
        /// The constructor is private and this initializer runs once, so every caller of
        /// CurrentInstance shares this object.
        /// </summary>
        private static readonly HookingInstance current = new HookingInstance();
        /// <summary>
        /// The list also serves as its own lock object.
        /// </summary>
        private readonly List<BaseLocalizer> localizers = new List<BaseLocalizer>();

        public static HookingInstance CurrentInstance
        {
            get { return current; }
        }

        public HookingConfig HookingConfig { get; private set; }
        public HookingEngine Engine { get; private set; }
        public Commander Commander { get; private set; }
        public ParnianHelper ParnianHelper { get; private set; }

        /// <summary>
        /// Nothing is loaded here; the settings stay at defaults until Initialize is called.
        /// </summary>
        private HookingInstance()
        {
            HookingConfig = new HookingConfig();
            Engine = new HookingEngine();
            Commander = new Commander();
            ParnianHelper = new ParnianHelper();
        }

        public IList<BaseLocalizer> Localizers
        {
            get { lock (localizers) return localizers.ToList(); }
        }

        /// <summary>
        /// Loads the settings, sets the trace switches from them and initializes Parnian.
        /// </summary>
        public void Initialize()
        {
            HookingConfig.Load();
            // Errors traced inside Load above still use the trace switches that were in effect
            // before.
            Utils.GlobalTrace = HookingConfig.Settings.GlobalTrace;
            Utils.LocalTrace = HookingConfig.Settings.LocalTrace;
            ParnianHelper.Initialize();
        }

        /// <summary>
        /// A localizer with the same ID as one already added takes its place.
        /// </summary>
        public void AddLocalizer(BaseLocalizer localizer)
        {
            lock (localizers)
            {
                // At most one localizer per ID is kept, so adding another with ID 13 replaces the
                // ProjectServer localizer.
                localizers.RemoveAll(l => l.ID == localizer.ID);
                localizers.Add(localizer);
            }
        }
    }
}
