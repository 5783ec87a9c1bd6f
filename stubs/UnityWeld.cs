// Stand-in for UnityWeld's binding: [Binding] marks what a view binds to, and the host plays the
// view: it calls a bound method by name (a click) and reads a bound property.
using System;
using System.Reflection;

namespace UnityWeld.Binding
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class BindingAttribute : Attribute { }

    public static class BoundView
    {
        /// <summary>Calls the [Binding] method of that name, as a bound button's click does.</summary>
        public static void Click(object viewModel, string methodName) => Bound(viewModel, methodName).Invoke(viewModel, null);

        /// <summary>Reads the [Binding] property of that name.</summary>
        public static object Read(object viewModel, string propertyName)
            => viewModel.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public)?.GetValue(viewModel);

        static MethodInfo Bound(object viewModel, string name)
        {
            var method = viewModel.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public);
            if (method == null || !method.IsDefined(typeof(BindingAttribute)))
                throw new MissingMethodException(viewModel.GetType().Name, name);
            return method;
        }
    }
}
