using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Evleria.Galrolix.TextureGenerator.Models.SharedParameters
{
    /// <summary>
    /// Lists the units valid for a spec, each paired with its displayed symbol label. The result is
    /// cached per instance.
    /// </summary>
    public class DisplayUnitGenerator
    {
        private Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>> symbolCache = new Dictionary<ForgeTypeId, List<Tuple<ForgeTypeId, string>>>();

        /// <summary>
        /// Returns a list of all display units and their respective symbols, that relate to the ForgeTypeId of specId.
        /// it GenerateSymbols if they are missing, or return them from a cache dictionary. This does not create a transaction!
        /// </summary>
        public List<Tuple<ForgeTypeId, string>> FetchSymbols( ForgeTypeId specId)
        {
            // The cache lives only as long as this instance. Callers that construct a new
            // generator per call regenerate the list every time.
            if (!symbolCache.ContainsKey(specId))
            {
                symbolCache.Add(specId, GenerateSymbols(specId));
            }

            return symbolCache[specId];
        }
        
        private List<Tuple<ForgeTypeId, string>> GenerateSymbols(ForgeTypeId specId)
        {
            var symbols = new List<Tuple<ForgeTypeId, string>>();

            // Non-measurable specs, such as text, yield an empty list, so a unit lookup against
            // them never matches.
            if (UnitUtils.IsMeasurableSpec(specId))
            {
                foreach (var unitId in UnitUtils.GetValidUnits(specId))
                {
                    foreach (var symbol in FormatOptions.GetValidSymbols(unitId))
                    {
                        // Symbols with an empty TypeId stand for "no symbol" and have no label to
                        // match, so they are skipped.
                        if (!string.IsNullOrEmpty(symbol.TypeId))
                        {
                            symbols.Add(new Tuple<ForgeTypeId, string>(unitId, LabelUtils.GetLabelForSymbol(symbol)));
                        }
                    }
                }
            }

            return symbols;
        }
    }
}
