/*
 * Wraps the Parnian library's current global instance so its service can be installed, started,
 * stopped, uninstalled and checked, with a ParnianEntry module registered on it. Whether the
 * library is available is tested by one library read inside a try/catch, and most operations call
 * Ensure first, so a missing library shows up as an exception. Each operation follows the same
 * tracing pattern: TraceStart on entry, then TraceError, TraceUnindent and a rethrow on failure,
 * or TraceStop reporting success or failure. ConfigureParnian chains Install and Start, and
 * CheckParnian can call it for one repair attempt.
 */
using WelveVex.HookingLibrary;
using Parnian;
using System;

namespace WelveVex.HookingLibrary.ParnianHelpers
{
    public class ParnianHelper
    {

        /// <summary>
        /// Throws when the availability test fails. Otherwise it runs the test a second time and
        /// returns that result, so it returns true only after two passing tests.
        /// </summary>
        public bool Ensure()
        {
            if (!IsParnianAvailable())
                throw new Exception("Parnian is not available on this machine.");
            return IsParnianAvailable();
        }

        public bool Install()
        {
            bool ret = true;
            string method_name = "Install Parnian";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                Ensure();
                // An installed service is left as it is. In either branch the result is read back
                // from IsInstalled afterwards, so an Install call that fails without throwing
                // gives false and a warning rather than an exception.
                if (ParnianInstance.ServiceManagement.IsInstalled)
                {
                    Utils.TraceDebug("Parnian Service is already installed.");
                }
                else
                {
                    Utils.TraceDebug("Trying to install Parnian Service.");
                    ParnianInstance.ServiceManagement.Install();
                }
                ret = ParnianInstance.ServiceManagement.IsInstalled;
                if (!ret)
                    Utils.TraceWarning("Cannot Install Parnian Service.");
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                // The rethrow skips the TraceStop calls below, so on this path the traced section
                // is closed with TraceUnindent instead.
                Utils.TraceUnindent();
                throw;
            }

            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }



        /// <summary>
        /// Reads GlobalInstance.Current on every access with no cached copy, so every method here
        /// acts on whatever instance the library currently exposes.
        /// </summary>
        public Parnian.Library.GlobalInstance ParnianInstance
        {
            get { return Parnian.Library.GlobalInstance.Current; }
        }

        /// <summary>
        /// Any exception from reading the library's ChannelName reaches the caller's catch. Because
        /// "OK" is appended, a successful call yields a non-empty string even when ChannelName is
        /// null or empty.
        /// </summary>
        private string TestParnianLibraryCall()
        {
            string ret = Parnian.Library.Globals.ChannelName;
            ret += "OK";
            return ret;
        }

        public bool IsParnianAvailable()
        {
            string ret = null;
            try
            {
                ret = TestParnianLibraryCall();
            }
            catch (Exception)
            {

            }
            // A swallowed exception leaves ret null, which gives false. Any successful call
            // returns at least "OK", so the result is true exactly when the test call did not
            // throw.
            return !string.IsNullOrEmpty(ret);
        }

        internal bool Uninstall()
        {
            bool ret = true;
            string method_name = "Uninstall Parnian Service";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                // Unlike Install, this does not call Ensure first. If the library is missing, the
                // failure surfaces through ParnianInstance into the catch below.
                if (!ParnianInstance.ServiceManagement.IsInstalled)
                {
                    Utils.TraceDebug("Parnian Service is not installed.");
                }
                else
                {
                    Utils.TraceDebug("Trying to uninstall Parnian Service.");
                    ParnianInstance.ServiceManagement.Delete();
                }
                // Success means the service is no longer installed after the attempt, whether or
                // not Delete was called.
                ret = !ParnianInstance.ServiceManagement.IsInstalled;
                if (!ret)
                    Utils.TraceWarning("Cannot delete Parnian Service.");
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                Utils.TraceUnindent();
                throw;
            }
            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }

        private void _AddTraceSource(System.Diagnostics.TraceSource traceSourceGlobal)
        {
            // Hands the given TraceSource to the library's own tracing.
            Parnian.Library.GNTrace.AddTraceSource(traceSourceGlobal);
        }

        private void _init()
        {
            ParnianInstance.Initialize(Parnian.Library.GlobalInstance.InstanceType.Domain);
            ParnianInstance.ApplicationManagement.Start();
        }

        void TraceEvents_OnTrace(object sender, Parnian.Library.Trace.EventItem args)
        {
            // Relays a library trace item to Utils.TraceEvent with its type, ID and message, and
            // an empty string as the last argument.
            Utils.TraceEvent(args.Type, args.ID, args.Message, "");
        }


        public void Initialize()
        {
            // Returns silently when the library is unavailable, unlike the Ensure-based methods,
            // which throw.
            if (!IsParnianAvailable())
                return;
            _init();
        }

        internal bool Start()
        {
            bool ret = true;
            string method_name = "Start Parnian Service";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                Ensure();
                // A fresh ParnianEntry is registered before the service starts. The method's
                // result is the boolean returned by ServiceManagement.Start.
                ParnianInstance.ModulesManagement.Register(new ParnianEntry());
                ret = ParnianInstance.ServiceManagement.Start();
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                Utils.TraceUnindent();
                throw;
            }
            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }

        internal bool Stop()
        {
            bool ret = true;
            string method_name = "Stop Parnian Service";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                Ensure();
                // Unregisters by the Name of a new ParnianEntry. CheckParnian uses the same name
                // to look up the configured module.
                ParnianInstance.ModulesManagement.Unregister(new ParnianEntry().Name);
                ret = ParnianInstance.ServiceManagement.Stop();
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                Utils.TraceUnindent();
                throw;
            }
            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }

        public bool ConfigureParnian()
        {
            bool ret = true;
            string method_name = "TurnParnianOn";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                Ensure();
                Utils.TraceDebug("Installing Service");
                Install();
                Utils.TraceDebug("Starting Service");
                Start();
                // The return values of Install and Start are ignored, and success is decided only
                // by IsRunning afterwards. An exception from either call is traced and rethrown
                // there, then traced and rethrown again here.
                ret = ParnianInstance.ServiceManagement.IsRunning;
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                Utils.TraceUnindent();
                throw;
            }
            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }

        public bool CheckParnian(bool TryToRepair)
        {
            bool ret = true;
            string method_name = "CheckParnianIsOn";
            try
            {
                Utils.TraceStart("Start {0}", method_name);
                if (!IsParnianAvailable())
                {
                    Utils.TraceDebug("Parnian Library is not Installed.");
                    ret = false;
                }
                else if (!ParnianInstance.ServiceManagement.IsInstalled)
                {
                    Utils.TraceDebug("Parnian service is not installed.");
                    ret = false;
                }
                else if (!ParnianInstance.ServiceManagement.IsRunning)
                {
                    Utils.TraceDebug("Parnian service is not running");
                    ret = false;
                }
                else if (ParnianInstance.ModulesManagement.ConfiguredItems[new ParnianEntry().Name] == null)
                {
                    ret = false;
                    Utils.TraceDebug("Localization Module not configured in Parnian");
                }
                if (!ret)
                {
                    if (TryToRepair)
                    {
                        Utils.TraceDebug("Trying to repair parnian");
                        ConfigureParnian();
                        // Passing false limits repair to one attempt. For example, if the service
                        // is installed but stopped and TryToRepair is true, ConfigureParnian skips
                        // installation and starts the service, then the recheck runs. If the
                        // service still is not running, false is returned with no further repair.
                        ret = CheckParnian(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                Utils.TraceError("An error occured in {0}:{1}", method_name, ex.Message);
                Utils.TraceUnindent();
                throw;
            }
            if (ret)
                Utils.TraceStop("{0} Successfull", method_name);
            else
                Utils.TraceStop("{0} Failed.", method_name);
            return ret;
        }
    }
}
