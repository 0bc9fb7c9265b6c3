/*
 * Installs method hooks and the web.config registration that let the localizer work under
 * SharePoint. CreateSharePointHooks adds replacement methods to a HookingEngine once per process:
 * SharePoint's Hijri calendar implementation, DateOptions parsing, the .NET DateTimeFormatInfo and
 * several web-part types. DoCreateHooks routes the BaseLocalizer entry point there.
 * CreateProjectServerHooks adds the Project Server modules to the current engine instance.
 * InstallLocalizationModule and UninstallLocalizationModule edit a web application's web.config
 * modification entries, owned under this class's full name, so ASP.NET loads this class as an HTTP
 * module. They then apply the changes, and install checks the written file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using WelveVex.HookingLibrary;
using System.Web;
using System.Configuration;
using WelveVex.HookingLibrary.Localizers;
using System.IO;
using WelveVex.Localization.SharePoint.BlueRider;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using Microsoft.SharePoint.WebControls;

namespace WelveVex.Localization.SharePoint
{
    public class SharePointHttpModule : BaseLocalizer, System.Web.IHttpModule
    {
        /// <summary>
        /// Shared by every instance in the AppDomain. It is set only after all SharePoint hooks
        /// were added without an exception.
        /// </summary>
        private static bool SharePointHooksCreated = false;
        /// <summary>
        /// Serializes hook creation, so two first requests cannot add the same modules in parallel.
        /// </summary>
        private static object SynchRoot = new Object();
        private static bool FirstCall = true;

        /// <summary>
        /// Uses the engine of HookingInstance.CurrentInstance, not a parameter. If one AddModule
        /// throws, the modules after it are skipped and those before it stay added, and the method
        /// returns false. It keeps no once-only flag of its own.
        /// </summary>
        internal static bool CreateProjectServerHooks()
        {
            bool res = true;
            Utils.TraceStart("Start creating Project Server hooks");
            try
            {
                HookingEngine engine = HookingInstance.CurrentInstance.Engine;
                engine.AddModule(ProjectServer._PSContextInfo.GetTargetModule(), true);
                engine.AddModule(ProjectServer._PJContext.GetTargetModule(), true);
                engine.AddModule(ProjectServer._PJUtility.GetTargetModule(), true);
                engine.AddModule(ProjectServer._DateConverter.GetTargetModule(), true);
                engine.AddModule(ProjectServer._ProjectFieldPartBase.GetTargetModule(), true);
                engine.AddModule(ProjectServer._PSSupportedLanguages.GetTargetModule(), true);
                engine.AddModule(ProjectServer._PSLanguageInfo.GetTargetModule(), true);

            }
            catch (Exception ex)
            {
                res = false;
                Utils.TraceError("An error occured while trying to install Project Server hooks: {0}", ex.Message);
            }
            if (res)
            {
                Utils.TraceStop("Project Server hooks successfully installed");
            }
            else
            {
                Utils.TraceStop("Failed to install project server hooks.");
            }
            return res;

        }

        /// <summary>
        /// Runs at most once per process. The flag is read again inside the lock, so a caller that
        /// waited there while another created the hooks adds none.
        /// </summary>
        public static bool CreateSharePointHooks(HookingEngine engine)
        {
            bool res = true;
            // Unlocked fast path: once the flag is set, later calls return true without tracing or
            // taking the lock.
            if (SharePointHooksCreated)
                return res;
            try
            {
                Utils.TraceStart("Creating SharePoint Hooks");
                lock (SynchRoot)
                {
                    if (SharePointHooksCreated)
                    {
                        // The early return inside the try skips the TraceStop below, so this
                        // undoes TraceStart's indentation to keep the trace output balanced.
                        Utils.TraceUnindent();
                        return res;
                    }
                    Utils.TraceDebug("Creating Basic Hooks");
                    engine.AddModule(NetFramework._DateTimeFormatInfo.GetTargetModule());
                    // The target assembly is named by the full name of the loaded SharePoint
                    // assembly that holds ExternalSecurityWebProperty, so the hooks follow
                    // whichever SharePoint assembly this process has loaded.
                    string sharePointAssemblyName = typeof(Microsoft.SharePoint.ExternalSecurityWebProperty).Assembly.FullName;

                    TargetAssembly sharePointAssembly = engine.AddAssembly(sharePointAssemblyName);


                    // Each of the four HijriCalendarImpl methods is replaced by the method of the
                    // same name on this type. Renaming one side breaks that mapping.
                    Type calendarImplType = typeof(WelveVex.BlueRider.SharePoint.MyHijriCalendarImp);
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.SharePoint.Utilities.HijriCalendarImpl", "JulianDayToDate"),
                        new ManagedMethodDef(calendarImplType, "JulianDayToDate"));
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.SharePoint.Utilities.HijriCalendarImpl", "DateToJulianDay"),
                        new ManagedMethodDef(calendarImplType, "DateToJulianDay"));
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.SharePoint.Utilities.HijriCalendarImpl", "DaysInMonth"),
                        new ManagedMethodDef(calendarImplType, "DaysInMonth"));
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef("Microsoft.SharePoint.Utilities.HijriCalendarImpl", "MonthsInYear"),
                        new ManagedMethodDef(calendarImplType, "MonthsInYear"));

                    Utils.TraceDebug("Creating DateOption Hooks");
                    Type optionType = typeof(WelveVex.BlueRider.SharePoint.MyDateOptions);
                    string targetName = "Microsoft.SharePoint.Utilities.DateOptions";
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef(targetName, "SetCalendarTypeFromName"),
                        new ManagedMethodDef(optionType, "SetCalendarTypeFromName"));
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef(targetName, "SetCalendarTypeFromCulture"),
                        new ManagedMethodDef(optionType, "SetCalendarTypeFromCulture"));
                    // This is the only mapping whose replacement method has a different name from
                    // its target, so the name string must be kept in step with that method.
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef(targetName, "ParseSelectedDate"),
                        new ManagedMethodDef(optionType, "Microsoft_SharePoint_Utilities_DateOptions_ParseSelectedDate"));
                    sharePointAssembly.AddTargetHook(new ManagedMethodDef(targetName, "ParseDateWithDotNet"),
                        new ManagedMethodDef(optionType, "ParseDateWithDotNet"));

                    Utils.TraceDebug("Creating InfoPath Hooks");
                    engine.AddModule(WelveVex.BlueRider.SharePoint.MyInfoPath.GetTargetModule());
                    engine.AddModule(BlueRider.MyBaseDdwRuntime.GetTargetModule());

                    Utils.TraceDebug("Creating DateFilterWebPart Hooks");
                    engine.AddModule(SharePoint.BlueRider.MyDateFilterWebPart.GetTargetModule());

                    Utils.TraceDebug("Creating Access Hooks");

                    Utils.TraceDebug("Creating ONET Hooks");
                    CHook.InstallOnetHooks();

                    // Set as the last step inside the lock. If any step throws, the flag stays
                    // false and the next call runs every step again, including those already done.
                    SharePointHooksCreated = true;
                }
            }
            catch (Exception ex)
            {
                res = false;
                Utils.TraceError("An error occured while creating hooks :{0}", ex.Message);
            }
            if (res)
                Utils.TraceStop("SharePoint hooks successfully created.");
            else
                Utils.TraceStop("Failed to create sharepoint hooks.");
            return res;
        }

        private const string _Name = "SharePoint";
        public override string Name
        {
            get { return _Name; }
        }
        private const int _appID = 12;
        /// <summary>
        /// The hooks are meant for the IIS worker process.
        /// </summary>
        private const string _defaultTargets = "w3wp.exe";
        public override string Targets
        {
            get { return _defaultTargets; }
        }

        public override int ID
        {
            get { return _appID; }
        }

        /// <summary>
        /// BaseLocalizer's hook-creation entry point. It inherits the once-per-process behaviour of
        /// CreateSharePointHooks.
        /// </summary>
        public override bool DoCreateHooks(HookingEngine engine)
        {
            bool res = CreateSharePointHooks(engine);
            return res;
        }

        #region IHttpModule Members
        HttpApplication _application = null;
        void IHttpModule.Dispose()
        {
        }

        /// <summary>
        /// Delegates to the base class's Activate and returns its result.
        /// </summary>
        public bool Inject()
        {
            return Activate();
        }

        /// <summary>
        /// ASP.NET calls this for each HttpApplication instance once the module is registered
        /// through the web.config entries built below. It keeps the application and subscribes a
        /// handler that does nothing.
        /// </summary>
        void IHttpModule.Init(System.Web.HttpApplication app)
        {
            _application = app;
            _application.PreSendRequestContent += new EventHandler(_application_PreSendRequestContent);
        }

        void _application_PreSendRequestContent(object sender, EventArgs e)
        {
        }
        #endregion


        /// <summary>
        /// Uninstall finds the entries to remove by this owner string, so changing it would orphan
        /// entries written by an earlier install.
        /// </summary>
        private static string ConfigurationOwnerName
        {
            get
            {
                return typeof(SharePointHttpModule).FullName;
            }
        }

        /// <summary>
        /// Used both as the module's name attribute and in the XPath that
        /// CheckConfigFileForPhysicalModifications runs. It equals ConfigurationOwnerName.
        /// </summary>
        private static string HttpModuleName
        {
            get
            {
                return typeof(SharePointHttpModule).FullName;
            }
        }

        private static SPWebConfigModification HttpModuleModificationIIS()
        {
            SPWebConfigModification modification = new SPWebConfigModification();
            modification.Path = @"configuration/system.web/httpModules";
            modification.Owner = ConfigurationOwnerName;
            var webModuleType = typeof(SharePointHttpModule).FullName + "," + typeof(SharePointHttpModule).Assembly.FullName;
            modification.Name = string.Format("add [@name='{0}'][@type='{1}']", HttpModuleName, webModuleType);
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name='{0}' type='{1}' />", HttpModuleName, webModuleType);
            return modification;
        }

        private static SPWebConfigModification HttpModuleModificationIIS7()
        {
            // The integratedMode precondition limits this entry to application pools in integrated
            // pipeline mode, and the same value appears in both Name and Value so they match.
            string precondition = "integratedMode";
            SPWebConfigModification modification = new SPWebConfigModification();
            modification.Path = @"configuration/system.webServer/modules";
            modification.Owner = ConfigurationOwnerName;
            var webModuleType = typeof(SharePointHttpModule).FullName + "," + typeof(SharePointHttpModule).Assembly.FullName;
            modification.Name = string.Format("add [@name='{0}'][@type='{1}'][@preCondition='{2}']", HttpModuleName, webModuleType, precondition);
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name='{0}' type='{1}' preCondition='{2}' />", HttpModuleName, webModuleType, precondition);
            return modification;
        }


        /// <summary>
        /// Checks web.config for physical modifications.
        /// </summary>
        private static bool CheckConfigFileForPhysicalModifications(SPWebApplication webApp, bool testWebHttpModules, bool testWebServerModules)
        {
            // Starts at true so that when httpModules is not tested, it does not affect the
            // result.
            bool res = true;
            bool resWebServer = false;
            try
            {
                Utils.TraceDebug("Checking physical web config for web application: {0}", webApp.Name);
                // Opens the root configuration of the IIS site whose name equals the web
                // application's name.
                System.Configuration.Configuration webconfig = WebConfigurationManager.OpenWebConfiguration("/", webApp.Name);
                if (testWebHttpModules)
                {
                    // A missing system.web group throws here, and the catch below turns that into
                    // a false result.
                    var httpModules = (HttpModulesSection)webconfig.SectionGroups["system.web"].Sections["httpModules"];
                    res = false;
                    if (httpModules == null)
                    {
                        Utils.TraceDebug("httpModules section not found!");
                    }
                    else
                    {
                        Utils.TraceDebug("Now looking for httpModule:'{0}' in httpModules", HttpModuleName);
                        foreach (System.Web.Configuration.HttpModuleAction moduleAction in httpModules.Modules)
                        {
                            // The module name is compared without regard to case, and any matching
                            // entry is enough.
                            if (string.Compare(moduleAction.Name, HttpModuleName, true) == 0)
                            {
                                res = true;
                                Utils.TraceDebug("Module Found in httpModules section.");
                            }
                        }
                    }
                }
                if (testWebServerModules)
                {
                    resWebServer = false;
                    Utils.TraceDebug("Now looking for modules:'{0}' in webServer/modules", HttpModuleName);
                    var webServer = webconfig.GetSection("system.webServer");
                    if (webServer == null)
                        Utils.TraceDebug("system.webServer is null.");
                    else
                    {
                        var doc = new XmlDocument();
                        // system.webServer is read as raw XML rather than through a typed section.
                        // Only the name attribute is matched, not the type or precondition.
                        doc.LoadXml(webServer.SectionInformation.GetRawXml());
                        if (doc.DocumentElement.SelectSingleNode(string.Format("modules/add[@name='{0}']", HttpModuleName)) != null)
                        {
                            resWebServer = true;
                            Utils.TraceDebug("Module found in webServer modules");
                        }
                        else
                        {
                            resWebServer = false;
                            Utils.TraceDebug("Module not found in webserver modules.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
                Utils.TraceError("An error occured while testing web config :{0}", ex.Message);
            }
            if (resWebServer)
                Utils.TraceDebug("Test Result: Module found in webServer modules");
            if (res && testWebHttpModules)
                Utils.TraceDebug("Test Result: Module found in system.web modules.");
            // Example: with both tests requested and the module found only in httpModules, the
            // result is true && (false || false), which is false. With only httpModules tested and
            // found, it is true && (false || true), which is true.
            return res && (resWebServer || !testWebServerModules);
        }

        /// <summary>
        /// Installs the moduel into SPWebApplication.
        /// </summary>
        public static bool InstallLocalizationModule(SPWebApplication webApp, bool installInHttpModules, bool installInWebServeModules)
        {
            bool res = true;
            Utils.TraceDebug("Start installing the Localization Module in Web Application with Name :{0}", webApp.Name);
            try
            {
                Utils.TraceDebug("Start adding configuration points on Web Application with Name:{0}", webApp.Name);
                SPWebConfigModification mod = null;
                // Install HttpModule into old style web.config
                if (installInHttpModules)
                {
                    mod = HttpModuleModificationIIS();
                    Utils.TraceDebug("Adding configuration point Name:{0}, Value:{1}, Owner{2}", mod.Name, mod.Value, mod.Owner);
                    webApp.WebConfigModifications.Add(mod);
                }
                // Install HttpModule into IIS 7 style web.config 
                if (installInWebServeModules)
                {
                    mod = HttpModuleModificationIIS7();
                    Utils.TraceDebug("Adding configuration point Name:{0}, Value:{1}, Owner{2}", mod.Name, mod.Value, mod.Owner);
                    webApp.WebConfigModifications.Add(mod);
                }
                // save the changes
                if (webApp.WebConfigModifications.Count > 0)
                {
                    // This branch runs whenever the collection holds any entry, including other
                    // owners' entries, so changes are applied even when both install flags are
                    // false.
                    Utils.TraceDebug("Applying Configuration Modifications.");
                    // Update stores the new entries on the web application before the web service
                    // writes the modifications out to the web.config files.
                    webApp.Update();
                    webApp.WebService.ApplyWebConfigModifications();
                }
                else
                {
                    Utils.TraceWarning("No modifications made in We Config");
                }
                Utils.TraceDebug("Checking web config for physical modifications");
                // The outcome is only traced. The method returns true whenever no exception
                // occurred.
                var modified = CheckConfigFileForPhysicalModifications(webApp, installInHttpModules, installInWebServeModules);
                if (!modified)
                {
                    Utils.TraceWarning("Test failed for localization installation in Physical web config file.");
                }
                res = true;
            }
            catch (Exception ex)
            {
                res = false;
                Utils.TraceError("An error occured while trying to install localization module. {0}",ex.Message);
            }
            if (res)
                Utils.TraceDebug("Localization module successfully installed.");
            else
                Utils.TraceDebug("Failed to install Localization Modules.");
            return res;
        }

        public static bool UninstallLocalizationModule(SPWebApplication webApp)
        {
            bool res = true;
            try
            {
                // The loop below walks a reversed copy made by LINQ's Reverse, so removing items
                // from the live collection during the loop does not disturb the enumeration.
                Utils.TraceDebug("Removing Localization Module from Web Application Name:{0}", webApp.Name);
                // remove configuration point ages
                foreach (SPWebConfigModification existingModification in webApp.WebConfigModifications.Reverse())
                {
                    // Removes both the classic and integrated entries, because both carry this
                    // owner. Entries of other owners remain.
                    if (existingModification.Owner == ConfigurationOwnerName)
                    {
                        Utils.TraceDebug("Removing configuration, Owner:{0} Name:{1}", existingModification.Owner, existingModification.Name);
                        webApp.WebConfigModifications.Remove(existingModification);
                    }
                }
                Utils.TraceDebug("Applying Web Config Modifications");
                // As in install, the web application is saved before the changes are applied.
                webApp.Update();
                // Without this call, removing the entries would not change the web.config files on
                // disk.
                webApp.WebService.ApplyWebConfigModifications();
            }
            catch (Exception ex)
            {
                res = false;
                Utils.TraceError("An error occured while trying to remove configuration points. {0}", ex.Message);
            }
            if (res)
                Utils.TraceDebug("Configuration points successfully removed.");
            else
                Utils.TraceDebug("Failed to remove configuration points.");
            return res;
        }
    }
}
