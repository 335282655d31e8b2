/*
 * Implements CommonServiceLocator's IServiceLocator over a MEF CompositionContainer, plus a
 * dictionary of manually registered singletons keyed by type. Initiate must run before Instance is
 * read, or Instance throws. Generic lookups check the registered singletons first and otherwise
 * fall back to the container. Lookups by Type reach the generic methods through reflection, and
 * keyed lookups throw NotSupportedException.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace Evleria.Galrolix.TextureGenerator.Services.Mef
{
    public class MefServiceLocator : IServiceLocator
    {
        private readonly CompositionContainer container;
        private readonly MethodInfo getAllInstances;
        private readonly MethodInfo getInstance;
        private static volatile object singletonLock = new Object();
        private static MefServiceLocator instance = null;
        private Dictionary<Object, Object> singletonServices;
       
        public static MefServiceLocator Instance
        {
            get
            {
                if (instance == null)
                    throw new InvalidOperationException("MEFServiceLocator not initialized");

                return instance;
            }
        }

        public static void Initiate(CompositionContainer container)
        {
            // The unlocked check skips locking once the locator exists. The locked recheck stops
            // two racing callers from both constructing it. Any later call, even with a different
            // container, is ignored.
            if (instance != null)
                return;

            lock (singletonLock)
            {
                if (instance != null)
                    return;

                instance = new MefServiceLocator(container);
            }
        }

        private MefServiceLocator(CompositionContainer container)
        {
            this.container = container;
            // GetMethod with a generic parameter count of 1 and no parameters selects the generic
            // overload rather than the one taking a Type; MakeGenericMethod later closes it over
            // the requested type.
            this.getAllInstances = GetType().GetMethod("GetAllInstances", 1, Type.EmptyTypes);
            this.getInstance = GetType().GetMethod("GetInstance", 1, Type.EmptyTypes);
            instance = this;
            singletonServices = new Dictionary<Object, Object>();
        }

        /// <summary>
        /// Consults only the registered singletons and never the container, and throws if the type
        /// was not registered.
        /// </summary>
        public T1 Resolve<T1>() where T1 : class
        {
            if (!singletonServices.ContainsKey(typeof(T1)))
            {
                throw new KeyNotFoundException("Cannot resolve service, service not registered");
            }
            return (T1)singletonServices[typeof(T1)];
        }

        /// <summary>
        /// The key is T1 as written at the call site, not the instance's runtime type. For example,
        /// RegisterServiceByInstance&lt;IFoo&gt;(foo) can be found only as IFoo. Registering the
        /// same type twice throws.
        /// </summary>
        public void RegisterServiceByInstance<T1>(T1 instance) where T1: class
        {
            if (singletonServices.ContainsKey(typeof(T1)))
            {
                throw new Exception(string.Format("Signleton instance for interface type {0} allready in use", typeof(T1)));
            }
            singletonServices.Add(typeof(T1), instance);
        }
         
        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            MethodInfo generic = getAllInstances.MakeGenericMethod(serviceType);
            return (IEnumerable<object>)generic.Invoke(this, null);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return this.container.GetExportedValues<TService>();
        }

        public object GetInstance(Type serviceType)
        {
            MethodInfo generic = getInstance.MakeGenericMethod(serviceType);
            // Reflection wraps any exception thrown by the generic method in a
            // TargetInvocationException.
            return generic.Invoke(this, null);
        }

        public object GetInstance(Type serviceType, string key)
        {
            throw new NotSupportedException();
        }

        public TService GetInstance<TService>()
        {
            if (singletonServices.ContainsKey(typeof(TService)))
            {
                return (TService)singletonServices[typeof(TService)];
            }

            // MEF's GetExport<T> requires exactly one matching export and throws if there are none
            // or several.
            return this.container.GetExport<TService>().Value;
        }

        public TService GetInstance<TService>(string key)
        {
            throw new NotSupportedException();
        }

        public object GetService(Type serviceType)
        {
            return GetInstance(serviceType);
        }

        public bool IsRegistered<T>()
        {
            return singletonServices.ContainsKey(typeof(T));
        }
    }
}
