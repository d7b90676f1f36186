// Stand-in for MvvmCross 3's CrossCore (not served here): the IoC container and its static front Mvx,
// lazy singletons and constructor injection, main-thread dispatch, trace, exceptions and the plugin type.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.IoC;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        public static T Resolve<T>() where T : class => (T)MvxSimpleIoCContainer.Instance.Resolve(typeof(T));

        public static T GetSingleton<T>() where T : class => Resolve<T>();

        public static void RegisterSingleton<T>(T instance) where T : class =>
            MvxSimpleIoCContainer.Instance.RegisterSingleton(typeof(T), () => instance);

        public static void RegisterSingleton<T>(Func<T> constructor) where T : class =>
            MvxSimpleIoCContainer.Instance.RegisterLazySingleton(typeof(T), constructor);

        public static object IocConstruct(Type type) => MvxSimpleIoCContainer.Instance.IocConstruct(type);
    }
}

namespace Cirrious.CrossCore.IoC
{
    public class MvxSimpleIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static MvxSimpleIoCContainer Instance { get; private set; }

        public static MvxSimpleIoCContainer Initialize() => Instance = new MvxSimpleIoCContainer();

        public void RegisterSingleton(Type type, Func<object> resolver)
        {
            lock (_resolvers)
                _resolvers[type] = resolver;
        }

        public void RegisterLazySingleton(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor);
            RegisterSingleton(type, () => lazy.Value);
        }

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                    throw new MvxException("No registration for " + type.FullName);
            }
            return resolver();
        }

        /// <summary>Builds the type through its widest public constructor, resolving each parameter.</summary>
        public object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) =>
            types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types) =>
            types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));

        /// <summary>One instance per implementation, made on first resolve and shared by all its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> pairs)
        {
            foreach (var pair in pairs)
            {
                var implementation = pair.Key;
                var lazy = new Lazy<object>(() => Mvx.IocConstruct(implementation));
                foreach (var serviceType in pair.Value)
                    MvxSimpleIoCContainer.Instance.RegisterSingleton(serviceType, () => lazy.Value);
            }
        }
    }
}

namespace Cirrious.CrossCore.Core
{
    /// <summary>Registered by the platform's start; runs the action on its main (UI) thread.</summary>
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action) =>
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
    }
}

namespace Cirrious.CrossCore.Platform
{
    public interface IMvxJsonConverter
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
    }

    public static class MvxTrace
    {
        /// <summary>
        /// This stub writes each message straight to standard error, unlike MvvmCross, whose
        /// MvxTrace passes messages to the trace sink that the platform's setup registers.
        /// </summary>
        public static void Trace(string message) => Console.Error.WriteLine(message);
    }
}

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message)
        {
        }
    }

    public static class MvxExceptionExtensions
    {
        public static string ToLongString(this Exception exception) => exception.ToString();
    }
}

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }
}
