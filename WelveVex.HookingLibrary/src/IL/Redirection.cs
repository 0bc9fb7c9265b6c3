using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace WelveVex.HookingLibrary.IL
{
    /// <summary>
    /// Redirects a target method to a replacement through Harmony: the target's body becomes a
    /// call that passes every argument ("this" first for an instance method) to the replacement
    /// and returns its result.
    /// </summary>
    public static class Redirection
    {
        private static readonly Harmony harmony = new Harmony("WelveVex.HookingLibrary");
        private static readonly Dictionary<MethodBase, MethodInfo> replacements = new Dictionary<MethodBase, MethodInfo>();

        public static void Redirect(MethodBase target, MethodInfo replacement)
        {
            lock (replacements)
            {
                bool patched = replacements.ContainsKey(target);
                replacements[target] = replacement;
                if (patched)
                    harmony.Unpatch(target, HarmonyPatchType.Transpiler, harmony.Id);
                harmony.Patch(target, transpiler: new HarmonyMethod(typeof(Redirection).GetMethod("Transpiler", BindingFlags.NonPublic | BindingFlags.Static)));
            }
        }

        public static MethodInfo GetReplacement(MethodBase target)
        {
            lock (replacements)
            {
                MethodInfo replacement;
                return replacements.TryGetValue(target, out replacement) ? replacement : null;
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            MethodInfo replacement = replacements[original];
            int count = original.GetParameters().Length + (original.IsStatic ? 0 : 1);
            for (int i = 0; i < count; i++)
                yield return CodeInstruction.LoadArgument(i);
            yield return new CodeInstruction(OpCodes.Call, replacement);
            yield return new CodeInstruction(OpCodes.Ret);
        }
    }
}
