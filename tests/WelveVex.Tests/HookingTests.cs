/*
 * Exercises the hooking engine end to end. Activation redirects static, instance and overloaded
 * SharePoint and Project Server methods to their replacements. An engine with unresolvable targets
 * traces each failure and still applies the rest. Re-injection and concurrent hook creation add no
 * duplicates. The Parnian service helper moves through check, repair and uninstall. The tests
 * share process-wide state through HookingInstance.CurrentInstance and the SharePointHttpModule
 * statics, so the ones that need hooks call Hosted.Activate first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BlueRider.Sharepoint;
using Microsoft.Office.Project.Conversion;
using Microsoft.Office.Project.PWA;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Parnian.Library;
using WelveVex.HookingLibrary;
using WelveVex.HookingLibrary.ParnianHelpers;
using WelveVex.Localization.ProjectServer;
using WelveVex.Localization.SharePoint;
using Xunit;

namespace WelveVex.Tests
{
    public class HookingTests
    {
        [Fact]
        public void Activation_redirects_static_instance_and_overloaded_targets()
        {
            Hosted.Activate();

            // Static: SharePoint's Hijri arithmetic now counts Persian dates.
            SimpleDate date = new SimpleDate();
            // IntlDate(2021, 3, 21) is Nowruz 2021, the first day of Persian year 1400. Its Julian
            // day must therefore map to 1400/1/1 and back again in the two asserts below.
            int nowruz = new IntlDate(2021, 3, 21).JDay;
            HijriCalendarImpl.JulianDayToDate(nowruz, ref date, 0, 0);
            Assert.Equal(new[] { 1400, 1, 1 }, new[] { date.Year, date.Month, date.Day });
            Assert.Equal(nowruz, HijriCalendarImpl.DateToJulianDay(1400, 1, 1, 0, 0));

            // Instance: the replacement runs with the context as "this" and reads its private
            // regional settings by name.
            PJContext context = new PJContext(new SPRegionalSettings { LocaleId = 1065, CalendarType = 6 });
            Assert.IsType<PersianCalendar>(context.LocaleCulture.DateTimeFormat.Calendar);

            // Overloads: each Parse goes to the replacement of its own signature.
            CultureInfo persian = new CultureInfo("fa-IR");
            DateConverter converter = new DateConverter(new TextConverter(persian, persian));
            // The parsed DateTime values are checked under the invariant culture. Text without a
            // time gets 08:00 from the default overload and 17:00 with MissingTimeAction.Finish.
            Hosted.InCulture(CultureInfo.InvariantCulture, () =>
            {
                Assert.Equal(new DateTime(2023, 8, 11, 8, 0, 0), converter.Parse("1402/05/20"));
                Assert.Equal(new DateTime(2023, 8, 11, 17, 0, 0), converter.Parse("1402/05/20", MissingTimeAction.Finish));
            });
        }

        [Fact]
        public void Targets_that_cannot_be_found_are_traced_and_skipped_while_the_others_apply()
        {
            // The engine mixes four targets: the sandbox module, a hook into an assembly that does
            // not exist, a hook to a method TextConverter does not have, and one real
            // get_DateFormat hook.
            HookingEngine engine = new HookingEngine();
            engine.AddModule(_SandBox.GetTargetModule());
            TargetAssembly missingAssembly = engine.AddAssembly("No.Such.Assembly");
            missingAssembly.AddTargetHook(new ManagedMethodDef("No.Such.Type", "Method"), new ManagedMethodDef(typeof(_TextConverter), "get_DateFormat"));
            TargetAssembly shared = engine.AddAssembly(typeof(TextConverter).Assembly.FullName);
            shared.AddTargetHook(new ManagedMethodDef(typeof(TextConverter).FullName, "NoSuchMethod"), new ManagedMethodDef(typeof(_TextConverter), "get_DateFormat"));
            shared.AddTargetHook(new ManagedMethodDef(typeof(TextConverter).FullName, "get_DateFormat"), new ManagedMethodDef(typeof(_TextConverter), "get_DateFormat"));

            using (Captured errors = new Captured(Utils.ErrorTraceSource))
            {
                // ApplyHooks returns false when any target fails. The trace still holds exactly
                // three lines, one per failed target. The resolvable get_DateFormat hook adds no
                // line and is still applied, as the last assertion shows.
                Assert.False(engine.ApplyHooks());
                Assert.Contains(errors.Lines, l => l.Contains("LookupTableConfig"));
                Assert.Contains(errors.Lines, l => l.Contains("No.Such.Assembly"));
                Assert.Contains(errors.Lines, l => l.Contains("NoSuchMethod"));
                Assert.Equal(3, errors.Lines.Count);
            }

            // The hook that was found applies: under a Persian thread culture the converter's
            // date format follows it.
            CultureInfo persian = global::BlueRider.Sharepoint.PersianCalendarHelper.SetPersianCalendar(new CultureInfo("fa-IR"), new DateTimeFormatInfo());
            Hosted.InCulture(persian, () =>
                Assert.IsType<PersianCalendar>(new TextConverter(new CultureInfo("en-US"), persian).DateFormat.Calendar));
        }

        [Fact]
        public void Injecting_again_replaces_the_Project_Server_hooks_instead_of_adding_them()
        {
            Hosted.Activate();
            // Counts the hooks across all engine modules whose target type is DateConverter. Seven
            // are expected after activation, and a second Inject must leave the same number, so it
            // replaces the module's hooks rather than appending to them.
            Func<int> dateConverterHooks = () => HookingInstance.CurrentInstance.Engine.Modules
                .SelectMany(m => m.Hooks).Count(h => h.Target.TypeName == typeof(DateConverter).FullName);
            int hooks = dateConverterHooks();
            Assert.Equal(7, hooks);
            Assert.True(new ProjectServerLocalizationModule().Inject());
            Assert.Equal(hooks, dateConverterHooks());
        }

        [Fact]
        public void A_caller_that_waited_for_the_first_creation_of_the_SharePoint_hooks_adds_none()
        {
            Hosted.Activate();
            InvokeHelper module = new InvokeHelper(null, typeof(SharePointHttpModule));
            HookingEngine engine = new HookingEngine();
            Thread second = new Thread(() => SharePointHttpModule.CreateSharePointHooks(engine));
            // Holding SynchRoot with SharePointHooksCreated reset to false lets the second thread
            // pass the flag check and then block on the lock. Setting the flag back to true before
            // releasing means the thread must re-check under the lock and return without adding
            // modules to its engine.
            lock (module.StaticGetField("SynchRoot"))
            {
                module.SetField("SharePointHooksCreated", false);
                second.Start();
                // WaitSleepJoin shows the thread is blocked on the lock. SpinUntil gives up after
                // 5000 ms, and the assert then fails instead of hanging.
                Assert.True(SpinWait.SpinUntil(() => second.ThreadState == ThreadState.WaitSleepJoin, 5000));
                module.SetField("SharePointHooksCreated", true);
            }
            second.Join();
            Assert.Empty(engine.Modules);
        }

        [Fact]
        public void Parnian_check_fails_on_a_fresh_service_repair_configures_it_and_uninstall_removes_it()
        {
            ParnianHelper helper = new ParnianHelper();
            // Stop and Uninstall put the service in a not-installed state, whatever earlier runs
            // left behind.
            helper.Stop();
            Assert.True(helper.Uninstall());

            // Without repair the check reports false, and Start fails while nothing is installed.
            // With repair the check installs and starts the service and registers the ParnianEntry
            // module configuration.
            Assert.False(helper.CheckParnian(false));
            Assert.False(helper.Start());

            Assert.True(helper.CheckParnian(true));
            Assert.True(GlobalInstance.Current.ServiceManagement.IsInstalled);
            Assert.True(GlobalInstance.Current.ServiceManagement.IsRunning);
            Assert.NotNull(GlobalInstance.Current.ModulesManagement.ConfiguredItems[new ParnianEntry().Name]);

            Assert.True(helper.Uninstall());
            Assert.False(GlobalInstance.Current.ServiceManagement.IsInstalled);
            Assert.False(helper.CheckParnian(false));
        }
    }
}
