// Stand-in for part of Revit 2025's RevitAPI.dll: ForgeTypeId, specs, units and symbols, with the
// conversions that Revit does (internal units are feet, square feet and cubic feet).
namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this(string.Empty) { }
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; set; }
        public bool Empty() => string.IsNullOrEmpty(TypeId);
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => (TypeId ?? string.Empty).GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area => new("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Volume => new("autodesk.spec.aec:volume-2.0.0");
        public static ForgeTypeId Number => new("autodesk.spec.aec:number-2.0.0");
        public static ForgeTypeId ThermalConductivity => new("autodesk.spec.aec.energy:thermalConductivity-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text => new("autodesk.spec:spec.string-2.0.0");
            public static ForgeTypeId Url => new("autodesk.spec.string:url-2.0.0");
        }

        public static class Int
        {
            public static ForgeTypeId Integer => new("autodesk.spec:spec.int64-2.0.0");
        }

        public static class Reference
        {
            public static ForgeTypeId Material => new("autodesk.spec.reference:material-1.0.0");
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters => new("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters => new("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Meters => new("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Feet => new("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Inches => new("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId SquareMeters => new("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId SquareFeet => new("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId CubicMeters => new("autodesk.unit.unit:cubicMeters-1.0.1");
        public static ForgeTypeId CubicFeet => new("autodesk.unit.unit:cubicFeet-1.0.1");
        public static ForgeTypeId General => new("autodesk.unit.unit:general-1.0.1");
        public static ForgeTypeId WattsPerMeterKelvin => new("autodesk.unit.unit:wattsPerMeterKelvin-1.0.1");
    }

    public static class SymbolTypeId
    {
        public static ForgeTypeId Mm => new("autodesk.unit.symbol:mm-1.0.1");
        public static ForgeTypeId Cm => new("autodesk.unit.symbol:cm-1.0.1");
        public static ForgeTypeId Meter => new("autodesk.unit.symbol:meter-1.0.1");
        public static ForgeTypeId FootSingleQuote => new("autodesk.unit.symbol:footSingleQuote-1.0.1");
        public static ForgeTypeId InchDoubleQuote => new("autodesk.unit.symbol:inchDoubleQuote-1.0.1");
        public static ForgeTypeId MSup2 => new("autodesk.unit.symbol:mSup2-1.0.1");
        public static ForgeTypeId FtSup2 => new("autodesk.unit.symbol:ftSup2-1.0.1");
        public static ForgeTypeId MSup3 => new("autodesk.unit.symbol:mSup3-1.0.1");
        public static ForgeTypeId FtSup3 => new("autodesk.unit.symbol:ftSup3-1.0.1");
    }

    /// <summary>What Revit knows of each unit: its spec, how many make one internal unit, its symbols.</summary>
    internal static class UnitTable
    {
        internal record UnitInfo(ForgeTypeId Spec, ForgeTypeId Unit, double PerInternal, (ForgeTypeId Symbol, string Label)[] Symbols);

        /// <summary>
        /// Only these eleven units of five specs are known in this stub. Any other spec is not
        /// measurable here, and any other unit or symbol throws ArgumentException, whereas Revit
        /// knows many more.
        /// </summary>
        internal static readonly UnitInfo[] Units =
        {
            new(SpecTypeId.Length, UnitTypeId.Millimeters, 304.8, new[] { (SymbolTypeId.Mm, "mm") }),
            new(SpecTypeId.Length, UnitTypeId.Centimeters, 30.48, new[] { (SymbolTypeId.Cm, "cm") }),
            new(SpecTypeId.Length, UnitTypeId.Meters, 0.3048, new[] { (SymbolTypeId.Meter, "m") }),
            new(SpecTypeId.Length, UnitTypeId.Feet, 1.0, new[] { (SymbolTypeId.FootSingleQuote, "'") }),
            new(SpecTypeId.Length, UnitTypeId.Inches, 12.0, new[] { (SymbolTypeId.InchDoubleQuote, "\"") }),
            new(SpecTypeId.Area, UnitTypeId.SquareMeters, 0.3048 * 0.3048, new[] { (SymbolTypeId.MSup2, "m²") }),
            new(SpecTypeId.Area, UnitTypeId.SquareFeet, 1.0, new[] { (SymbolTypeId.FtSup2, "ft²") }),
            new(SpecTypeId.Volume, UnitTypeId.CubicMeters, 0.3048 * 0.3048 * 0.3048, new[] { (SymbolTypeId.MSup3, "m³") }),
            new(SpecTypeId.Volume, UnitTypeId.CubicFeet, 1.0, new[] { (SymbolTypeId.FtSup3, "ft³") }),
            new(SpecTypeId.Number, UnitTypeId.General, 1.0, Array.Empty<(ForgeTypeId, string)>()),
            new(SpecTypeId.ThermalConductivity, UnitTypeId.WattsPerMeterKelvin, 0.3048, Array.Empty<(ForgeTypeId, string)>()),
        };

        internal static UnitInfo Find(ForgeTypeId unitTypeId) =>
            Units.FirstOrDefault(u => u.Unit == unitTypeId)
            ?? throw new Exceptions.ArgumentException("unitTypeId is not a measurable unit.");
    }

    public static class UnitUtils
    {
        public static bool IsMeasurableSpec(ForgeTypeId specTypeId) => UnitTable.Units.Any(u => u.Spec == specTypeId);

        public static IList<ForgeTypeId> GetValidUnits(ForgeTypeId specTypeId)
        {
            if (!IsMeasurableSpec(specTypeId)) throw new Exceptions.ArgumentException("specTypeId is not a measurable spec.");
            return UnitTable.Units.Where(u => u.Spec == specTypeId).Select(u => u.Unit).ToList();
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitTable.Find(unitTypeId).PerInternal;

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitTable.Find(unitTypeId).PerInternal;
    }

    public class FormatOptions
    {
        /// <summary>The symbols valid for a unit; the empty ForgeTypeId stands for "no symbol".</summary>
        public static IList<ForgeTypeId> GetValidSymbols(ForgeTypeId unitTypeId) =>
            new[] { new ForgeTypeId() }.Concat(UnitTable.Find(unitTypeId).Symbols.Select(s => s.Symbol)).ToList();
    }

    public static class LabelUtils
    {
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId) =>
            UnitTable.Units.SelectMany(u => u.Symbols).Where(s => s.Symbol == symbolTypeId).Select(s => s.Label).FirstOrDefault()
            ?? throw new Exceptions.ArgumentException("symbolTypeId is not a symbol.");
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { }
    }
}
