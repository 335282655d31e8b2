/*
 * Provides a process-wide service locator that fills itself on first use. The first read of
 * Instance builds the locator under a lock. Its constructor calls AutoRegister, which creates one
 * instance of each type in this assembly marked with AutoRegisterSingleton and stores it under the
 * interface the attribute names. Lookups check the singleton map first, then the factory map, and
 * throw when neither holds the type. More singletons can be added with RegisterServiceByInstance,
 * which rejects a second instance for the same type.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Evleria.Galrolix.TextureGenerator.Configuration;

/// <summary> 
/// Singleton Autoregistration attribute 
/// </summary> 
internal class AutoRegisterSingleton : Attribute
{
    public string InterfaceName { get; set; }
    /// <summary>
    /// The name is passed to Type.GetInterface on the marked type, so it must be a name such as
    /// nameof produces for an interface that type implements.
    /// </summary>
    public AutoRegisterSingleton(string interfaceName) => InterfaceName = interfaceName;
}


/// <summary>  
/// A configurable service locator. 
/// </summary>  
internal class ServiceLocator
{
    ///<summary>  
    ///Singleton locking object  
    ///</summary>  
    private static volatile object singletonLock = new();
    ///<summary>  
    ///Singleton instance  
    ///</summary>  
    private static ServiceLocator? instance = null;

    ///<summary>  
    ///Service activators  
    ///</summary>  
    private Dictionary<object, object> singletonServices;

    /// <summary>
    /// Type to a delegate that runs on every lookup, giving a new object per call when no singleton
    /// is stored for that type.
    /// </summary>
    private Dictionary<object, Func<object>> serviceFactories;

    /// <summary>  
    /// Gets the single instance of this service locator.  
    /// </summary>  
    public static ServiceLocator Instance
    {
        // Double-checked locking: the unlocked check serves the common case, and the second check
        // inside the lock stops two threads that both saw null from building two locators.
        get
        {
            //Implementing thread safe singleton pattern  
            if (instance != null)
            {
                return instance;
            }

            lock (singletonLock)
            {
                if (instance != null)
                {
                    return instance;
                }

                instance = new ServiceLocator();
                return instance;
            }
        }
    }

    /// <summary>  
    /// Initializes a new instance of the <see cref="ServiceLocator"/> class.  
    /// </summary>  
    private ServiceLocator()
    {
        singletonServices = [];
        serviceFactories = [];
        // Runs inside the lock on first access, so every auto-registered instance exists before
        // Instance returns.
        AutoRegister.Register(this);
    }

    ///<summary>  
    ///Register a service, using its instance for the singleton instance.
    ///</summary>  
    public void RegisterServiceByInstance<T>(T instance) where T : class
    {

        // Keyed by T as written, so registering under an interface and under its concrete class
        // gives two separate entries; a repeat for the same T throws.
        if (singletonServices.ContainsKey(typeof(T)))
        {
            throw new Exception($"Signleton instance for interface type {typeof(T)} allready in use");
        }

        singletonServices.Add(typeof(T), instance);
    }

    ///<summary>
    ///Register a service, using its instance for the singleton instance.
    ///</summary>
    internal void RegisterService(Type interfaceType, object instance)
    {
        if (singletonServices.ContainsKey(interfaceType))
        {
            throw new Exception($"Signleton instance for interface type {interfaceType} allready in use");
        }

        singletonServices.Add(interfaceType, instance);
    }

    ///<summary> 
    ///Request the service registered for the requested type. 
    ///</summary> 
    public T Resolve<T>() where T : class
    {

        // Only the singleton map is consulted here, whereas GetInstance also falls back to
        // factories.
        if (!singletonServices.ContainsKey(typeof(T)))
        {
            throw new KeyNotFoundException("Cannot resolve service, service not registered");
        }

        return (T)singletonServices[typeof(T)];


    }

    ///<summary> 
    ///Request the service registered for the requested type. 
    ///</summary>
    public object GetInstance(Type serviceType)
    {
        if (singletonServices.TryGetValue(serviceType, out object? value))
            return value;

        if (serviceFactories.TryGetValue(serviceType, out Func<object>? factory))
            return factory();

        throw new ArgumentException();
    }

    /// <summary>
    /// The key is not consulted; lookup is by type alone, the same as in the overload without a
    /// key.
    /// </summary>
    public object GetInstance(Type serviceType, string key)
    {
        if (singletonServices.TryGetValue(serviceType, out object? value))
            return value;

        if (serviceFactories.TryGetValue(serviceType, out Func<object>? factory))
            return factory();

        throw new ArgumentException();
    }

    /// <summary>
    /// Yields zero, one or two items: the stored singleton first, then a newly built object if a
    /// factory exists as well.
    /// </summary>
    public IEnumerable<object> GetAllInstances(Type serviceType)
    {
        if (singletonServices.ContainsKey(serviceType))
            yield return singletonServices[serviceType];
        if (serviceFactories.ContainsKey(serviceType))
            yield return serviceFactories[serviceType]();
    }

    public TService GetInstance<TService>()
    {
        if (singletonServices.TryGetValue(typeof(TService), out object? value))
            return (TService)value;

        if (serviceFactories.TryGetValue(typeof(TService), out Func<object>? factory))
            return (TService)factory();

        throw new ArgumentException();
    }

    public TService GetInstance<TService>(string key)
    {
        if (singletonServices.TryGetValue(typeof(TService), out object? value))
            return (TService)value;

        if (serviceFactories.TryGetValue(typeof(TService), out Func<object>? factory))
            return (TService)factory();

        throw new ArgumentException();
    }

    public IEnumerable<TService> GetAllInstances<TService>()
    {
        if (singletonServices.ContainsKey(typeof(TService)))
            yield return (TService)singletonServices[typeof(TService)];
        if (serviceFactories.ContainsKey(typeof(TService)))
            yield return (TService)serviceFactories[typeof(TService)]();
    }

    public object GetService(Type serviceType)
    {
        if (singletonServices.TryGetValue(serviceType, out object? value))
            return value;

        if (serviceFactories.TryGetValue(serviceType, out Func<object>? factory))
            return factory();

        throw new ArgumentException();
    }


    /// <summary>
    /// Factories don't count here, so this can return false for a type that GetInstance still
    /// resolves.
    /// </summary>
    public bool IsRegistered<T>()
    {
        return singletonServices.ContainsKey(typeof(T));
    }
}

/// <summary>
/// Static helper class for Autoregistration. Don't use this class directly, call its Register() extension method only.
/// </summary>
internal static class AutoRegister
{
    /// <summary>
    /// Each marked type needs a public parameterless constructor and must implement the interface
    /// named in its attribute. A missing interface gives a null key, and a repeated interface hits
    /// the duplicate check; either way RegisterService throws and the locator is not built.
    /// </summary>
    public static void Register(this ServiceLocator locator)
    {
        System.Reflection.Assembly.GetAssembly(typeof(ServiceLocator))
                .GetTypes()
                .Where(X => X.GetCustomAttributes(true)
                             .OfType<AutoRegisterSingleton>()
                             .Count() > 0)
                .Select(X => new Tuple<Type, Type?>(
                     X,
                     X.GetInterface(X.GetCustomAttributes(true)
                             .OfType<AutoRegisterSingleton>()
                             .FirstOrDefault()!.InterfaceName))
                 )
                .ToList()
                .ForEach(X =>
                 locator.RegisterService(X.Item2!, Activator.CreateInstance(X.Item1)!)
                 );
    }
}
