using System;
using System.Linq;
using System.Reflection;

namespace WelveVex.HookingLibrary
{
    /// <summary>
    /// Names a method by its type and name. The type is either given or looked up by name in the
    /// target assembly; public and non-public, static and instance methods are found. Among
    /// overloads the one whose parameters match SignatureOf (or the replacement) is taken.
    /// </summary>
    public class ManagedMethodDef
    {
        private const BindingFlags AllMethods = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        public string TypeName { get; private set; }
        public Type Type { get; private set; }
        public string Method { get; private set; }
        public ManagedMethodDef SignatureOf { get; private set; }

        public ManagedMethodDef(string typeName, string method)
        {
            TypeName = typeName;
            Method = method;
        }

        public ManagedMethodDef(Type type, string method)
        {
            Type = type;
            TypeName = type.FullName;
            Method = method;
        }

        public ManagedMethodDef(string typeName, string method, ManagedMethodDef signatureOf)
            : this(typeName, method)
        {
            SignatureOf = signatureOf;
        }

        public override string ToString()
        {
            return TypeName + "." + Method;
        }

        /// <summary>
        /// Finds the method; the type comes from the assembly when it was given by name. Throws
        /// MissingMemberException when the type or the method does not exist.
        /// </summary>
        public MethodInfo Resolve(Assembly assembly, MethodInfo signatureHint)
        {
            Type type = Type ?? (assembly == null ? null : assembly.GetType(TypeName, false));
            if (type == null)
                throw new MissingMemberException(string.Format("Type '{0}' not found in '{1}'.", TypeName, assembly == null ? "" : assembly.FullName));
            if (SignatureOf != null)
                signatureHint = SignatureOf.Resolve(null, null);
            MethodInfo[] candidates = null;
            for (Type t = type; t != null && (candidates == null || candidates.Length == 0); t = t.BaseType)
                candidates = t.GetMethods(AllMethods).Where(m => m.Name == Method).ToArray();
            if (candidates.Length == 0)
                throw new MissingMemberException(TypeName, Method);
            if (candidates.Length == 1 || signatureHint == null)
                return candidates[0];
            Type[] wanted = signatureHint.GetParameters().Select(p => p.ParameterType).ToArray();
            MethodInfo match = candidates.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(wanted));
            if (match == null)
                throw new MissingMemberException(TypeName, Method + "(" + string.Join(", ", wanted.Select(w => w.Name)) + ")");
            return match;
        }
    }
}
