// Stand-in for part of Revit 2025's RevitAPI.dll: an in-memory document with its elements,
// categories, parameters and transactions. Only the members that the add-in calls are here.
using System.Collections;
using System.IO;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_DESCRIPTION = -1002102,
        ALL_MODEL_MODEL = -1002101,
        ALL_MODEL_URL = -1002105,
        ALL_MODEL_MANUFACTURER = -1002103,
        PROJECT_NAME = -1006000,
        PROJECT_ADDRESS = -1006001,
        PROPERTY_SET_KEYWORDS = -1012802,
        HOST_AREA_COMPUTED = -1012805,
        HOST_VOLUME_COMPUTED = -1012806,
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Materials = -2000700,
        OST_ProjectInformation = -2003101,
        OST_Walls = -2000011,
    }

    public class APIObject : IDisposable
    {
        public virtual bool IsReadOnly => false;
        /// <summary>
        /// Dispose does nothing in this stub; in Revit it releases the native object behind the
        /// wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory id) { Value = (long)id; }
        public long Value { get; }
        public static ElementId InvalidElementId => new(-1);
        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>
    /// This ElementSet has no Insert, so it is always empty; Revit's ElementSet can be filled with
    /// Insert.
    /// </summary>
    public class ElementSet : APIObject, IEnumerable
    {
        private readonly List<Element> items = new();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Category : APIObject
    {
        internal Category(BuiltInCategory id, string name) { Id = new ElementId(id); BuiltInCategory = id; Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.GetCategory(categoryId);
    }

    public class CategorySet : APIObject, IEnumerable
    {
        private readonly List<Category> items = new();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Category item)
        {
            if (Contains(item)) return false;
            items.Add(item);
            return true;
        }
        public bool Contains(Category item) => items.Any(c => c.Id == item.Id);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Document : IDisposable
    {
        private readonly List<Element> elements = new();
        private readonly Dictionary<BuiltInCategory, Category> categories = new()
        {
            [BuiltInCategory.OST_Materials] = new Category(BuiltInCategory.OST_Materials, "Materials"),
            [BuiltInCategory.OST_ProjectInformation] = new Category(BuiltInCategory.OST_ProjectInformation, "Project Information"),
            [BuiltInCategory.OST_Walls] = new Category(BuiltInCategory.OST_Walls, "Walls"),
        };
        private long nextId = 100000;
        internal Transaction OpenTransaction;

        internal Document(ApplicationServices.Application application, string pathName)
        {
            Application = application;
            PathName = pathName;
            ParameterBindings = new BindingMap(this);
            ProjectInformation = AddElement(new ProjectInfo(this));
            SiteLocation = AddElement(new SiteLocation(this));
        }

        public SiteLocation SiteLocation { get; }

        public ApplicationServices.Application Application { get; }
        public string PathName { get; }
        public string Title => Path.GetFileNameWithoutExtension(PathName);
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; }
        public bool IsModifiable => OpenTransaction != null;

        public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

        public void Dispose() { }

        internal IEnumerable<Element> Elements => elements;

        internal Category GetCategory(BuiltInCategory id) => categories.TryGetValue(id, out var c) ? c : null;

        internal T AddElement<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            elements.Add(element);
            OpenTransaction?.Created.Add(element);
            return element;
        }

        internal void RemoveElement(Element element) => elements.Remove(element);

        internal void CheckModifiable()
        {
            if (!IsModifiable) throw new Exceptions.ModificationOutsideTransactionException();
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }

    /// <summary>Modifications need a started transaction; RollBack removes the elements it created.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        internal readonly List<Element> Created = new();

        public Transaction(Document document, string name)
        {
            this.document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            if (document.OpenTransaction != null) throw new Exceptions.InvalidOperationException("Another transaction is open.");
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.OpenTransaction = null;
            return status = TransactionStatus.Committed;
        }

        /// <summary>
        /// RollBack here removes only the elements added during the transaction, while changed
        /// names, material properties and entities stay; Revit undoes every change the transaction
        /// made.
        /// </summary>
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            Created.ForEach(document.RemoveElement);
            document.OpenTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public TransactionStatus GetStatus() => status;

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public class Element : IDisposable
    {
        private readonly List<Parameter> builtIns = new();
        private readonly Dictionary<string, Parameter> bound = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, ExtensibleStorage.Entity> entities = new();
        private string name;

        internal Element(Document document, BuiltInCategory category)
        {
            Document = document;
            Category = document.GetCategory(category);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public Category Category { get; }

        public virtual string Name
        {
            get => name;
            set { Document.CheckModifiable(); name = value; }
        }

        /// <summary>The element's built-in parameters, then one for each parameter bound to its category.</summary>
        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                builtIns.ForEach(p => set.Insert(p));
                var iterator = Document.ParameterBindings.ForwardIterator();
                while (iterator.MoveNext())
                {
                    if (Category != null && ((ElementBinding)iterator.Current).Categories.Contains(Category))
                    {
                        if (!bound.TryGetValue(iterator.Key.Name, out var parameter))
                            bound[iterator.Key.Name] = parameter = new Parameter(this, iterator.Key);
                        set.Insert(parameter);
                    }
                }
                return set;
            }
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            builtIns.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == parameterId);

        public Parameter LookupParameter(string name) =>
            Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>
        /// The base element here lists no materials and gives zero area for any material; Revit
        /// derives both from the element's geometry.
        /// </summary>
        public virtual ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => new List<ElementId>();

        public virtual double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => 0.0;

        public ExtensibleStorage.Entity GetEntity(ExtensibleStorage.Schema schema) =>
            entities.TryGetValue(schema.GUID, out var entity) ? new ExtensibleStorage.Entity(entity) : new ExtensibleStorage.Entity();

        public void SetEntity(ExtensibleStorage.Entity entity)
        {
            Document.CheckModifiable();
            entities[entity.Schema.GUID] = new ExtensibleStorage.Entity(entity);
        }

        public void Dispose() { }

        internal void SetName(string value) => name = value;

        internal Parameter AddBuiltIn(BuiltInParameter id, string label, ForgeTypeId spec)
        {
            var parameter = new Parameter(this, new InternalDefinition(label, spec, id));
            builtIns.Add(parameter);
            return parameter;
        }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, BuiltInCategory.OST_ProjectInformation)
        {
            SetName("Project Information");
            AddBuiltIn(BuiltInParameter.PROJECT_NAME, "Project Name", SpecTypeId.String.Text);
            AddBuiltIn(BuiltInParameter.PROJECT_ADDRESS, "Project Address", SpecTypeId.String.Text);
        }
    }

    public class Material : Element
    {
        private Material(Document document) : base(document, BuiltInCategory.OST_Materials)
        {
            AddBuiltIn(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description", SpecTypeId.String.Text);
            AddBuiltIn(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer", SpecTypeId.String.Text);
            AddBuiltIn(BuiltInParameter.ALL_MODEL_MODEL, "Model", SpecTypeId.String.Text);
            AddBuiltIn(BuiltInParameter.ALL_MODEL_URL, "URL", SpecTypeId.String.Url);
            AddBuiltIn(BuiltInParameter.PROPERTY_SET_KEYWORDS, "Keywords", SpecTypeId.String.Text);
        }

        private Color color = new(127, 127, 127);
        private string materialClass = string.Empty;
        private ElementId appearanceAssetId = ElementId.InvalidElementId;
        private ElementId surfaceForegroundPatternId = ElementId.InvalidElementId;
        private ElementId thermalAssetId = ElementId.InvalidElementId;

        public Color Color { get => color; set => Modify(() => color = value); }
        public string MaterialClass { get => materialClass; set => Modify(() => materialClass = value); }
        public ElementId AppearanceAssetId { get => appearanceAssetId; set => Modify(() => appearanceAssetId = value); }
        public ElementId SurfaceForegroundPatternId { get => surfaceForegroundPatternId; set => Modify(() => surfaceForegroundPatternId = value); }
        public ElementId ThermalAssetId => thermalAssetId;

        /// <summary>
        /// Only the thermal aspect is accepted here; Revit also accepts MaterialAspect.Structural.
        /// </summary>
        public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
        {
            if (aspect != MaterialAspect.Thermal) throw new Exceptions.ArgumentException("Only the thermal aspect is held here.");
            Modify(() => thermalAssetId = propertySetId);
        }

        private void Modify(Action change)
        {
            Document.CheckModifiable();
            change();
        }

        /// <summary>Names are unique among materials: a taken name throws.</summary>
        public static ElementId Create(Document document, string name)
        {
            document.CheckModifiable();
            if (!IsNameUnique(document, name)) throw new Exceptions.ArgumentException("The name is already in use for a material.");
            var material = new Material(document);
            material.SetName(name);
            return document.AddElement(material).Id;
        }

        public static bool IsNameUnique(Document document, string name) =>
            !document.Elements.OfType<Material>().Any(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>The project's place on earth; angles in radians.</summary>
    public class SiteLocation : Element
    {
        internal SiteLocation(Document document) : base(document, BuiltInCategory.INVALID) { }
        /// <summary>
        /// Latitude and Longitude can be set here without an open transaction; Revit throws
        /// ModificationOutsideTransactionException for that, as it does for other document changes.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// A wall with its computed area and volume and the area that each material covers, in internal
    /// units. Revit computes these from the geometry; the host and the tests give them.
    /// </summary>
    public class Wall : Element
    {
        private readonly Dictionary<ElementId, double> materialAreas;

        internal Wall(Document document, double area, double volume, Dictionary<ElementId, double> materialAreas) : base(document, BuiltInCategory.OST_Walls)
        {
            this.materialAreas = materialAreas;
            SetName("Wall");
            AddBuiltIn(BuiltInParameter.HOST_AREA_COMPUTED, "Area", SpecTypeId.Area).SetComputed(area);
            AddBuiltIn(BuiltInParameter.HOST_VOLUME_COMPUTED, "Volume", SpecTypeId.Volume).SetComputed(volume);
        }

        internal static Wall Create(Document document, double area, double volume, Dictionary<ElementId, double> materialAreas) =>
            document.AddElement(new Wall(document, area, volume, materialAreas));

        public override ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => materialAreas.Keys.ToList();

        public override double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => materialAreas.TryGetValue(materialId, out var area) ? area : 0.0;
    }
}
