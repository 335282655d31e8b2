/*
 * Creates instances by generic type and maps interfaces to concrete types.
 */
using System;

namespace Evleria.Galrolix.TextureGenerator.ViewModel
{
    public interface IConcreteFactory
    {
            T1 FactoryCreateNew<T1>();
            bool CanResolveInterface(Type theInterface);
            Type GetConcreteTypeForInterface(Type theInterface);
        
    }
}
