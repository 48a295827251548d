// Stand-in for Ninject (not served here): a kernel of type bindings (To<T>, ToMethod) that builds the bound
// types, and concrete classes such as controllers, through their constructors, each request anew.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Activation;
using Ninject.Syntax;

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
        Type Service { get; }
    }

    internal class Context : IContext
    {
        public IKernel Kernel { get; set; }
        public Type Service { get; set; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
        void ToMethod(Func<IContext, T> method);
    }
}

namespace Ninject
{
    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        object TryGet(Type service);
        IEnumerable<object> GetAll(Type service);
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, List<Func<IContext, object>>> bindings = new Dictionary<Type, List<Func<IContext, object>>>();

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingToSyntax<T>(this);
        }

        internal void AddBinding(Type service, Func<IContext, object> factory)
        {
            lock (bindings)
            {
                if (!bindings.ContainsKey(service))
                {
                    bindings[service] = new List<Func<IContext, object>>();
                }
                bindings[service].Add(factory);
            }
        }

        public object TryGet(Type service)
        {
            var factory = Factories(service).LastOrDefault();
            if (factory != null)
            {
                return factory(new Context { Kernel = this, Service = service });
            }
            if (service.IsClass && !service.IsAbstract && !service.ContainsGenericParameters)
            {
                return Create(service);
            }
            return null;
        }

        public IEnumerable<object> GetAll(Type service)
        {
            return Factories(service).Select(x => x(new Context { Kernel = this, Service = service })).ToList();
        }

        private List<Func<IContext, object>> Factories(Type service)
        {
            lock (bindings)
            {
                List<Func<IContext, object>> list;
                return bindings.TryGetValue(service, out list) ? list.ToList() : new List<Func<IContext, object>>();
            }
        }

        /// <summary>
        /// 用参数都能解析的、参数最多的构造函数创建实例
        /// </summary>
        internal object Create(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(x => x.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                var resolved = true;
                for (int i = 0; i < parameters.Length && resolved; i++)
                {
                    var parameterType = parameters[i].ParameterType;
                    // Value-type and string parameters are never resolved in this stub, even when
                    // a binding exists for their type, so any constructor taking one is skipped.
                    // Ninject resolves any bound type.
                    values[i] = parameterType.IsValueType || parameterType == typeof(string) ? null : TryGet(parameterType);
                    resolved = values[i] != null;
                }
                if (resolved)
                {
                    return constructor.Invoke(values);
                }
            }
            return null;
        }

        private class BindingToSyntax<T> : IBindingToSyntax<T>
        {
            private readonly StandardKernel kernel;

            public BindingToSyntax(StandardKernel kernel)
            {
                this.kernel = kernel;
            }

            public void To<TImplementation>() where TImplementation : T
            {
                kernel.AddBinding(typeof(T), ctx => kernel.Create(typeof(TImplementation)));
            }

            public void ToMethod(Func<IContext, T> method)
            {
                kernel.AddBinding(typeof(T), ctx => method(ctx));
            }
        }
    }
}
