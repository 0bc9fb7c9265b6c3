/*
 * Builds a new TargetAssembly from ProjectServerAssemblyNames.Project_Server_Library each time
 * GetTargetModule is called.
 */
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.ProjectServer
{
    class _PSSupportedLanguages
    {
        public static TargetAssembly GetTargetModule()
        {
            return new TargetAssembly(ProjectServerAssemblyNames.Project_Server_Library);
        }
    }
}
