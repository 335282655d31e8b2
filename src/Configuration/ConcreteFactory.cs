/*
 * Maps interfaces to factories that build their concrete types through parameterless constructors.
 * On construction it scans its own assembly for types marked with ConcreteOfAttribute. It pairs
 * each one with the implemented interface that the attribute names, then stores a creation
 * delegate and the concrete type under that interface. FactoryCreateNew builds a new instance per
 * call, while the other queries report what is registered. The class itself is marked for the
 * service locator's automatic singleton registration under IConcreteFactory.
 */
using System.Linq;
using System.Reflection;

using Evleria.Galrolix.TextureGenerator.ViewModel;

using Container = System.Collections.Generic.Dictionary<
            System.Type,
            object
        >;


namespace Evleria.Galrolix.TextureGenerator.Configuration;

[AutoRegisterSingleton(nameof(IConcreteFactory))]
public class ConcreteFactory : IConcreteFactory
{
    /// <summary>
    /// Interface type to creation delegate; every key here also has an entry in concreteTypes,
    /// since both are added together.
    /// </summary>
    private Container cache = [];
    private readonly Dictionary<Type, Type> concreteTypes = [];

    public ConcreteFactory()
    {
        // A marked type must implement the interface named in its attribute. Otherwise the pair's
        // interface is null, the dictionary lookup throws, and the constructor fails.
        Assembly.GetAssembly(GetType())
                .GetTypes()
                .Where(X => X.GetCustomAttributes(true)
                             .OfType<ConcreteOfAttribute>()
                             .Count() > 0)
                .Select(X =>
                        new Tuple<Type, Type?>(X,
                            X.GetInterfaces()
                             .FirstOrDefault(Y => Y.Equals(
                                X.GetCustomAttributes(true)
                                 .OfType<ConcreteOfAttribute>()
                                 .FirstOrDefault()
                                 !.Interface)
                                 )))
                .ToList()
                .ForEach(X => RegisterConcrete(X.Item2!, X.Item1));

    }

    internal void RegisterConcrete<T1>(Type concreteType)
    {
        Type key = typeof(T1);

        // The first registration for an interface wins, and later ones for the same key are
        // ignored without error.
        if (!cache.ContainsKey(key))
        {
            cache.Add(key, new Func<T1>(() => (T1)Activator.CreateInstance(concreteType)!));
            concreteTypes.Add(key, concreteType);
        }
    }

    internal void RegisterConcrete(Type interfaceType, Type concreteType)
    {
        if (!cache.ContainsKey(interfaceType))
        {
            cache.Add(interfaceType, new Func<object>(() => Activator.CreateInstance(concreteType)!));
            concreteTypes.Add(interfaceType, concreteType);
        }
    }


    /// <summary>
    /// Each call runs the stored delegate, so every call returns a fresh instance. An unregistered
    /// type throws ArgumentOutOfRangeException.
    /// </summary>
    public T1 FactoryCreateNew<T1>()
    {
        Type key = typeof(T1);
        if (!cache.ContainsKey(key)) { throw new ArgumentOutOfRangeException("Factory not found"); }
        return (T1)((Func<object>)cache[key]).Invoke();
    }

    public bool CanResolveInterface(Type theInterface)
    {
        return cache.ContainsKey(theInterface);
    }

    public Type GetConcreteTypeForInterface(Type theInterface)
    {
        // Throws KeyNotFoundException when the interface was never registered; CanResolveInterface
        // can check first.
        return concreteTypes[theInterface];
    }
}

public class ConcreteOfAttribute : Attribute
{
    public Type Interface { get; set; }
    public ConcreteOfAttribute(Type interfaceType)
    {
        // Only interface types are accepted, so a marked class can never register itself under a
        // base class.
        if (!interfaceType.IsInterface)
        {
            throw new ArgumentException();
        }

        Interface = interfaceType;
    }
}
