/*
 * Decides whether a Revit parameter has a display unit by calling GetUnitTypeId and treating any
 * exception as no, and caches the answer per data type for the process lifetime.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Evleria.Galrolix.TextureGenerator.Models.SharedParameters
{
    public static class DisplayUnitExtension
    {
        /// <summary>
        /// Keyed by the definition's data type, not by the parameter, so the first parameter tested
        /// for a type decides the answer for every later one.
        /// </summary>
        private static Dictionary<ForgeTypeId, bool> _resultCache = new Dictionary<ForgeTypeId, bool>();

        public static bool HasDisplayUnit(this Parameter parameter)
        {
            var dataType = parameter.Definition.GetDataType();
            if (!_resultCache.ContainsKey(dataType))
            {
                try
                {
                    // Called only to see whether it throws; the returned unit is discarded.
                    parameter.GetUnitTypeId();
                    _resultCache.Add(dataType, true);
                }
                catch
                {
                    _resultCache.Add(dataType, false);
                }
            }
            return _resultCache[dataType];
        }
    }
}
