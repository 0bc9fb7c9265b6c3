namespace WelveVex.HookingLibrary.Localizers
{
    /// <summary>
    /// A localizer creates the hooks for one product. The injection service runs it in the
    /// processes named by Targets.
    /// </summary>
    public abstract class BaseLocalizer
    {
        public abstract string Name { get; }
        public abstract string Targets { get; }
        public abstract int ID { get; }
        public abstract bool DoCreateHooks(HookingEngine engine);

        /// <summary>
        /// Creates the hooks on the current engine and applies them.
        /// </summary>
        public bool Activate()
        {
            HookingEngine engine = HookingInstance.CurrentInstance.Engine;
            Utils.TraceStart("Activating localizer {0}", Name);
            bool res = DoCreateHooks(engine);
            res = engine.ApplyHooks() && res;
            Utils.TraceStop("Localizer {0} {1}", Name, res ? "activated" : "activated with errors");
            return res;
        }
    }
}
