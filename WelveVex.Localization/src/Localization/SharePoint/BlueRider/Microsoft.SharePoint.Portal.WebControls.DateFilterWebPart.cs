/*
 * Replaces DateFilterWebPart.GetUserSelectedValues so that the filter value comes from the date
 * picker, formatted in the current culture. GetTargetModule registers the hook in the assembly
 * that defines DateFilterWebPart.
 */
using System;
using Microsoft.SharePoint.Portal.WebControls;
using WelveVex.HookingLibrary;
using System.Globalization;
using BlueRider.Sharepoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
namespace WelveVex.Localization.SharePoint.BlueRider
{
    public class MyDateFilterWebPart
    {

        protected string[] GetUserSelectedValues()
        {
            InvokeHelper helper = new InvokeHelper(this);
            helper.Invoke("EnsureChildControls");
            DateTimeControl dateTimeControl = helper.GetField("datePicker") as DateTimeControl;
            string[] strArray = null;
            // Returns null when the picker field is missing, empty or invalid, and otherwise a
            // one-element array.
            if ((dateTimeControl != null) && (!dateTimeControl.IsDateEmpty && dateTimeControl.IsValid))
            {
                
                DateTime selectedDate = dateTimeControl.SelectedDate;
                // A value at exactly midnight yields the date alone, while any other time, such as
                // 14:30, adds HH:mm:ss with escaped colons, so ':' stays literal instead of
                // becoming the culture's time separator.
                string persianFormat = (selectedDate.TimeOfDay.Ticks == 0) ? "yyyy-MM-dd" : "yyyy-MM-dd HH\\:mm\\:ss";
                // Formatting with CurrentCulture uses that culture's calendar, so a
                // Persian-calendar culture gives a Persian year, month and day.
                string value = selectedDate.ToString(persianFormat, CultureInfo.CurrentCulture);
                strArray = new string[] { value };
            }
            return strArray;
        }



        public static TargetAssembly GetTargetModule()
        {
            
             
            TargetAssembly tg = new TargetAssembly(
                typeof(DateFilterWebPart).Assembly.FullName);
            tg.AddTargetHook(
                new ManagedMethodDef("Microsoft.SharePoint.Portal.WebControls.DateFilterWebPart", "GetUserSelectedValues"),
                new ManagedMethodDef(typeof(MyDateFilterWebPart), "GetUserSelectedValues"));
            return tg;
            
        }
       
    }
}
