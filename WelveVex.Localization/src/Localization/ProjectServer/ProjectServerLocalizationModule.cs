using WelveVex.HookingLibrary;
using WelveVex.HookingLibrary.Localizers;
using WelveVex.Localization.SharePoint;

namespace WelveVex.Localization.ProjectServer
{
    /// <summary>
    /// Localizer for Project Server in the w3wp.exe worker process; its hooks are the ones that
    /// SharePointHttpModule.CreateProjectServerHooks adds.
    /// </summary>
    public class ProjectServerLocalizationModule : BaseLocalizer
    {
        public override string Name
        {
            get { return "ProjectServer"; }
        }

        public override string Targets
        {
            get { return "w3wp.exe"; }
        }

        public override int ID
        {
            get { return 13; }
        }

        public override bool DoCreateHooks(HookingEngine engine)
        {
            return SharePointHttpModule.CreateProjectServerHooks();
        }

        public bool Inject()
        {
            return Activate();
        }
    }
}
