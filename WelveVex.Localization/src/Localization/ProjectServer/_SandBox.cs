/*
 * Redirects Project Server behaviour through reflection and method hooking. GetTargetModule
 * registers CreateLookupTable here as the replacement for the business-layer
 * LookupTableConfig.CreateLookupTable. That replacement resolves the business-layer type by name
 * and invokes its CreateLookupTable with the same four arguments. The instance methods pass this
 * object to InvokeHelper to call a same-named method or read a named field, then read grid,
 * data-set or text box values from what comes back. Timesheet deletion parses the two date boxes
 * and queues a clean-up through the PSI timesheet service.
 */
using System;
using System.Reflection;
using System.Data;



using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Globalization;
using WelveVex.HookingLibrary;
using BlueRider.Sharepoint;
using Microsoft.Office.Project.PWA;
using Microsoft.Office.Project.PWA.Admin;
using System.Threading;
using Microsoft.Office.Project.PWA.GridStructs;
using Microsoft.Office.Project.PWA.CommonControls;
namespace WelveVex.Localization.ProjectServer
{
    public class _SandBox
    {
        public class test{
        }

        /// <summary>
        /// Parameters are typed as object and forwarded unchanged, in the order received, as the
        /// four-element argument array of the reflective call.
        /// </summary>
        public static void CreateLookupTable(object context,
            object lookupTableProxy,
            bool suppressPreviouslyExistingErrors,
            object table)
        {
            // The type is resolved by assembly-qualified name, so if it cannot be found
            // Type.GetType returns null and the GetMethod call on the next line throws.
            Type lut = Type.GetType("Microsoft.Office.Project.Server.BusinessLayer.LookupTableConfig," + ProjectServerAssemblyNames.Project_Server);
            MethodInfo mi = lut.GetMethod("CreateLookupTable");

            // Any return value of the invoked method is discarded, and exceptions raised inside it
            // arrive wrapped in a TargetInvocationException.
            mi.Invoke(lut, new object[] { context, lookupTableProxy, suppressPreviouslyExistingErrors, table });

        }

        /// <summary>
        /// Delegates to a method of the same name through InvokeHelper, passing the nullable
        /// resource and list values as they are, null included, and returns its result untyped.
        /// </summary>
        public object ReadTimeSheetsBetweenDatesTyped(Guid? resUID,
                DateTime startDate,
                DateTime finishDate,
                int? listSelect)
        {

            InvokeHelper helper = new InvokeHelper(this);
            object ret = helper.Invoke("ReadTimeSheetsBetweenDatesTyped", new object[] { resUID, startDate, finishDate, listSelect });
            return ret;

        }

        private System.Data.SqlClient.SqlDataAdapter CreateDataAdapterForDataSet(
            System.Data.DataSet typedDataSet, string[] tables, System.Data.SqlClient.SqlCommand sqlCommand)
        {
            System.Data.SqlClient.SqlDataAdapter daResults = new System.Data.SqlClient.SqlDataAdapter(sqlCommand);

            // The loop bounds come from the array itself, and the adapter names its result sets
            // Table, Table1, Table2 and so on, so for tables {"A","B","C"} the mappings are Table
            // to A, Table1 to B and Table2 to C.
            for (int i = tables.GetLowerBound(0); i <= tables.GetUpperBound(0); i++)
            {
                if (i == 0)
                    daResults.TableMappings.Add("Table", tables[i]);
                else
                    daResults.TableMappings.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Table{0}", i), tables[i]);
            }

            // Clone copies only the typed data set's schema, so the Fill goes into an empty copy;
            // the adapter with its table mappings is what the caller gets back.
            DataSet dataSet = typedDataSet.Clone();
            daResults.Fill(dataSet);
            return daResults;

        }

        public void PostProcessData()
        {
            InvokeHelper helper = new InvokeHelper(this);
            // The _ds field is read before the delegated PostProcessData runs, and if the field is
            // missing or is not a DataSet, the as cast yields null and ds.Tables throws.
            DataSet ds = helper.GetField("_ds") as DataSet;
            DataTable dataTable = ds.Tables[0];
            helper.Invoke("PostProcessData");
            // All reads from row zero stay inside the try, so an empty table, a missing column or
            // a DBNull start date is swallowed.
            try
            {

                string prdName = dataTable.Rows[0]["WPRD_RANGE"].ToString();
                DateTime prdStartDate = (DateTime)dataTable.Rows[0]["WPRD_START_DATE"];
                string tsStatusEnum = dataTable.Rows[0]["TS_STATUSEnum"].ToString();
                string tsStatus = dataTable.Rows[0]["TS_STATUS"].ToString();
                string tKey = dataTable.Rows[0]["TKey"].ToString();
            }
            catch
            {
            }
        }
        protected void OnLoadComplete(EventArgs e)
        {
            InvokeHelper hlp = new InvokeHelper(this);
            // The delegated OnLoadComplete runs before idGrid is fetched, and any failure reading
            // its first row is swallowed by the empty catch.
            hlp.Invoke("OnLoadComplete",  e);
            XmlGrid idGrid = (XmlGrid)hlp.GetField("idGrid");
            try
            {
                string tsStatusEnum = idGrid.Rows[0]["TS_NAME"].ToString();
                idGrid.Rows[0]["WPRD_RANGE"].ToString();
                idGrid.Rows[0]["TS_STATUS"].ToString();
                idGrid.Rows[0]["TS_NAME"].ToString();
                idGrid.Rows[0]["TS_COMMENTS"].ToString();
            }
            catch
            {
            }
        }
        public void DeleteTimesheets()
        {
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            InvokeHelper hlp = new InvokeHelper(this);
            TextBox timeSheetFromDateTextBox = (TextBox)hlp.GetField("timeSheetFromDate");
            TextBox timeSheetToDateTextBox = (TextBox)hlp.GetField("timeSheetToDate");

            // Both dates are parsed with the current thread's culture outside the try, so a blank
            // or malformed text box throws out of the method before any clean-up is queued.
            startDate = DateTime.Parse(timeSheetFromDateTextBox.Text, Thread.CurrentThread.CurrentCulture);
            endDate = DateTime.Parse(timeSheetToDateTextBox.Text, Thread.CurrentThread.CurrentCulture);

            try
            {
                // Only the queue call is guarded; a failed cleanup is traced as an error.
                Microsoft.Office.Project.PWA.PJContext.Current.PSI.TimeSheetWebService.QueueCleanUpTimesheets(startDate, endDate);
            }
            catch (System.Exception ex)
            {
                Utils.TraceError("Cannot clean up the timesheets: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Pairs the business-layer LookupTableConfig.CreateLookupTable in the Project Server
        /// assembly with this class's CreateLookupTable and returns the configured target.
        /// </summary>
        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly ta = new TargetAssembly(ProjectServerAssemblyNames.Project_Server);
            ta.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.Server.BusinessLayer.LookupTableConfig", "CreateLookupTable"),
                new ManagedMethodDef(typeof(_SandBox), "CreateLookupTable"));
            return ta;

        }
    }
}
