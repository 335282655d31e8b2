// Stand-in for part of Revit 2025's RevitAPI.dll: what a material is made of (colour, appearance
// asset with its connected bitmaps, fill pattern, thermal asset) and the element collector.
using System.Collections;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public enum MaterialAspect { Appearance, Structural, Thermal }

    public enum ThermalMaterialType { Undefined, Gas, Liquid, Solid }

    public enum FillPatternTarget { Drafting, Model }

    public enum FillPatternHostOrientation { ToView, ToHost }

    public class Color : APIObject
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class FillGrid : APIObject
    {
        private List<double> segments = new();
        public double Angle { get; set; }
        public UV Origin { get; set; } = new(0, 0);
        public double Offset { get; set; }
        public double Shift { get; set; }
        public IList<double> GetSegments() => segments.ToList();

        /// <summary>Dash and gap lengths in turn: none (a solid line) or an even count of positive lengths.</summary>
        public void SetSegments(IList<double> segments)
        {
            if (segments.Count % 2 != 0 || segments.Any(s => s <= 0)) throw new Exceptions.ArgumentException("Segments must be an even count of positive lengths.");
            this.segments = segments.ToList();
        }
    }

    public class FillPattern : APIObject
    {
        private List<FillGrid> grids = new();
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation orientation)
        {
            Name = name;
            Target = target;
            HostOrientation = orientation;
        }
        public string Name { get; set; }
        public FillPatternTarget Target { get; set; }
        public FillPatternHostOrientation HostOrientation { get; set; }
        public int GridCount => grids.Count;
        public IList<FillGrid> GetFillGrids() => grids.ToList();
        public void SetFillGrids(IList<FillGrid> fillGrids) => grids = fillGrids.ToList();
    }

    public class FillPatternElement : Element
    {
        private FillPattern pattern;
        private FillPatternElement(Document document) : base(document, BuiltInCategory.INVALID) { }

        public static FillPatternElement Create(Document document, FillPattern fillPattern)
        {
            document.CheckModifiable();
            if (GetFillPatternElementByName(document, fillPattern.Target, fillPattern.Name) != null)
                throw new Exceptions.ArgumentException("A fill pattern of this name exists already.");
            var element = new FillPatternElement(document) { pattern = fillPattern };
            element.SetName(fillPattern.Name);
            return document.AddElement(element);
        }

        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
            document.Elements.OfType<FillPatternElement>().FirstOrDefault(e => e.pattern.Target == target && e.Name == name);

        public FillPattern GetFillPattern() => pattern;

        public void SetFillPattern(FillPattern fillPattern)
        {
            Document.CheckModifiable();
            pattern = fillPattern;
        }
    }

    public class ThermalAsset : APIObject
    {
        public ThermalAsset(string name, ThermalMaterialType thermalMaterialType) { Name = name; ThermalMaterialType = thermalMaterialType; }
        public string Name { get; set; }
        public ThermalMaterialType ThermalMaterialType { get; }
        public double ThermalConductivity { get; set; }
        public double Density { get; set; }
        internal ThermalAsset Copy() => (ThermalAsset)MemberwiseClone();
    }

    public class PropertySetElement : Element
    {
        private ThermalAsset thermal;
        private PropertySetElement(Document document) : base(document, BuiltInCategory.INVALID) { }

        public static PropertySetElement Create(Document document, ThermalAsset thermalAsset)
        {
            document.CheckModifiable();
            var element = new PropertySetElement(document) { thermal = thermalAsset.Copy() };
            element.SetName(thermalAsset.Name);
            return document.AddElement(element);
        }

        public ThermalAsset GetThermalAsset() => thermal.Copy();

        public void SetThermalAsset(ThermalAsset thermalAsset)
        {
            Document.CheckModifiable();
            thermal = thermalAsset.Copy();
        }
    }

    public class AppearanceAssetElement : Element
    {
        internal Asset Asset;
        private AppearanceAssetElement(Document document) : base(document, BuiltInCategory.INVALID) { }

        public static AppearanceAssetElement Create(Document document, string name, Asset asset)
        {
            document.CheckModifiable();
            if (document.Elements.OfType<AppearanceAssetElement>().Any(e => e.Name == name))
                throw new Exceptions.ArgumentException("An appearance asset of this name exists already.");
            var element = new AppearanceAssetElement(document) { Asset = asset.CopyAsset() };
            element.SetName(name);
            return document.AddElement(element);
        }

        public Asset GetRenderingAsset() => Asset.CopyAsset();
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;
        /// <summary>
        /// Iterating this collector or calling ToElements works here with no filter applied, and
        /// then yields every element of the document. Revit instead throws an
        /// InvalidOperationException when a collector with no filter is read.
        /// </summary>
        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }
        public FilteredElementCollector OfClass(Type type)
        {
            // This stub accepts any type. Revit's OfClass throws an ArgumentException for some API
            // classes that have no native counterpart, such as Room, which must be collected by
            // category or by another filter.
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }
        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.Category?.BuiltInCategory == category);
            return this;
        }
        public IList<Element> ToElements() => elements.ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetPropertyType { Unknown, Boolean, Double1, Double4, Distance, String, Reference, Properties }

    public enum AssetType { Appearance = 4 }

    public class AssetProperty : APIObject
    {
        private Asset connected;
        internal AssetProperty(string name, AssetPropertyType type) { Name = name; Type = type; }
        public string Name { get; }
        public AssetPropertyType Type { get; }
        internal bool Editing;
        public int NumberOfConnectedProperties => connected == null ? 0 : 1;
        public bool IsEditable() => Editing;
        public Asset GetSingleConnectedAsset() => connected;

        /// <summary>Connects a new preset asset of the schema; a property holds one at most.</summary>
        public void AddConnectedAsset(string schema)
        {
            if (!Editing) throw new Exceptions.InvalidOperationException("The asset property is not editable.");
            if (connected != null) throw new Exceptions.InvalidOperationException("Asset property is already connected to one asset.");
            connected = Asset.Preset(schema) ?? throw new Exceptions.ArgumentException("The schema name is not valid.");
            connected.SetEditing(true);
        }

        internal virtual AssetProperty Copy()
        {
            var copy = (AssetProperty)MemberwiseClone();
            copy.connected = connected?.CopyAsset();
            copy.Editing = false;
            return copy;
        }

        internal virtual void SetEditing(bool editing)
        {
            Editing = editing;
            connected?.SetEditing(editing);
        }

        protected void CheckEditable()
        {
            if (!Editing) throw new Exceptions.InvalidOperationException("The asset property is not editable.");
        }
    }

    public class AssetPropertyString : AssetProperty
    {
        private string value = string.Empty;
        internal AssetPropertyString(string name) : base(name, AssetPropertyType.String) { }
        public string Value { get => value; set { CheckEditable(); this.value = value; } }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        private bool value;
        internal AssetPropertyBoolean(string name) : base(name, AssetPropertyType.Boolean) { }
        public bool Value { get => value; set { CheckEditable(); this.value = value; } }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        private double value;
        internal AssetPropertyDouble(string name) : base(name, AssetPropertyType.Double1) { }
        public double Value { get => value; set { CheckEditable(); this.value = value; } }
    }

    /// <summary>A length in the unit that GetUnitTypeId gives; real-world texture scales are in inches.</summary>
    public class AssetPropertyDistance : AssetProperty
    {
        private double value;
        internal AssetPropertyDistance(string name) : base(name, AssetPropertyType.Distance) { }
        public double Value { get => value; set { CheckEditable(); this.value = value; } }
        public ForgeTypeId GetUnitTypeId() => UnitTypeId.Inches;
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private double[] value = { 0.5, 0.5, 0.5, 1.0 };
        internal AssetPropertyDoubleArray4d(string name) : base(name, AssetPropertyType.Double4) { }
        public IList<double> GetValueAsDoubles() => value.ToList();
        public Color GetValueAsColor() => new((byte)Math.Round(value[0] * 255), (byte)Math.Round(value[1] * 255), (byte)Math.Round(value[2] * 255));
        public void SetValueAsColor(Color color)
        {
            CheckEditable();
            value = new[] { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, 1.0 };
        }
        internal override AssetProperty Copy()
        {
            var copy = (AssetPropertyDoubleArray4d)base.Copy();
            copy.value = value.ToArray();
            return copy;
        }
    }

    public class AssetPropertyReference : AssetProperty
    {
        internal AssetPropertyReference(string name) : base(name, AssetPropertyType.Reference) { }
    }

    public class AssetProperties : AssetProperty
    {
        private protected List<AssetProperty> properties = new();
        internal AssetProperties(string name) : base(name, AssetPropertyType.Properties) { }
        public int Size => properties.Count;
        public AssetProperty FindByName(string name) => properties.FirstOrDefault(p => p.Name == name);
        public AssetProperty Get(int index) => properties[index];
    }

    public class Asset : AssetProperties
    {
        internal Asset(string name, params AssetProperty[] properties) : base(name) { this.properties.AddRange(properties); }

        /// <summary>The library's appearance assets, each of its own schema.</summary>
        internal static Asset Library(string schema) => schema switch
        {
            "Generic" => new Asset("Generic",
                new AssetPropertyDoubleArray4d("generic_diffuse"), new AssetPropertyReference("generic_bump_map"),
                new AssetPropertyDoubleArray4d("common_Tint_color"), new AssetPropertyBoolean("common_Tint_toggle")),
            _ => null,
        };

        /// <summary>A new preset asset of a schema that connects to a property.</summary>
        internal static Asset Preset(string schema) => schema switch
        {
            "UnifiedBitmapSchema" => new Asset("UnifiedBitmap",
                new AssetPropertyString("unifiedbitmap_Bitmap"), new AssetPropertyDistance("texture_RealWorldScaleX"),
                new AssetPropertyDistance("texture_RealWorldScaleY"), new AssetPropertyBoolean("texture_ScaleLock"),
                new AssetPropertyDouble("texture_WAngle")),
            _ => null,
        };

        internal override AssetProperty Copy()
        {
            var copy = (Asset)base.Copy();
            copy.properties = properties.Select(p => p.Copy()).ToList();
            return copy;
        }

        internal Asset CopyAsset() => (Asset)Copy();

        internal override void SetEditing(bool editing)
        {
            base.SetEditing(editing);
            properties.ForEach(p => p.SetEditing(editing));
        }
    }

    /// <summary>Edits a copy of an appearance asset, which Commit puts on the element.</summary>
    public class AppearanceAssetEditScope : IDisposable
    {
        private readonly Document document;
        private AppearanceAssetElement element;
        private Asset editing;

        public AppearanceAssetEditScope(Document document) { this.document = document; }

        public bool IsActive => editing != null;

        public Asset Start(ElementId assetElementId)
        {
            if (IsActive) throw new Exceptions.InvalidOperationException("The edit scope is already active.");
            element = document.GetElement(assetElementId) as AppearanceAssetElement
                ?? throw new Exceptions.ArgumentException("The element is not an appearance asset element.");
            editing = element.Asset.CopyAsset();
            editing.SetEditing(true);
            return editing;
        }

        /// <summary>
        /// The forceRegeneration argument is ignored here. In Revit it decides whether the document
        /// is regenerated on commit so that the changed appearance shows at once.
        /// </summary>
        public void Commit(bool forceRegeneration)
        {
            if (!IsActive) throw new Exceptions.InvalidOperationException("The edit scope is not active.");
            document.CheckModifiable();
            editing.SetEditing(false);
            element.Asset = editing;
            editing = null;
        }

        public void Cancel() => editing = null;

        public void Dispose() => editing = null;
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB.Visual;

    public partial class Application
    {
        /// <summary>
        /// The asset type is ignored here and the list holds a single Generic asset. Revit returns
        /// the many appearance assets of its installed material library.
        /// </summary>
        public IList<Asset> GetAssets(AssetType assetType) => new List<Asset> { Asset.Library("Generic") };
    }
}
