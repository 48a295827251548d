// Stand-in for the WebActivator package (not served here): runs the methods that the site's assemblies name in
// [assembly: WebActivator.PreApplicationStartMethod] before the application starts, and those named in
// [assembly: WebActivator.ApplicationShutdownMethod] when its application domain unloads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivator.ActivationManager), "Run")]

namespace WebActivator
{
    public abstract class ActivationMethodAttribute : Attribute
    {
        protected ActivationMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class PreApplicationStartMethodAttribute : ActivationMethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ApplicationShutdownMethodAttribute : ActivationMethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    public static class ActivationManager
    {
        private static bool hasRun;

        public static void Run()
        {
            if (hasRun)
            {
                return;
            }
            hasRun = true;
            var assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>().ToList();
            foreach (var attribute in assemblies.SelectMany(x => x.GetCustomAttributes<PreApplicationStartMethodAttribute>()))
            {
                Invoke(attribute.Type, attribute.MethodName);
            }
            var shutdowns = assemblies.SelectMany(x => x.GetCustomAttributes<ApplicationShutdownMethodAttribute>()).ToList();
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => shutdowns.ForEach(x => Invoke(x.Type, x.MethodName));
        }

        private static void Invoke(Type type, string methodName)
        {
            type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
    }
}
