// Stand-in for part of Revit 2025's RevitAPI.dll: extensible storage schemas and entities, kept
// on the elements of the in-memory document.
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType) { Schema = schema; FieldName = name; ValueType = valueType; }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, Type valueType) { Name = name; ValueType = valueType; }
        internal string Name { get; }
        internal Type ValueType { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> schemas = new();
        private readonly List<Field> fields = new();

        internal Schema(Guid guid, string name, IEnumerable<FieldBuilder> builders)
        {
            GUID = guid;
            SchemaName = name;
            fields.AddRange(builders.Select(b => new Field(this, b.Name, b.ValueType)));
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
        public IList<Field> ListFields() => fields.ToList();

        public static Schema Lookup(Guid guid)
        {
            lock (schemas) return schemas.TryGetValue(guid, out var schema) ? schema : null;
        }

        /// <summary>A schema is registered once per session; building the same GUID again throws, as in Revit.</summary>
        internal static Schema Register(Schema schema)
        {
            lock (schemas)
            {
                if (schemas.ContainsKey(schema.GUID)) throw new Exceptions.InvalidOperationException("A different Schema with a matching identity already exists.");
                return schemas[schema.GUID] = schema;
            }
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<FieldBuilder> fields = new();
        private string name;

        public SchemaBuilder(Guid guid)
        {
            if (guid == Guid.Empty) throw new Exceptions.ArgumentException("The guid value is invalid.");
            this.guid = guid;
        }

        /// <summary>
        /// These three setters ignore their argument here, so a schema gets no read or write
        /// restriction and no vendor id. Revit limits Vendor and Application access to the add-in
        /// with the matching vendor or application id.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            var field = new FieldBuilder(fieldName, fieldType);
            fields.Add(field);
            return field;
        }

        public Schema Finish() => Schema.Register(new Schema(guid, name, fields));
    }

    public class Entity
    {
        private readonly Dictionary<string, object> values = new();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        /// <summary>
        /// This stub does not check that FieldType matches the field's ValueType. Revit throws when
        /// the two differ.
        /// </summary>
        public void Set<FieldType>(Field field, FieldType value)
        {
            if (Schema == null || field.Schema.GUID != Schema.GUID) throw new Exceptions.ArgumentException("The field does not belong to this entity's schema.");
            values[field.FieldName] = value;
        }

        public void Set<FieldType>(string fieldName, FieldType value) => Set(Schema?.GetField(fieldName), value);

        public FieldType Get<FieldType>(Field field)
        {
            if (Schema == null || field == null || field.Schema.GUID != Schema.GUID) throw new Exceptions.ArgumentException("The field does not belong to this entity's schema.");
            return values.TryGetValue(field.FieldName, out var value) ? (FieldType)value : default;
        }

        public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(Schema?.GetField(fieldName));
    }
}

// The add-in's files name these namespaces; each holds a type of the real API.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, OtherAir }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType, SupplyHydronic, ReturnHydronic, Sanitary, DomesticHotWater, DomesticColdWater }
}
