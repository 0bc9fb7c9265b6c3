using Parnian.Library;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// The localization module as Parnian knows it; Name is its key among the configured modules.
    /// </summary>
    public class ParnianEntry : IModuleEntry
    {
        public string Name
        {
            get { return "WelveVex.Localization"; }
        }
    }
}
