/*
 * Extension methods for Revit categories, elements and definitions. They bind parameters to
 * categories as type or instance bindings, read and write parameter values by name, reset
 * parameters that carry a name prefix, and remove bindings. The binding methods scan the
 * document's binding map first and only fall back to the ISharedParameters service, resolved
 * lazily through MefServiceLocator, to fetch a definition for a new binding. Value access finds a
 * parameter by built-in enum name, then by definition name, and goes through per-StorageType
 * setter and getter delegates built lazily and kept in static dictionaries. None of these methods
 * opens a transaction, so callers that modify the document must already be inside one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Category = Autodesk.Revit.DB.Category;


namespace Evleria.Galrolix.TextureGenerator.Models.SharedParameters
{
    internal static class RevitParameterExtensions
    {
        /// <summary>
        /// A fixed culture for doubles, so text such as "2.5" is read and written the same whatever
        /// the user's regional settings are.
        /// </summary>
        private static CultureInfo en_US = new CultureInfo("en-US");
        /// <summary>
        /// Resolved on first use by the binding, set and get methods, and then kept for the process
        /// lifetime; only the binding methods actually call it.
        /// </summary>
        private static ISharedParameters spf = null;
        /// <summary>
        /// Setters and getters are cached per StorageType for the process lifetime; a getter takes
        /// the display unit on each call.
        /// </summary>
        private static Dictionary<StorageType, Action<object, Parameter>> cached_ValueSetters = new Dictionary<StorageType, Action<object, Parameter>>();
        /// <summary>
        /// Filled by CreateCachedGetterForStorageType. An unsupported StorageType throws before
        /// anything is added, so it throws again on every later call.
        /// </summary>
        private static Dictionary<StorageType, Func<Parameter, string, object>> cached_ValueGetters = new Dictionary<StorageType, Func<Parameter, string, object>>();

        /// <summary>
        /// Makes sure the named parameter is bound as a type parameter to this category. Names
        /// match case-insensitively, and a same-named definition with another data type throws. An
        /// existing type binding gets the category added, or is left alone if the category is
        /// already there. Otherwise a definition is fetched from the service and a new binding is
        /// inserted.
        /// </summary>
        public static void SetParameterTypeBinding(this Category element, string sharedOrProjectParameter,
            ForgeTypeId typeofparameter, Document doc)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();
            
            BindingMap map = doc.ParameterBindings;
            DefinitionBindingMapIterator iterator = map.ForwardIterator();

            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;
                // A same-named definition whose binding is an instance binding is passed over, and
                // the scan goes on to the next entry.
                if (string.Equals(definition.Name, sharedOrProjectParameter, StringComparison.OrdinalIgnoreCase))
                {
                    if (definition.GetDataType() != typeofparameter)
                    {
                        throw new ArgumentException(string.Format(
                            "Parameter {0} found, but with different type, got type {1}, requested type {2}",
                            definition.Name, definition.GetDataType(), typeofparameter));
                    }

                    // check if this is a type or instance parameter
                    if (iterator.Current is TypeBinding binding)
                    {
                        // ReInsert writes the changed category set back to the map for this
                        // definition.
                        if (binding.Categories.Contains(element)) return;
                        binding.Categories.Insert(element);
                        map.ReInsert(definition, binding);
                        return;
                    }
                }
            }

            // Reached only when the scan found no type binding for the name. The service is asked
            // to ensure a definition with the requested data type exists and then to return it.
            spf.EnsureDefinition(sharedOrProjectParameter, typeofparameter);
            var parameter = spf.RetrieveParameterDefinition(sharedOrProjectParameter);

            // throw exception if parameter definition cannot be found.
            if (parameter == null)
            {
                throw new ArgumentException(string.Format("Parameter Not Found : {0}", sharedOrProjectParameter));
            }

            // The new binding holds only this category; later calls for other categories extend it
            // through the ReInsert path above.
            CategorySet elements = new CategorySet();
            elements.Insert(element);
            TypeBinding typebinding = new TypeBinding(elements);
            map.Insert(parameter, typebinding);
        }

        /// <summary>
        /// Same flow as SetParameterTypeBinding, but it works on instance bindings and takes the
        /// document from the active UI document, so it needs an active document.
        /// </summary>
        public static void SetParameterInstanceBinding(this Category element, string sharedOrProjectParameter,
            ForgeTypeId typeofparameter, UIApplication app)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();
            
            BindingMap map = app.ActiveUIDocument.Document.ParameterBindings;
            DefinitionBindingMapIterator iterator = map.ForwardIterator();

            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;
                if (string.Equals(definition.Name, sharedOrProjectParameter, StringComparison.OrdinalIgnoreCase))
                {
                    if (definition.GetDataType() != typeofparameter)
                    {
                        throw new ArgumentException(string.Format(
                            "Parameter {0} found, but with different type, got type {1}, requested type {2}",
                            definition.Name, definition.GetDataType(), typeofparameter));
                    }

                    // check if this is a type or instance parameter
                    if (iterator.Current is InstanceBinding binding)
                    {
                        if (binding.Categories.Contains(element)) return;
                        binding.Categories.Insert(element);
                        map.ReInsert(definition, binding);
                        return;
                    }
                }
            }

            spf.EnsureDefinition(sharedOrProjectParameter, typeofparameter);
            var parameter = spf.RetrieveParameterDefinition(sharedOrProjectParameter);

            // throw exception if parameter definition cannot be found.
            if (parameter == null)
            {
                throw new ArgumentException(string.Format("Parameter Not Found : {0}", sharedOrProjectParameter));
            }

            CategorySet elements = new CategorySet();
            elements.Insert(element);
            InstanceBinding instanceBinding = new InstanceBinding(elements);
            map.Insert(parameter, instanceBinding);
        }

        /// <summary>
        /// sets a parameter value on a type to an element.
        /// will not commit to document with this method. 
        /// </summary>
        public static void SetParameterValue(this Element element, string sharedParameter, object value)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();

            // check if lookup on built in name. if not found lookup on guid
            var parameter = element.Parameters.OfType<Parameter>().Where(X => X.Definition is InternalDefinition).Where(X => string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // Falls back to a case-insensitive match on the definition name when no built-in
            // parameter enum name matches the key.
            parameter ??= element.Parameters.OfType<Parameter>().Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // A missing parameter is ignored here, unlike SetInstanceParameterValue, which throws.
            if (parameter == null) return;

            // The delegate is built once per StorageType and reused; building it throws for None
            // and for unlisted storage types.
            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }

            cached_ValueSetters[parameter.StorageType].Invoke(value, parameter);
        }

        public static void SetParameterValue(this Element element, string sharedParameter, object value, string unit)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();

            // check if lookup on built in name. if not found lookup on guid
            var parameter = element.Parameters.OfType<Parameter>().Where(X => X.Definition is InternalDefinition).Where(X => string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            parameter ??= element.Parameters.OfType<Parameter>().Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (parameter == null) return;

            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }

            var valueSetter = cached_ValueSetters[parameter.StorageType];

            var symbols = new DisplayUnitGenerator();
            // Picks the unit whose symbol label equals unit, ignoring case, among the units valid
            // for the parameter's data type. A new DisplayUnitGenerator is made on each call, so
            // its symbol cache does not carry over between calls.
            var unitInfo = symbols.FetchSymbols(parameter.Definition.GetDataType()).Where(X => string.Equals(X.Item2, unit, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (unitInfo != null)
            {
                Trace.TraceInformation($"Display unit found : using {unitInfo.Item1}");
                // The value is parsed as an en-US double, converted from the matched unit into
                // Revit internal units, then turned back into en-US text because the setters take
                // text and parse it again. For example, 1000 with a millimetre symbol on a length
                // parameter becomes about 3.28084 (feet).
                valueSetter.Invoke(UnitUtils.ConvertToInternalUnits(double.Parse(value.ToString(), en_US), unitInfo.Item1).ToString(en_US), parameter);
            }
            else
            {
                // With no matching symbol, whether from an unknown label or a non-measurable spec
                // that yields no symbols, the value is passed through unconverted.
                valueSetter.Invoke(value, parameter);
            }
        }


        /// <summary>
        /// Uses the same lookup order as SetParameterValue and returns null when no parameter
        /// matches.
        /// </summary>
        public static string GetParameterValue(this Element element, string sharedParameter, string unit)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();

            var parameter = element.Parameters.OfType<Parameter>().Where(X => X.Definition is InternalDefinition).Where(X => string.Equals((X.Definition as InternalDefinition).BuiltInParameter.ToString(), sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            parameter ??= element.Parameters.OfType<Parameter>().Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (parameter == null) return null;

            // Integers and doubles are turned into text with the current culture, not en_US, so a
            // value written as "2.5" may read back as "2,5".
            if (!cached_ValueGetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedGetterForStorageType(parameter.StorageType);
            }

            // A string parameter without a value gives null.
            return cached_ValueGetters[parameter.StorageType].Invoke(parameter, unit)?.ToString();
        }

        /// <summary>
        /// sets a parameter value on an instance to an element.
        /// will not commit to document with this method.
        /// Will throw an argument exception if the instance parameter is not found 
        /// </summary>
        public static void SetInstanceParameterValue(this Element element, string sharedParameter, object value)
        {
            // Init if not yet initialized
            if (spf == null) spf = Services.Mef.MefServiceLocator.Instance.GetInstance<ISharedParameters>();

            // Matches on definition name only, with no built-in name lookup first.
            var parameter = element.Parameters.OfType<Parameter>().Where(X => string.Equals(X.Definition.Name, sharedParameter, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (parameter == null)
            {
                throw new ArgumentException(string.Format("Parameter not found on instance {0} ==> {1}", sharedParameter, element.Name));
            }

            if (!cached_ValueSetters.ContainsKey(parameter.StorageType))
            {
                CreateCachedSetterForStorageType(parameter.StorageType);
            }

            cached_ValueSetters[parameter.StorageType].Invoke(value, parameter);
        }

        /// <summary>
        /// Resets every writable parameter whose name starts with "Gyproc." (ignoring case) to 0,
        /// 0.0 or an empty string according to its storage type; ElementId and None parameters are
        /// left as they are. The prefix also covers "Gyproc.I." names, so instance-prefixed
        /// parameters are reset too.
        /// </summary>
        public static void ClearCustomTypeParameters(this Element element)
        {
            // ToList gathers the matches before any Set call runs, so values are not changed while
            // the parameter set is being enumerated.
            element.Parameters.OfType<Parameter>()
                .Where(X => X.Definition.Name.StartsWith("Gyproc.", StringComparison.OrdinalIgnoreCase))
                .Where(X => !X.IsReadOnly)
                .ToList()
                .ForEach(X =>
                {
                    switch (X.StorageType)
                    {
                        case StorageType.None:
                            // This return leaves only the lambda for this parameter; ForEach goes
                            // on with the next one.
                            return;
                        case StorageType.Integer:
                            X.Set(0);
                            break;
                        case StorageType.Double:
                            X.Set(0.0);
                            break;
                        case StorageType.String:
                            X.Set("");
                            break;
                        default:
                            return;
                    }
                });
        }

        /// <summary>
        /// Same as ClearCustomTypeParameters, but limited to names starting with "Gyproc.I.".
        /// </summary>
        public static void ClearCustomInstanceParameters(this Element element)
        {
            element.Parameters.OfType<Parameter>().Where(X => X.Definition.Name.StartsWith("Gyproc.I.", StringComparison.OrdinalIgnoreCase))
                .Where(X => !X.IsReadOnly)
                .ToList()
                .ForEach(X =>
                {
                    switch (X.StorageType)
                    {
                        case StorageType.None:
                            return;
                        case StorageType.Integer:
                            X.Set(0);
                            break;
                        case StorageType.Double:
                            X.Set(0.0);
                            break;
                        case StorageType.String:
                            X.Set("");
                            break;
                        default:
                            return;
                    }
                });
        }

        public static void RemoveParameterFromProject(this Definition def, Document doc)
        {
            // Removes this definition's entry, with every category it held, from the document's
            // binding map.
            doc.ParameterBindings.Remove(def);
        }

        /// <summary>
        /// Builds the setter for one storage type and adds it to the cache. Add throws if the key
        /// is already present, so callers check ContainsKey first.
        /// </summary>
        private static void CreateCachedSetterForStorageType(StorageType storageType)
        {
            Action<object, Parameter> action = null;
            switch (storageType)
            {
                case StorageType.None:
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
                case StorageType.Integer:
                    action = (value, parameter) =>
                    {
                        // Blank or whitespace text leaves the value unchanged instead of failing
                        // the parse, while a null value throws at ToString.
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            // int.Parse uses the current culture: "12" sets 12, while "12.0"
                            // throws FormatException.
                            parameter.Set(int.Parse(value.ToString()));
                        }
                    };
                    break;
                case StorageType.Double:
                    action = (value, parameter) =>
                    {
                        if (!string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            // Parsed as en-US, so "0.5" sets 0.5. The number is stored as given,
                            // in internal units, because this setter does no unit conversion.
                            parameter.Set(double.Parse(value.ToString(), en_US));
                        }
                    };
                    break;
                case StorageType.String:
                    // Stores the text from the value's ToString, so a number passed in is stored
                    // in its current-culture form.
                    action = (value, parameter) => { parameter.Set(value.ToString()); };
                    break;
                case StorageType.ElementId:
                    // Takes an ElementId or its number as text.
                    action = (value, parameter) => { parameter.Set(new ElementId(long.Parse(value.ToString()))); };
                    break;
                default:
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
            }

            cached_ValueSetters.Add(storageType, action);
        }

        /// <summary>
        /// Builds the reader for one storage type; only the Double reader uses the unit argument.
        /// </summary>
        private static void CreateCachedGetterForStorageType(StorageType storageType)
        {
            Func<Parameter, string, object> func = null;
            switch (storageType)
            {
                case StorageType.None:
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
                case StorageType.Integer:
                    func = (p, unit) => { return p.AsInteger(); };
                    break;
                case StorageType.Double:
                    func = 
                        (p, unit) =>
                        {

                            // Symbols are regenerated on every read, since the generator is new
                            // each time. For example, an internal length of 1.0 read with a
                            // millimetre symbol gives 304.8, and with an unknown symbol gives 1.0.
                            var symbols = new DisplayUnitGenerator();
                            var unitInfo = symbols.FetchSymbols(p.Definition.GetDataType()).Where(X => string.Equals(X.Item2, unit, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            // The value read is in internal units; it is given in the named display
                            // unit when that unit is valid for the parameter's spec.
                            return unitInfo != null ? UnitUtils.ConvertFromInternalUnits(p.AsDouble(), unitInfo.Item1) : p.AsDouble();
                        };
                    break;
                case StorageType.String:
                    func = (p, unit) => { return p.AsString(); };
                    break;
                case StorageType.ElementId:
                    // Returns the ElementId itself; GetParameterValue turns it into text with
                    // ToString.
                    func = (p, unit) => { return p.AsElementId(); };
                    break;
                default:
                    throw new NotImplementedException("Storage Type not yet implemented on parameter");
            }

            cached_ValueGetters.Add(storageType, func);
        }
    }
}
