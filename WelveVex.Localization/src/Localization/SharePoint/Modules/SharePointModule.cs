/*
 * Adds, checks and removes an HTTP module entry in a SharePoint web application's web.config.
 * HttpModuleModificationIIS and HttpModuleModificationIIS7 build SPWebConfigModification entries
 * for system.web/httpModules and system.webServer/modules, and both entries carry this class's
 * full name as owner. InstallLocalizationModule adds the chosen entries, saves and applies them,
 * then calls CheckConfigFileForPhysicalModifications to read the config back and look for the
 * module name. UninstallLocalizationModule removes every modification with the same owner and
 * reapplies. Test runs the same check with the sections chosen by the public static flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using WelveVex.HookingLibrary;
using System.Configuration;
using System.Xml;

namespace WelveVex.Localization.SharePoint.Modules
{
    public class SharePointModule
    {
        /// <summary>
        /// Uninstall finds entries by this owner tag, so changing it would leave entries added
        /// under the old value in place.
        /// </summary>
        public static string ConfigurationOwnerName { get { return typeof(SharePointModule).FullName; } }
        /// <summary>
        /// Written as the name attribute in both sections, and searched for by the check.
        /// </summary>
        private const string MyModuleName = "WelveVex.Localization.HttpModule";
        /// <summary>
        /// Used only in the system.webServer entry.
        /// </summary>
        private const string precondition = "integratedMode";
        /// <summary>
        /// Read by Test to choose which sections to check. Because the flags are public and static,
        /// setting one affects every later Test call.
        /// </summary>
        public static bool WebHttpModules = true;
        public static bool WebServerModules = true;
        public static SPWebConfigModification HttpModuleModificationIIS()
        {
            SPWebConfigModification modification = new SPWebConfigModification();
            modification.Path = "configuration/system.web/httpModules";
            modification.Owner = ConfigurationOwnerName;
            // The type's full name, a comma, then the assembly's full display name, so the module
            // type can be loaded by its assembly-qualified name.
            string classString = typeof(SharePointHttpModule).FullName + "," +
               typeof(SharePointHttpModule).Assembly.FullName;
            // Name is the selector that identifies the child node under Path. With
            // EnsureChildNode, SharePoint writes Value when no node matches it.
            modification.Name = string.Format("add [@name='{0}'][@type='{1}']", MyModuleName, classString);

            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

            modification.Value =
                string.Format("<add name='{0}' type='{1}' />", MyModuleName, classString);

            return modification;
        }
        public static SPWebConfigModification HttpModuleModificationIIS7()
        {
            SPWebConfigModification modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/modules";
            modification.Owner = ConfigurationOwnerName;
            string classString = typeof(SharePointHttpModule).FullName + "," +
               typeof(SharePointHttpModule).Assembly.FullName;
            // The selector also includes preCondition, so an existing add element with the same
            // name and type but without this preCondition does not match it.
            modification.Name = string.Format("add [@name='{0}'][@type='{1}'][@preCondition='{2}']", MyModuleName, classString, precondition);

            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

            modification.Value =
                string.Format("<add name='{0}' type='{1}' preCondition='{2}' />", MyModuleName, classString, precondition);


            return modification;
        }

        public static bool Test(Microsoft.SharePoint.SPSite site)
        {
            return CheckConfigFileForPhysicalModifications(site, WebHttpModules, WebServerModules);
        }
        /// <summary>
        /// Returns true when the module is found in every section that is tested, or when none is
        /// tested and no exception occurs.
        /// </summary>
        public static bool CheckConfigFileForPhysicalModifications(Microsoft.SharePoint.SPSite site, bool testWebHttpModules, bool testWebServerModules)
        {
            // hasModule starts true so it doesn't lower the result when httpModules isn't tested.
            // hasModuleInModules starts false but is ignored when webServer modules aren't tested.
            bool hasModule = true;
            bool hasModuleInModules = false;
            try
            {
                Utils.TraceDebug("Checking physical web config for site: {0}", site.Url);
                // Opens the configuration at the root virtual path of the IIS site named by the
                // web application's Name.
                System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("/",
                    site.WebApplication.Name);
                if (testWebHttpModules)
                {
                    System.Web.Configuration.HttpModulesSection httpModSection = (System.Web.Configuration.HttpModulesSection)
                    config.SectionGroups["system.web"].Sections["httpModules"];
                    hasModule = false;
                    if (httpModSection == null)
                    {
                        Utils.TraceDebug("httpModules section not found!");

                    }
                    else
                    {
                        Utils.TraceDebug("Now looking for httpModule:'{0}' in httpModules", MyModuleName);
                        foreach (System.Web.Configuration.HttpModuleAction moduleAction in httpModSection.Modules)
                        {
                            // The name is compared case-insensitively and the type isn't checked,
                            // so any module with this name counts.
                            if (string.Compare(moduleAction.Name, MyModuleName, true) == 0)
                            {
                                hasModule = true;
                                Utils.TraceDebug("Module Found in httpModules section.");
                            }
                        }
                    }

                }

                if (testWebServerModules)
                {

                    hasModuleInModules = false;
                    Utils.TraceDebug("Now looking for modules:'{0}' in webServer/modules", MyModuleName);
                    // system.webServer is searched as raw XML with XPath rather than as a typed
                    // section, and this name match is case-sensitive, unlike the httpModules
                    // check.
                    ConfigurationSection sect = config.GetSection("system.webServer");
                    if (sect == null)
                    {
                        Utils.TraceDebug("system.webServer is null.");
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, DTDs or external entities referenced by the raw XML
                        // aren't fetched.
                        doc.XmlResolver = null;
                        doc.LoadXml(sect.SectionInformation.GetRawXml());
                        if (doc.DocumentElement.SelectSingleNode(string.Format("modules/add[@name='{0}']", MyModuleName)) != null)
                        {
                            hasModuleInModules = true;
                            Utils.TraceDebug("Module found in webServer modules");

                        }
                        else
                        {
                            hasModuleInModules = false;
                            Utils.TraceDebug("Module not found in webserver modules.");
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Only hasModule is reset, but the return ANDs it in, so any exception makes the
                // result false.
                hasModule = false;
                Utils.TraceError("An error occured while testing web config :{0}", ex.Message);
            }
            if (hasModuleInModules)
            {
                Utils.TraceDebug("Test Result: Module found in webServer modules");
            }
            if (hasModule && testWebHttpModules)
            {
                Utils.TraceDebug("Test Result: Module found in system.web modules.");
            }
            // For example, with (true, false) the result is hasModule. With (false, true)
            // hasModule stays true, so the result is hasModuleInModules. With (false, false) the
            // result is true unless an exception occurred.
            return   hasModule && (hasModuleInModules || !testWebServerModules);
        }
        public static bool InstallLocalizationModule(Microsoft.SharePoint.SPSite site,
            bool installInHttpModules,
            bool installInWebServeModules)
        {
            bool success = true;
            Utils.TraceDebug("Start installing the Localization Module in site with url :{0}", site.Url);
            try
            {
                Utils.TraceDebug("Start adding configuration points on site url:{0}", site.Url);
                SPWebApplication webApp = site.WebApplication;
                // The variable is reused, and each entry is added to the web application's
                // collection as soon as it is built.
                SPWebConfigModification modification = null;
                if (installInHttpModules)
                {
                    modification = HttpModuleModificationIIS();
                    Utils.TraceDebug("Adding configuration point Name:{0}, Value:{1}, Owner{2}",
                           modification.Name, modification.Value, modification.Owner);
                    webApp.WebConfigModifications.Add(modification);
                }

                if (installInWebServeModules)
                {
                    modification = HttpModuleModificationIIS7();
                    Utils.TraceDebug("Adding configuration point Name:{0}, Value:{1}, Owner{2}",
                           modification.Name, modification.Value, modification.Owner);
                    webApp.WebConfigModifications.Add(modification);
                }

                // Count covers the whole collection, including entries with other owners, so the
                // apply step can run even when both flags are false.
                if (webApp.WebConfigModifications.Count > 0)
                {
                    Utils.TraceDebug("Applying Configuration Modifications.");
                    // Update saves the collection first, and then ApplyWebConfigModifications
                    // writes it out to the web.config files.
                    site.WebApplication.Update();
                    site.WebApplication.WebService.ApplyWebConfigModifications();

                }
                else
                {
                    Utils.TraceWarning("No modifications made in We Config");
                }

                Utils.TraceDebug("Checking web config for physical modifications");
                // Checks the same sections that were installed. If neither was installed, the
                // check returns true unless opening the config throws.
                success = CheckConfigFileForPhysicalModifications(site, installInHttpModules, installInWebServeModules);
                if (!success)
                {
                    Utils.TraceWarning("Test failed for localization installation in Physical web config file.");
                }


            }
            catch (Exception ex)
            {
                success = false;
                Utils.TraceError("An error occured while trying to install localization module. {0}", ex.Message);
            }
            if (success)
            {
                Utils.TraceDebug("Localization module successfully installed.");
            }
            else{
                Utils.TraceDebug("Failed to install Localization Modules.");
            }

            return success;
        }


        public static bool UninstallLocalizationModule(Microsoft.SharePoint.SPSite site)
        {
            bool success = true;
            try
            {
                Utils.TraceDebug("Start removing configuration points");
                SPWebApplication webApp = site.WebApplication;
                // Reverse buffers the entries before the first iteration, so calling Remove inside
                // the loop doesn't change what is enumerated.
                foreach (SPWebConfigModification modification in webApp.WebConfigModifications.Reverse())
                {

                    // Entries are matched only by owner, so the entries for both sections and any
                    // other entry under this owner are removed.
                    if (modification.Owner == ConfigurationOwnerName)
                    {
                        Utils.TraceDebug("Removing configuration, Owner:{0} Name:{1}",
                            modification.Owner, modification.Name);
                        webApp.WebConfigModifications.Remove(modification);

                    }
                }

                Utils.TraceDebug("Applying Web Config Modifications");

                // As in install, Update saves the removals before the web service applies them.
                webApp.Update();
                // This runs even when nothing matched, so the current collection is reapplied
                // every time.
                webApp.WebService.ApplyWebConfigModifications();
            }
            catch (Exception ex)
            {
                success = false;
                Utils.TraceError("An error occured while trying to remove configuration points. {0}", ex.Message);
            }
            if (success)
            {
                Utils.TraceDebug("Configuration points successfully removed.");
            }
            else
            {
                Utils.TraceDebug("Failed to remove configuration points.");

            }
            return success;
        }


    }
}
