using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace BlueRider.Sharepoint
{
    /// <summary>
    /// Reaches the members of a target object, or of a type for statics, by name: public and
    /// non-public, searching the base types too. Out and ref values come back in the argument
    /// array, and an invoked member's own exception comes out as itself.
    /// </summary>
    public class InvokeHelper
    {
        private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
        private readonly object target;
        private readonly Type type;

        public InvokeHelper(object target)
            : this(target, null)
        {
        }

        public InvokeHelper(object target, Type type)
        {
            this.target = target;
            this.type = type ?? target.GetType();
        }

        private IEnumerable<Type> Hierarchy
        {
            get
            {
                for (Type t = type; t != null; t = t.BaseType)
                    yield return t;
            }
        }

        private FieldInfo FindField(string name)
        {
            FieldInfo field = Hierarchy.Select(t => t.GetField(name, AllMembers)).FirstOrDefault(f => f != null);
            if (field == null)
                throw new MissingFieldException(type.FullName, name);
            return field;
        }

        public object GetField(string name)
        {
            return FindField(name).GetValue(target);
        }

        public void SetField(string name, object value)
        {
            FindField(name).SetValue(target, value);
        }

        public object StaticGetField(string name)
        {
            return FindField(name).GetValue(null);
        }

        public object GetProperty(string name)
        {
            PropertyInfo property = Hierarchy.Select(t => t.GetProperty(name, AllMembers)).FirstOrDefault(p => p != null);
            if (property == null)
                throw new MissingMemberException(type.FullName, name);
            return Call(property.GetGetMethod(true), target, new object[0]);
        }

        public object Invoke(string name, params object[] args)
        {
            return Call(FindMethod(name, args), target, args);
        }

        public object InvokeStatic(string name, params object[] args)
        {
            return Call(FindMethod(name, args), null, args);
        }

        public object InvokeByRef(string name, ref object[] args)
        {
            return Call(FindMethod(name, args), target, args);
        }

        public object InvokeByRef(string name, ref object[] args, ParameterModifier modifiers)
        {
            return Call(FindMethod(name, args), target, args);
        }

        public object InvokeStaticByRef(string name, ref object[] args)
        {
            return Call(FindMethod(name, args), null, args);
        }

        public object InvokeByOut(string name, object[] args, ParameterModifier modifiers)
        {
            return Call(FindMethod(name, args), target, args);
        }

        /// <summary>
        /// The first method of that name, from the most derived type up, whose parameters take
        /// the arguments.
        /// </summary>
        private MethodInfo FindMethod(string name, object[] args)
        {
            args = args ?? new object[0];
            MethodInfo method = Hierarchy.SelectMany(t => t.GetMethods(AllMembers))
                .FirstOrDefault(m => m.Name == name && Accepts(m.GetParameters(), args));
            if (method == null)
                throw new MissingMethodException(type.FullName, name);
            return method;
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
                return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                if (parameterType.IsByRef)
                    parameterType = parameterType.GetElementType();
                if (args[i] == null ? (parameterType.IsValueType && !parameters[i].ParameterType.IsByRef && Nullable.GetUnderlyingType(parameterType) == null) : !parameterType.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }

        private static object Call(MethodInfo method, object obj, object[] args)
        {
            try
            {
                return method.Invoke(method.IsStatic ? null : obj, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
