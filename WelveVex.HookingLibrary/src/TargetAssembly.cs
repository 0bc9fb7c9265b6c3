using System.Collections.Generic;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// One hook: the target method is redirected to the replacement method.
    /// </summary>
    public class TargetHook
    {
        public ManagedMethodDef Target { get; private set; }
        public ManagedMethodDef Replacement { get; private set; }

        public TargetHook(ManagedMethodDef target, ManagedMethodDef replacement)
        {
            Target = target;
            Replacement = replacement;
        }
    }

    /// <summary>
    /// The hooks whose targets live in one assembly, named by its full name.
    /// </summary>
    public class TargetAssembly
    {
        public string AssemblyFullName { get; private set; }
        public List<TargetHook> Hooks { get; private set; }

        public TargetAssembly(string assemblyFullName)
        {
            AssemblyFullName = assemblyFullName;
            Hooks = new List<TargetHook>();
        }

        public void AddTargetHook(ManagedMethodDef target, ManagedMethodDef replacement)
        {
            Hooks.Add(new TargetHook(target, replacement));
        }
    }
}
