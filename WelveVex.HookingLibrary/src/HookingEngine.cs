/*
 * Keeps a lock-guarded list of target assemblies, each carrying its hooks, and redirects each
 * hook's target method to its replacement. Callers first add modules with AddAssembly or
 * AddModule, then call ApplyHooks. ApplyHooks loads each assembly by full name and resolves the
 * replacement before the target, because the replacement doubles as the overload hint for the
 * target. Hooks whose target already reports the same replacement are skipped, so ApplyHooks can
 * run again after more modules are added. A failing module or hook is traced and turns the result
 * false without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WelveVex.HookingLibrary.IL;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// Collects the target assemblies and their hooks, and applies every added hook once.
    /// </summary>
    public class HookingEngine
    {
        private readonly List<TargetAssembly> modules = new List<TargetAssembly>();
        private readonly object syncRoot = new object();

        public IList<TargetAssembly> Modules
        {
            // A copy is returned so callers can enumerate it while other threads add modules; the
            // copy still holds the same TargetAssembly objects.
            get { lock (syncRoot) return modules.ToList(); }
        }

        /// <summary>
        /// The module starts empty and the caller fills it through the returned object; ApplyHooks
        /// reads Hooks only when it runs, so hooks added before that call are applied.
        /// </summary>
        public TargetAssembly AddAssembly(string assemblyFullName)
        {
            TargetAssembly module = new TargetAssembly(assemblyFullName);
            AddModule(module);
            return module;
        }

        public void AddModule(TargetAssembly module)
        {
            AddModule(module, false);
        }

        /// <summary>
        /// With replace, hooks already added for the same target methods are dropped first, so a
        /// module added again does not hook twice.
        /// </summary>
        public void AddModule(TargetAssembly module, bool replace)
        {
            lock (syncRoot)
            {
                if (replace)
                {
                    // Only the new module's hooks present at this moment are compared. Parse1 and
                    // Parse2 both target DateConverter.Parse but differ in replacement name, so
                    // replacing one leaves the other.
                    foreach (TargetAssembly existing in modules)
                        existing.Hooks.RemoveAll(old => module.Hooks.Any(hook => SameTarget(existing, old, module, hook)));
                }
                // Modules are never removed, even when the replace step leaves an earlier one with
                // no hooks.
                modules.Add(module);
            }
        }

        /// <summary>
        /// Matching is by names only; the Type objects and SignatureOf of the definitions are not
        /// compared.
        /// </summary>
        private static bool SameTarget(TargetAssembly a, TargetHook x, TargetAssembly b, TargetHook y)
        {
            return a.AssemblyFullName == b.AssemblyFullName
                && x.Target.TypeName == y.Target.TypeName
                && x.Target.Method == y.Target.Method
                && x.Replacement.TypeName == y.Replacement.TypeName
                && x.Replacement.Method == y.Replacement.Method;
        }

        /// <summary>
        /// Redirects every added hook that is not in place yet. A target that cannot be found is
        /// traced as an error and skipped; the others still apply. Returns false when any failed.
        /// </summary>
        public bool ApplyHooks()
        {
            bool res = true;
            lock (syncRoot)
            {
                Utils.TraceStart("Applying hooks");
                foreach (TargetAssembly module in modules)
                {
                    Assembly assembly = null;
                    try
                    {
                        assembly = Assembly.Load(module.AssemblyFullName);
                    }
                    catch (Exception ex)
                    {
                        // A module with no hooks that fails to load is skipped without affecting
                        // the result.
                        if (module.Hooks.Count > 0)
                        {
                            res = false;
                            Utils.TraceError("Cannot load target assembly {0}: {1}", module.AssemblyFullName, ex.Message);
                        }
                        continue;
                    }
                    foreach (TargetHook hook in module.Hooks)
                    {
                        try
                        {
                            // Resolved with no assembly, so the replacement must be defined with a
                            // Type; a name-only replacement throws MissingMemberException here.
                            MethodInfo replacement = hook.Replacement.Resolve(null, null);
                            MethodInfo target = hook.Target.Resolve(assembly, replacement);
                            // Activate on each localizer calls ApplyHooks on the shared engine, so
                            // this check keeps earlier localizers' hooks from being redirected
                            // again.
                            if (Redirection.GetReplacement(target) == replacement)
                                continue;
                            Redirection.Redirect(target, replacement);
                            Utils.TraceDebug("Hooked {0} to {1}", hook.Target, hook.Replacement);
                        }
                        catch (Exception ex)
                        {
                            // The loop goes on, so the remaining hooks are still tried.
                            res = false;
                            Utils.TraceError("Cannot hook {0} to {1}: {2}", hook.Target, hook.Replacement, ex.Message);
                        }
                    }
                }
                Utils.TraceStop(res ? "Hooks applied" : "Some hooks could not be applied");
            }
            return res;
        }
    }
}
