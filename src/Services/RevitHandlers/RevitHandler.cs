using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Net.Http;
using System.Security.Cryptography;
using Autodesk.Revit.UI.Events;
using static System.Net.Mime.MediaTypeNames;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks.Models;
using System.Windows.Documents;
using Autodesk.Revit.DB.Plumbing;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Autodesk.Revit.DB.Visual;
using System.IO;
using System.Net.Http.Json;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class BrickLine
    {
        public double StartX {  get; set; }
        public double StartY { get; set; }
        public double RepeatX { get; set; }
        public double RepeatY { get; set;  }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double DashFactor { get; set; }

        public double StartXFeet
        {
            get
            {
                return Convert(StartX);
            }
        }
        public double StartYFeet
        {
            get
            {
                return Convert(StartY);
            }
        }
        public double RepeatXFeet
        {
            get
            {
                return Convert(RepeatX);
            }
        }
        public double RepeatYFeet
        {
            get
            {
                return Convert(RepeatY);
            }
        }
        public double OffsetXFeet
        {
            get
            {
                return Convert(OffsetX);
            }
        }
        public double OffsetYFeet
        {
            get
            {
                return Convert(OffsetY);
            }
        }
        public double VerticalFill
        {
            get
            {
                return DashFactor * RepeatYFeet;
            }
        }
        public double VerticalUnfill
        {
            get
            {
                return (1.0 - DashFactor) * RepeatYFeet;
            }
        }

        private double Convert(double mm)
        {
            return UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters);
        }

    }
    public class InvalidTextures
    {
        public List<string> MaterialsWithRemovedTextures;
        public List<string> TexturesToUpdate;

        public InvalidTextures(List<string> materials, List<string> updateTextures)
        {
            MaterialsWithRemovedTextures = materials;
            TexturesToUpdate = updateTextures;
        }
    }

    /// <summary>
    /// A texture as the document holds it, which the server compares with its own.
    /// </summary>
    public class TextureVersion
    {
        public string Id { get; set; }
        public int Version { get; set; }
    }

    /// <summary>
    /// The server's answer about a document's textures: those it no longer holds and those changed.
    /// </summary>
    public class VerifyResponse
    {
        public List<string> Removed { get; set; } = new();
        public List<string> Changed { get; set; } = new();
    }

    public class MaterialWithElements
    {
        public Material? Material { get; set; }
        public double Area { get; set; }
    }
    public class ProjectResponse
    {
        public string ProjectId { get; set; }
    }

    /// <summary>
    /// Makes and keeps up to date the add-in's materials, each of which holds its texture's id in a
    /// VDS shared parameter.
    /// </summary>
    [Export(typeof(IRevitHandler))]
    public class RevitHandler : IRevitHandler
    {
        internal const string TextureIdParameter = "VDS_TextureId";
        internal const string TextureVersionParameter = "VDS_TextureVersion";
        private static readonly HttpClient http = new();
        private const string UnifiedBitmapSchema = "UnifiedBitmapSchema";
        private readonly IRevitExternalEventManager externalEventManager;
        private readonly AppConfiguration configuration;

        [ImportingConstructor]
        public RevitHandler(IRevitExternalEventManager externalEventManager, AppConfiguration configuration)
        {
            this.externalEventManager = externalEventManager;
            this.configuration = configuration;
        }

        public void CreateNewMaterial(Texture texture)
        {
            Run(app =>
            {
                Document document = app.ActiveUIDocument.Document;
                using var transaction = new Transaction(document, "Galrolix: " + texture.Name);
                transaction.Start();
                string name = texture.Name;
                for (int i = 2; !Material.IsNameUnique(document, name); i++)
                {
                    name = string.Format("{0} ({1})", texture.Name, i);
                }
                var material = (Material)document.GetElement(Material.Create(document, name));
                ApplyTexture(app, material, texture);
                transaction.Commit();
                return material.Id;
            });
        }

        /// <summary>
        /// Runs a function in Revit's API context and waits for its result; its error is thrown here.
        /// </summary>
        private T Run<T>(Func<UIApplication, T> function)
        {
            var item = new QueueItemFunction<T> { FunctionToExecute = (app, ct) => function(app) };
            externalEventManager.EnqueueItem(item);
            item.Completed.WaitOne();
            item.ReThrowIfNeeded();
            return item.Result;
        }

        /// <summary>
        /// Puts the texture's image, size, colour, pattern, technical values and id on the material
        /// and its own appearance asset. Needs an open transaction.
        /// </summary>
        private void ApplyTexture(UIApplication app, Material material, Texture texture)
        {
            Document document = material.Document;
            var color = new Color(texture.Color.R, texture.Color.G, texture.Color.B);
            material.Color = color;
            material.MaterialClass = configuration.MaterialClass;

            if (document.GetElement(material.AppearanceAssetId) is not AppearanceAssetElement assetElement)
            {
                Asset library = app.Application.GetAssets(AssetType.Appearance).First(x => x.FindByName(configuration.UnifiedBitmap) != null);
                assetElement = AppearanceAssetElement.Create(document, material.Name, library);
                material.AppearanceAssetId = assetElement.Id;
            }
            using (var scope = new AppearanceAssetEditScope(document))
            {
                Asset asset = scope.Start(assetElement.Id);
                SetBitmap(asset.FindByName(configuration.UnifiedBitmap), texture);
                SetBitmap(asset.FindByName(configuration.PatternMap), texture);
                (asset.FindByName(configuration.Color) as AssetPropertyDoubleArray4d)?.SetValueAsColor(color);
                (asset.FindByName(configuration.TintColor) as AssetPropertyDoubleArray4d)?.SetValueAsColor(color);
                if (asset.FindByName(configuration.TintToggle) is AssetPropertyBoolean tint) tint.Value = true;
                scope.Commit(true);
            }

            if (texture.BrickLines.Count > 0)
            {
                var pattern = new FillPattern(material.Name, FillPatternTarget.Model, FillPatternHostOrientation.ToHost);
                pattern.SetFillGrids(texture.BrickLines.Select(ToFillGrid).ToList());
                var patternElement = FillPatternElement.GetFillPatternElementByName(document, FillPatternTarget.Model, material.Name);
                if (patternElement == null) patternElement = FillPatternElement.Create(document, pattern); else patternElement.SetFillPattern(pattern);
                material.SurfaceForegroundPatternId = patternElement.Id;
            }

            var technicalInfo = new VDSTechnicalInfo(texture, configuration);
            if (!technicalInfo.IsMixture)
            {
                var thermal = new ThermalAsset(material.Name, ThermalMaterialType.Solid)
                {
                    ThermalConductivity = UnitUtils.ConvertToInternalUnits(technicalInfo.ThermalConductivity, UnitTypeId.WattsPerMeterKelvin),
                    Density = technicalInfo.Density * configuration.DensityMultiplier,
                };
                if (document.GetElement(material.ThermalAssetId) is PropertySetElement propertySet) propertySet.SetThermalAsset(thermal);
                else material.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, PropertySetElement.Create(document, thermal).Id);
                material.SetParameterValue(BuiltInParameter.ALL_MODEL_URL.ToString(), technicalInfo.ProductUrl ?? string.Empty);
                material.SetParameterValue(BuiltInParameter.ALL_MODEL_MODEL.ToString(), technicalInfo.ArticleCode ?? string.Empty);
            }

            material.SetParameterValue(configuration.Description, configuration.VDSDescription);
            material.SetParameterValue(configuration.Keyword, configuration.VDSKeywords);
            material.Category.SetParameterInstanceBinding(TextureIdParameter, SpecTypeId.String.Text, app);
            material.SetParameterValue(TextureIdParameter, texture.Id.ToString());
            material.Category.SetParameterInstanceBinding(TextureVersionParameter, SpecTypeId.Int.Integer, app);
            material.SetParameterValue(TextureVersionParameter, texture.Version);
        }

        /// <summary>
        /// The document's materials that hold a texture id, with that id and the version fetched.
        /// </summary>
        private static List<(Material Material, string Id, int Version)> TextureMaterials(Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(Material)).Cast<Material>()
                .Select(m => (Material: m, Id: m.GetParameterValue(TextureIdParameter, null), Version: m.GetParameterValue(TextureVersionParameter, null)))
                .Where(m => !string.IsNullOrEmpty(m.Id))
                .Select(m => (m.Material, m.Id, int.TryParse(m.Version, out int version) ? version : 0))
                .ToList();
        }

        /// <summary>
        /// Connects a bitmap of the texture's image to the property, at the texture's real-world size.
        /// </summary>
        private void SetBitmap(AssetProperty property, Texture texture)
        {
            if (property == null) return;
            if (property.NumberOfConnectedProperties == 0) property.AddConnectedAsset(UnifiedBitmapSchema);
            Asset bitmap = property.GetSingleConnectedAsset();
            ((AssetPropertyString)bitmap.FindByName(configuration.BitMap)).Value = texture.ImagePath;
            SetDistance(bitmap.FindByName(configuration.ScaleX) as AssetPropertyDistance, texture.Width);
            SetDistance(bitmap.FindByName(configuration.ScaleY) as AssetPropertyDistance, texture.Height);
            if (bitmap.FindByName(configuration.ScaleLock) is AssetPropertyBoolean scaleLock) scaleLock.Value = texture.Width == texture.Height;
            if (bitmap.FindByName(configuration.Rotation) is AssetPropertyDouble rotation) rotation.Value = texture.Rotation;
        }

        /// <summary>
        /// A size in millimetres, in the distance's own unit: inches or feet.
        /// </summary>
        private void SetDistance(AssetPropertyDistance? distance, double millimetres)
        {
            if (distance == null) return;
            distance.Value = millimetres * (distance.GetUnitTypeId() == UnitTypeId.Inches ? configuration.InchMultiplier : configuration.FeetMultiplier);
        }

        /// <summary>
        /// A vertical joint line: drawn for VerticalFill, left out for VerticalUnfill, repeated
        /// every RepeatX and shifted by OffsetY from one line to the next.
        /// </summary>
        private static FillGrid ToFillGrid(BrickLine line)
        {
            var grid = new FillGrid
            {
                Angle = Math.PI / 2,
                Origin = new UV(line.StartXFeet, line.StartYFeet),
                Offset = line.RepeatXFeet,
                Shift = line.OffsetYFeet,
            };
            if (line.VerticalFill > 0 && line.VerticalUnfill > 0)
            {
                grid.SetSegments(new List<double> { line.VerticalFill, line.VerticalUnfill });
            }
            return grid;
        }

        /// <summary>
        /// Puts the texture on each material that has it; each keeps its name and element id. Runs
        /// in Revit's API context.
        /// </summary>
        public void UpdateTexture(Texture texture, UIApplication app)
        {
            Document document = app.ActiveUIDocument.Document;
            using var transaction = new Transaction(document, "Galrolix: " + texture.Name);
            transaction.Start();
            foreach (var material in TextureMaterials(document).Where(m => m.Id == texture.Id.ToString()))
            {
                ApplyTexture(app, material.Material, texture);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Sends the active document's project data, collected through the external event manager,
        /// and gives the project id that the server answers.
        /// </summary>
        public Task<string> GetProjectId(Locale localeConfig)
        {
            return PostProject(localeConfig, Run(app => CollectProject(app.ActiveUIDocument.Document)));
        }

        /// <summary>
        /// As GetProjectId, for a caller in Revit's API context: the data is collected before
        /// anything is awaited.
        /// </summary>
        public Task<string> GetProjectIdWithoutEventManager(Locale localeConfig, UIApplication app)
        {
            return PostProject(localeConfig, CollectProject(app.ActiveUIDocument.Document));
        }

        private static async Task<string> PostProject(Locale locale, VdsProjectData project)
        {
            var response = (await http.PostAsJsonAsync(locale.ProjectDataEndpoint, project)).EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<ProjectResponse>()).ProjectId;
        }

        /// <summary>
        /// The project's name, address, file and place, the model's total area (m²) and volume (m³),
        /// and the area that each of the add-in's textures covers.
        /// </summary>
        private static VdsProjectData CollectProject(Document document)
        {
            var elements = new FilteredElementCollector(document).ToElements();
            return new VdsProjectData
            {
                ProjectName = document.ProjectInformation.GetParameterValue(BuiltInParameter.PROJECT_NAME.ToString(), null),
                Address = document.ProjectInformation.GetParameterValue(BuiltInParameter.PROJECT_ADDRESS.ToString(), null),
                FileName = Path.GetFileName(document.PathName),
                Longitude = (int)(document.SiteLocation.Longitude * 180 / Math.PI),
                Latitude = (int)(document.SiteLocation.Latitude * 180 / Math.PI),
                TotalArea = SquareMeters(elements.Sum(e => e.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() ?? 0)),
                TotalVolume = UnitUtils.ConvertFromInternalUnits(elements.Sum(e => e.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED)?.AsDouble() ?? 0), UnitTypeId.CubicMeters),
                Textures = TextureMaterials(document).Select(t => new VdsTextureData
                {
                    TextureId = Guid.Parse(t.Id),
                    Area = SquareMeters(elements.Sum(e => e.GetMaterialArea(t.Material.Id, false))),
                }).ToList(),
            };
        }

        private static double SquareMeters(double squareFeet)
        {
            return UnitUtils.ConvertFromInternalUnits(squareFeet, UnitTypeId.SquareMeters);
        }

        /// <summary>
        /// Asks the server about the document's textures, updates those it changed and names the
        /// materials whose texture it no longer holds.
        /// </summary>
        public InvalidTextures VerifyTextures(Locale localeConfig)
        {
            return Run(app =>
            {
                var materials = TextureMaterials(app.ActiveUIDocument.Document);
                if (materials.Count == 0) return new InvalidTextures(new List<string>(), new List<string>());

                var request = materials.Select(m => new TextureVersion { Id = m.Id, Version = m.Version }).DistinctBy(m => m.Id).ToList();
                var response = http.PostAsJsonAsync(localeConfig.UpdateTextureUrl, request).GetAwaiter().GetResult();
                var answer = response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<VerifyResponse>().GetAwaiter().GetResult();
                var downloadHandler = Mef.MefServiceLocator.Instance.GetInstance<IVDSDownloadHandler>();
                foreach (var id in answer.Changed)
                {
                    downloadHandler.UpdateMaterial(localeConfig.DownloadTextureEndpoint + id, app);
                }
                return new InvalidTextures(materials.Where(m => answer.Removed.Contains(m.Id)).Select(m => m.Material.Name).ToList(), answer.Changed);
            });
        }
    }
}
