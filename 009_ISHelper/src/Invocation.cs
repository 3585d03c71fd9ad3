using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IS.Helper
{
    /// <summary>
    /// Late-bound calls on automation objects created by ProgID. Where the machine has no COM
    /// class for the ProgID, a class of the loaded program marked [ProgId] with it is created.
    /// </summary>
    public static class Invocation
    {
        public static object GetInstance(string progId)
        {
            Type type = null;
            try
            {
                type = Type.GetTypeFromProgID(progId);
            }
            catch (Exception)
            {
            }
            if (type == null)
            {
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a =>
                    {
                        try { return a.GetTypes(); }
                        catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
                    })
                    .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                        .Cast<ProgIdAttribute>().Any(p => string.Equals(p.Value, progId, StringComparison.OrdinalIgnoreCase)));
            }
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>
        /// Reads a property; the third argument is the type to convert the value to, or else an
        /// index passed to the property (Item, name).
        /// </summary>
        public static object Get(object target, string property, object expectedOrIndex)
        {
            Type expected = expectedOrIndex as Type;
            object[] index = expected == null && expectedOrIndex != null ? new[] { expectedOrIndex } : null;
            object value = target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, index);
            if (value == null || expected == null || expected == typeof(object) || expected.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, expected);
        }

        public static void Set(object target, string property, object value)
        {
            target.GetType().InvokeMember(property, BindingFlags.SetProperty, null, target, new[] { value });
        }

        public static object Invoke(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
        }
    }

    /// <summary>
    /// Finds the automation object for a ProgID (see Invocation.GetInstance).
    /// </summary>
    public static class InstanceLocator
    {
        public static object GetInstance(string progId)
        {
            return Invocation.GetInstance(progId);
        }
    }
}
