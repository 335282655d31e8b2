/*
 * Contract for finding or creating named shared-parameter definitions, and for resetting their
 * backing store.
 */
using Autodesk.Revit.DB;

namespace Evleria.Galrolix.TextureGenerator.Models.SharedParameters
{
    internal interface ISharedParameters
    {
        void EnsureDefinition(string name, ForgeTypeId type);

        Definition RetrieveParameterDefinition(string name);

        void Reset();


    }
}
