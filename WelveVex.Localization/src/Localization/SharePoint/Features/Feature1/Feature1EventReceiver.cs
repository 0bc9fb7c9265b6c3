/*
 * Feature receiver that installs a localization HTTP module on a web application when the feature
 * is activated and removes it when the feature is deactivated. Both handlers resolve the web
 * application from the feature's parent, which may be a site collection or the web application
 * itself. They then call into SharePointHttpModule and trace the outcome. Exceptions are caught
 * and traced, so both handlers report failure in the trace log instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.SharePoint.Features.Feature1
{
    /// <summary>
    /// The attribute fixes the receiver class's COM GUID.
    /// </summary>
    [Guid("8ad87d3e-aa6e-4c75-a553-27da16404e82")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = null;
            bool activateResult = false;
            try
            {
                Utils.TraceDebug("FeatureActivated starts.");
                object parent = properties.Feature.Parent;
                // A site parent yields its owning web application and a web-application parent is
                // used directly; any other scope, such as a single web, leaves webApp null.
                if (parent is SPSite)
                {
                    SPSite site = (SPSite)parent;
                    Utils.TraceDebug("Feature is activating on SPSite with url:{0}", site.Url);
                    webApp = site.WebApplication;
                }
                if (parent is SPWebApplication)
                {
                    webApp = parent as SPWebApplication;
                    Utils.TraceDebug("Feature is activating on Web Application with Name:{0}", webApp.Name);
                }
                // With no web application nothing is installed and activateResult stays false, so
                // the warning at the end is traced in addition to this error.
                if (webApp == null)
                {
                    Utils.TraceError("Cannot get Web Application. webApp is null.");
                }
                else
                {
                    Utils.TraceDebug("Now trying to install Localization Module on this web application");
                    // Only the value returned here decides whether the success message is traced.
                    activateResult = SharePointHttpModule.InstallLocalizationModule(webApp, true, true);

                    Utils.TraceDebug("Now trying to activate Persian Date hooks.");
                }
            }
            catch (System.Exception ex)
            {
                // Reset here because the exception may come after InstallLocalizationModule has
                // already returned true, for example from the trace call that follows it.
                activateResult = false;
                Utils.TraceError("An error occured in Feature Activation: {0}", ex.Message);
            }
            if (activateResult)
                Utils.TraceInformation("Feature Successfully Activated.");
            else
                Utils.TraceWarning("Failed to activate Localization Feature.");
        }

        public void test(SPWebApplication webApp)
        {
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = null;
            bool deactivateResult = false;
            try
            {
                Utils.TraceDebug("Feature Deactivating starts.");
                object parent = properties.Feature.Parent;
                // Resolution mirrors FeatureActivated: a site gives its web application, a web
                // application is used as is, and other parents leave webApp null.
                if (parent is SPSite)
                {
                    SPSite site = (SPSite)parent;
                    Utils.TraceDebug("Feature is being deactivated on SPSite with url:{0}", site.Url);
                    webApp = site.WebApplication;

                }
                if (parent is SPWebApplication)
                {
                    webApp = parent as SPWebApplication;
                    Utils.TraceDebug("Feature is being deactivated on Web Application with Name:{0}", webApp.Name);

                }
                if (webApp == null)
                {
                    Utils.TraceError("Cannot get Web Application. webApp is null.");
                }
                else
                {
                    Utils.TraceDebug("Now trying to uninstall Localization Module on this web application");
                    // Deactivation counts as successful only when this call returns true; a null
                    // web application or any exception leaves deactivateResult false, and a
                    // warning is traced.
                    deactivateResult = SharePointHttpModule.UninstallLocalizationModule(webApp);

                    Utils.TraceDebug("Now trying to deactivate Persian Date hooks.");
                }
            }
            catch (System.Exception ex)
            {
                deactivateResult = false;
                Utils.TraceError("An error occured in Feature Dectivation: {0}", ex.Message);
            }
            if (deactivateResult)
                Utils.TraceInformation("Feature Successfully Deactivated.");
            else
                Utils.TraceWarning("Failed to deactivate Localization Feature.");
        }
    }

}
