// Stand-in for part of Revit 2025's RevitAPI.dll: parameters, their definitions and bindings, and
// the shared-parameter file, read from and written to its text file as Revit does.
using System.Collections;
using System.IO;

namespace Autodesk.Revit.DB
{
    public abstract class Definition : APIObject
    {
        private readonly ForgeTypeId dataType;
        internal Definition(string name, ForgeTypeId dataType) { Name = name; this.dataType = dataType; }
        public string Name { get; }
        public ForgeTypeId GetDataType() => new(dataType.TypeId);
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter id) : base(name, dataType) { BuiltInParameter = id; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, DefinitionGroup group) : base(name, dataType)
        {
            GUID = guid;
            OwnerGroup = group;
        }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; }
    }

    public class Parameter : APIObject
    {
        private object value;

        internal Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
            var spec = definition.GetDataType();
            StorageType = UnitUtils.IsMeasurableSpec(spec) ? StorageType.Double
                : spec == SpecTypeId.Int.Integer ? StorageType.Integer
                : spec == SpecTypeId.Reference.Material ? StorageType.ElementId : StorageType.String;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool HasValue => value != null;

        public int AsInteger() => value is int i ? i : 0;
        public double AsDouble() => value is double d ? d : 0.0;
        public string AsString() => value as string;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        /// <summary>The display unit of a measurable parameter; other parameters have none and throw.</summary>
        public ForgeTypeId GetUnitTypeId()
        {
            var spec = Definition.GetDataType();
            if (!UnitUtils.IsMeasurableSpec(spec)) throw new Exceptions.InvalidOperationException("The parameter does not have a value type with units.");
            return UnitUtils.GetValidUnits(spec)[0];
        }

        public override bool IsReadOnly => computed;
        private bool computed;

        /// <summary>A value that Revit computes, such as an area: read-only to the API.</summary>
        internal void SetComputed(object newValue)
        {
            value = newValue;
            computed = true;
        }

        private bool Store(StorageType type, object newValue)
        {
            Element.Document.CheckModifiable();
            if (type != StorageType || computed) return false;
            value = newValue;
            return true;
        }
    }

    public class ParameterSet : APIObject, IEnumerable
    {
        private readonly List<Parameter> items = new();
        public int Size => items.Count;
        public bool Insert(Parameter item) { items.Add(item); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Binding : APIObject { }

    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's project and shared parameters, each bound to a set of categories.</summary>
    public class BindingMap : APIObject
    {
        private readonly Document document;
        private readonly List<KeyValuePair<Definition, Binding>> items = new();

        internal BindingMap(Document document) { this.document = document; }

        public int Size => items.Count;

        public bool Contains(Definition key) => IndexOf(key) >= 0;

        /// <summary>Adds the parameter to the document; false when it is bound already.</summary>
        public bool Insert(Definition key, Binding item)
        {
            document.CheckModifiable();
            if (Contains(key)) return false;
            items.Add(new(new InternalDefinition(key.Name, key.GetDataType(), BuiltInParameter.INVALID), item));
            return true;
        }

        public bool ReInsert(Definition key, Binding item)
        {
            document.CheckModifiable();
            int index = IndexOf(key);
            if (index < 0) return false;
            items[index] = new(items[index].Key, item);
            return true;
        }

        public bool Remove(Definition key)
        {
            document.CheckModifiable();
            int index = IndexOf(key);
            if (index < 0) return false;
            items.RemoveAt(index);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new(items.ToList());

        private int IndexOf(Definition key) => items.FindIndex(i => string.Equals(i.Key.Name, key.Name, StringComparison.OrdinalIgnoreCase));
    }

    public class DefinitionBindingMapIterator : APIObject
    {
        private readonly List<KeyValuePair<Definition, Binding>> items;
        private int index = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> items) { this.items = items; }
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
        public Definition Key => items[index].Key;
        public object Current => items[index].Value;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            DataType = dataType;
        }
        public string Name { get; set; }
        internal ForgeTypeId DataType { get; }
        public Guid GUID { get; set; } = Guid.Empty;
    }

    /// <summary>A shared-parameter file: its groups and their definitions, saved on every change.</summary>
    public class DefinitionFile : APIObject
    {
        private const string Header =
            "# This is a Revit shared parameter file.\r\n# Do not edit manually.\r\n*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n" +
            "*GROUP\tID\tNAME\r\n";
        private const string ParamHeader = "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n";

        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            var groupNames = new Dictionary<string, DefinitionGroup>();
            foreach (var fields in File.ReadAllLines(filename).Select(l => l.Split('\t')))
            {
                if (fields[0] == "GROUP") groupNames[fields[1]] = Groups.Add(fields[2]);
                else if (fields[0] == "PARAM")
                {
                    var group = groupNames[fields[5]];
                    group.Definitions.Add(new ExternalDefinition(fields[2], new ForgeTypeId(fields[3]), Guid.Parse(fields[1]), group));
                }
            }
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal void Save()
        {
            var groups = Groups.ToList();
            var text = Header + string.Concat(groups.Select((g, i) => $"GROUP\t{i + 1}\t{g.Name}\r\n")) + ParamHeader +
                string.Concat(groups.SelectMany((g, i) => g.Definitions.Cast<ExternalDefinition>()
                    .Select(d => $"PARAM\t{d.GUID}\t{d.Name}\t{d.GetDataType().TypeId}\t\t{i + 1}\t1\t\t1\t0\r\n")));
            File.WriteAllText(Filename, text);
        }
    }

    public class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> items = new();
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public DefinitionGroup Create(string name)
        {
            var group = Add(name);
            file.Save();
            return group;
        }

        public DefinitionGroup this[string name] => items.FirstOrDefault(g => g.Name == name);

        internal DefinitionGroup Add(string name)
        {
            var group = new DefinitionGroup(file, name);
            items.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : APIObject, IEnumerable<Definition>
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;
        private readonly List<Definition> items = new();
        internal Definitions(DefinitionFile file, DefinitionGroup group) { this.file = file; this.group = group; }

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (items.Any(d => d.Name == option.Name)) throw new Exceptions.ArgumentException("A definition with this name exists in the group.");
            var definition = new ExternalDefinition(option.Name, option.DataType, option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID, group);
            items.Add(definition);
            file.Save();
            return definition;
        }

        public int Size => items.Count;
        internal void Add(Definition definition) => items.Add(definition);
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
