/*
 * Checks that the Localization feature, SharePointModule and SharePointHttpModule register the
 * HTTP module in a web application's web.config exactly once. They must remove only their own
 * entries, trace an error for a parent that is neither a site nor a web application, and keep the
 * application on Init. Results are read back from the web.config file after the modifications are
 * applied, so the tests inspect the XML itself and not only the modification list.
 */
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using BlueRider.Sharepoint;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using WelveVex.HookingLibrary;
using WelveVex.Localization.SharePoint;
using WelveVex.Localization.SharePoint.Features.Feature1;
using WelveVex.Localization.SharePoint.Modules;
using Xunit;

namespace WelveVex.Tests
{
    /// <summary>
    /// The feature and the modules write the HTTP module into the web.config file of a web
    /// application, as SharePoint applies their modifications.
    /// </summary>
    public class WebConfigTests
    {
        private const string HttpModule = "WelveVex.Localization.SharePoint.SharePointHttpModule";

        /// <summary>
        /// Loads the web.config of the site named after the web application and counts the nodes
        /// the XPath selects. The count is how the tests tell one entry from a duplicate.
        /// </summary>
        private static int Count(SPWebApplication webApp, string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(WebConfigurationManager.OpenWebConfiguration("/", webApp.Name).FilePath);
            return doc.SelectNodes(path).Count;
        }

        private static SPFeatureReceiverProperties Properties(object parent)
        {
            return new SPFeatureReceiverProperties { Feature = new SPFeature(parent) };
        }

        [Fact]
        public void The_feature_installs_the_module_once_and_removes_only_its_own_entries()
        {
            SPWebApplication webApp = new SPWebApplication("SharePoint - 80");
            // A modification with another owner is applied first, so the test can show that
            // deactivation leaves it in place.
            webApp.WebConfigModifications.Add(new SPWebConfigModification
            {
                Path = "configuration/system.web/httpModules",
                Name = "add [@name='Other']",
                Owner = "Other",
                Value = "<add name='Other' type='Other.Module, Other' />",
            });
            webApp.WebService.ApplyWebConfigModifications();
            Feature1EventReceiver receiver = new Feature1EventReceiver();

            // Activation runs twice, once with the web application and once with one of its sites
            // as parent. It must still leave one entry in system.web/httpModules and one
            // integrated-mode entry in system.webServer/modules.
            receiver.FeatureActivated(Properties(webApp));
            receiver.FeatureActivated(Properties(new SPSite("http://portal", webApp)));
            Assert.Equal(1, Count(webApp, "configuration/system.web/httpModules/add[@name='" + HttpModule + "']"));
            Assert.Equal(1, Count(webApp, "configuration/system.webServer/modules/add[@name='" + HttpModule + "'][@preCondition='integratedMode']"));
            HttpModulesSection modules = (HttpModulesSection)WebConfigurationManager.OpenWebConfiguration("/", webApp.Name).GetSection("system.web/httpModules");
            Assert.Contains(modules.Modules.Cast<HttpModuleAction>(), m => m.Name == HttpModule);

            // Deactivation removes every add element with the module's name from both sections,
            // while the other owner's entry survives.
            receiver.FeatureDeactivating(Properties(new SPSite("http://portal", webApp)));
            Assert.Equal(0, Count(webApp, "//add[@name='" + HttpModule + "']"));
            Assert.Equal(1, Count(webApp, "configuration/system.web/httpModules/add[@name='Other']"));

            // Clearing the list and applying again removes the remaining entry, leaving no element
            // named Other.
            webApp.WebConfigModifications.Clear();
            webApp.WebService.ApplyWebConfigModifications();
            Assert.Equal(0, Count(webApp, "//add[@name='Other']"));
        }

        [Fact]
        public void A_feature_parent_that_is_no_site_nor_web_application_is_an_error()
        {
            using (Captured errors = new Captured(Utils.ErrorTraceSource))
            {
                // A string parent and a null parent both fail the lookup. Each call traces the
                // lookup error and then its own activate or deactivate failure, giving four lines
                // in this order.
                new Feature1EventReceiver().FeatureActivated(Properties("a web"));
                new Feature1EventReceiver().FeatureDeactivating(Properties(null));
                Assert.Equal(new[] { "Cannot get Web Application. webApp is null.", "Failed to activate Localization Feature.", "Cannot get Web Application. webApp is null.", "Failed to deactivate Localization Feature." }, errors.Lines);
            }
        }

        [Fact]
        public void SharePointModule_installs_tests_and_uninstalls_on_a_site()
        {
            SPSite site = new SPSite("http://portal", new SPWebApplication("SharePoint - 80"));
            // WebServerModules is a static flag, so it is saved here and restored in finally for
            // the other tests.
            bool webServerModules = SharePointModule.WebServerModules;
            SharePointModule.WebServerModules = false;
            try
            {
                Assert.False(SharePointModule.Test(site));
                Assert.True(SharePointModule.InstallLocalizationModule(site, true, false));
                Assert.True(SharePointModule.Test(site));
                // This path registers under the name WelveVex.Localization.HttpModule, not the
                // SharePointHttpModule type name that the feature uses.
                Assert.Equal(1, Count(site.WebApplication, "configuration/system.web/httpModules/add[@name='WelveVex.Localization.HttpModule']"));
                Assert.True(SharePointModule.UninstallLocalizationModule(site));
                Assert.False(SharePointModule.Test(site));
            }
            finally
            {
                SharePointModule.WebServerModules = webServerModules;
            }
        }

        [Fact]
        public void The_http_module_subscribes_to_the_application()
        {
            HttpApplication application = new HttpApplication();
            IHttpModule module = new SharePointHttpModule();
            module.Init(application);
            // Init keeps the application it was given in the private _application field.
            Assert.Same(application, new InvokeHelper(module).GetField("_application"));
            module.Dispose();
        }
    }
}
