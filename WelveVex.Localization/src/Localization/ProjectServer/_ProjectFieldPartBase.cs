/*
 * Supplies Project Web App field-part replacements. ToDateString formats dates as short dates and,
 * for a Persian thread culture, first switches to the calendar set up by PersianCalendarHelper.
 * AddWorkspaceOnLoadStatement forwards to the hooked method by name, and GetTargetModule returns a
 * target for the PWA assembly with no hooks added.
 */
using System;
using WelveVex.BlueRider.Attributes;
using WelveVex.HookingLibrary;
using Microsoft.Office.Project.Server.PWA.WebParts;
using System.Globalization;
using System.Threading;
using BlueRider.Sharepoint;

namespace WelveVex.Localization.ProjectServer
{
    class _ProjectFieldPartBase 
    {
        [Rider("Microsoft.Office.Project.PWA.WebParts.ProjectFieldPartBase.ToDateString")]
        public static string ToDateString(DateTime timeValue)
        {
            if (Thread.CurrentThread.CurrentCulture.LCID == 1065)
            {
                // This replaces the thread's culture itself, so later formatting on the same
                // thread also sees the changed culture.
                Thread.CurrentThread.CurrentCulture = PersianCalendarHelper.SetPersianCalendar(Thread.CurrentThread.CurrentCulture, new DateTimeFormatInfo());
            }
            return timeValue.ToString("d", Thread.CurrentThread.CurrentCulture);
        }

        public void AddWorkspaceOnLoadStatement(string stmt)
        {
            InvokeHelper me = new InvokeHelper(this);
            object q1 = me.GetField("sbOnLoad");
            me.Invoke("AddWorkspaceOnLoadStatement", stmt);
        }
        
        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly tg = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_PWA);

            return tg;
        }
    }
}
