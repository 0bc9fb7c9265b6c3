// Does the servers' part for the hosted localization: SharePoint activates the feature on a web
// application, the injection service calls Inject() in the worker process, and then the servers'
// own code asks for dates, which the hooks give in the Persian calendar.
using System;
using System.Globalization;
using System.Web.Configuration;
using Microsoft.Office.Project.Conversion;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using WelveVex.HookingLibrary;
using WelveVex.Localization.ProjectServer;
using WelveVex.Localization.SharePoint;
using WelveVex.Localization.SharePoint.Features.Feature1;

class Program
{
    static void Main()
    {
        HookingInstance.CurrentInstance.Initialize();

        SPWebApplication webApp = new SPWebApplication("SharePoint - 80");
        new Feature1EventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature(webApp) });
        Console.WriteLine("Feature activated; module written to {0}", WebConfigurationManager.OpenWebConfiguration("/", webApp.Name).FilePath);

        Console.WriteLine("SharePoint localizer injected: {0}", new SharePointHttpModule().Inject());
        Console.WriteLine("Project Server localizer injected: {0}", new ProjectServerLocalizationModule().Inject());

        DateTime day = new DateTime(2023, 8, 11);
        SimpleDate local = new SimpleDate();
        SPIntlCal.JulianDayToLocal(SPCalendarType.Hijri, new IntlDate(day.Year, day.Month, day.Day).JDay, ref local, 0, 0);
        Console.WriteLine("SharePoint Hijri calendar, {0:yyyy-MM-dd}: {1}/{2}/{3}", day, local.Year, local.Month, local.Day);

        DateOptions options = new DateOptions("fa-IR", SPCalendarType.Hijri);
        options.ParseSelectedDate("20/05/1402");
        Console.WriteLine("DateOptions on {0}, 20/05/1402 selects {1}/{2}/{3}", options.Culture.DateTimeFormat.Calendar.GetType().Name,
            options.SelectedDate.Year, options.SelectedDate.Month, options.SelectedDate.Day);

        CultureInfo persian = new CultureInfo("fa-IR");
        DateConverter converter = new DateConverter(new TextConverter(persian, persian));
        Console.WriteLine("Project Server DateConverter, {0:yyyy-MM-dd}: {1}", day, converter.Format(day, "mm/dd/yyyy"));
    }
}
