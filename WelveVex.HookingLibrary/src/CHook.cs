namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// The native ONET hooks of SharePoint. Their native library is not part of this build, so
    /// installing them only traces that they are skipped.
    /// </summary>
    public static class CHook
    {
        public static bool InstallOnetHooks()
        {
            Utils.TraceWarning("Native ONET hooks are not available in this process; skipped.");
            return false;
        }
    }
}
