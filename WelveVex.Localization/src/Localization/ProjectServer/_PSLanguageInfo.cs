/*
 * Stands in for Project Server language lookups: it reports LCIDs 1065 and 1033 as installed and
 * resolves a requested LCID against the private installed-language dictionary, with the default
 * pinned to 1033.
 */
using System;
using System.Collections.Generic;
using WelveVex.HookingLibrary;
using WelveVex.HookingLibrary.IL;
using WelveVex.BlueRider.Attributes;

namespace WelveVex.Localization.ProjectServer
{
    class _PSLanguageInfo
    {
        public int[] ListInstalledLanguages()
        {
            return new int[] { 1065,1033};
        }
        public int GetBestLcid(int lcid, bool useDefaultIfNone) 
        {
            global::BlueRider.Sharepoint.InvokeHelper helper = new global::BlueRider.Sharepoint.InvokeHelper(this);
            
            Dictionary<int, int> languages = (Dictionary<int, int>)helper.GetField("m_AllInstalledLanguages");
            
            int defaultLcid = (int)helper.GetField("m_DefaultLcid");
            // The default field is overwritten with 1033 on every call, so later reads of
            // m_DefaultLcid see 1033 whatever it held before.
            helper.SetField("m_DefaultLcid", 1033);
            if (defaultLcid != 1033)
                defaultLcid = 1033;

            if (lcid <= 0)
            {
                if (!useDefaultIfNone)
                    return -1;
                else
                    return defaultLcid;
            }

            if (languages.ContainsKey(lcid))
                return lcid;
            Int32 newLcid = lcid;


            if (languages.ContainsKey(newLcid))
                return newLcid;
            else
            {
                // For example, LCID 1036 absent from the dictionary gives 1033 when
                // useDefaultIfNone is true and -1 when it is false.
                if (!useDefaultIfNone)
                    return -1;
                return defaultLcid;
            }
        }

        public static TargetAssembly GetTargetModule()
        {
            // No hooks are added, so the returned module names the target assembly only.
            TargetAssembly module = new TargetAssembly(ProjectServerAssemblyNames.Project_Server);
            return module;
        }
    }
}
