/*
 * Redirects the Channel getter of Project Server's ChannelWrapper, closed over ITimeSheet, to a
 * replacement that returns the wrapper's private channel field read through reflection.
 * GetTargetModule builds the hook registration for the Project Server Administration assembly.
 */
using System;
using WelveVex.HookingLibrary;
using WelveVex.BlueRider.Attributes;
using Microsoft.Office.Project.Server;
using Microsoft.Office.Project.WebParts.ExchangeIntegration;
using Microsoft.Office.Project.Server.Communications;
using Microsoft.Office.Project.Server.Interfaces;
using BlueRider.Sharepoint;
using Microsoft.Office.Project.Server.Administration;

namespace WelveVex.Localization.ProjectServer
{
    public class _ChannelWrapper
    {
        public object get_Channel()
        {
            InvokeHelper helper = new InvokeHelper(this);
            return helper.GetField("channel");
        }

        public static TargetAssembly GetTargetModule()
        {
            TargetAssembly targetAssembly = new TargetAssembly(ProjectServerAssemblyNames.Project_Server_Administration);
            // The target type is written as a closed generic with its argument fully qualified, so
            // the hook names the ITimeSheet instantiation specifically.
            targetAssembly.AddTargetHook(
                new ManagedMethodDef("Microsoft.Office.Project.Server.ChannelWrapper`1[[Microsoft.Office.Project.Server.Interfaces.ITimeSheet, Microsoft.Office.Project.Server.Communications, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c]]", "get_Channel"),
                new ManagedMethodDef(typeof(_ChannelWrapper), "get_Channel")
                );

            return targetAssembly;
        }

        
    }
}
