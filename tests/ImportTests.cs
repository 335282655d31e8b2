/*
 * Drives the page's import call against the test server and inspects what lands in a fresh Revit
 * document. Each texture becomes one material with its downloaded image under the save path, its
 * real-world size, colour, class, identifying parameters and fill pattern. Single-article textures
 * also get a thermal asset. Import, Materials and Bitmap are reused by the other test classes.
 * Each instance gets its own document and its own save folder, set in the constructor before any
 * import reads the settings.
 */
using System.Net.Http;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class ImportTests
{
    /// <summary>
    /// Ids of sample textures the server starts with; the expected names, sizes and values below
    /// belong to them.
    /// </summary>
    public const string Brick = "3f6c2a91-5b7e-4d2a-9c1e-7a8b9c0d1e2f";
    public const string Mix = "8d4e1f22-0c3b-4a6e-b7d8-1e2f3a4b5c6d";
    private readonly Document document = TestHost.NewDocument();
    /// <summary>
    /// A new folder for each test, so an image left by an earlier import cannot make File.Exists
    /// pass.
    /// </summary>
    private readonly string savePath = Path.Combine(TestHost.Folder, Guid.NewGuid().ToString());

    public ImportTests()
    {
        Properties.Settings.Default.LanguageCode = "be-nl";
        Properties.Settings.Default.SavePath = savePath;
    }

    /// <summary>
    /// Calls the import as the page would, through the view model of the process-wide locator, so
    /// it acts on whichever document NewDocument made active last.
    /// </summary>
    public static void Import(string id) => TestHost.Resolve<IWebviewWindowDataContext>().RevitJsObject.import(id);

    public static List<Material> Materials(Document document) =>
        new FilteredElementCollector(document).OfClass(typeof(Material)).Cast<Material>().ToList();

    /// <summary>
    /// Walks from the material to its appearance asset element, then its rendering asset, then the
    /// property named by the configuration's UnifiedBitmap, and then that property's single
    /// connected asset, which holds the image path and real-world scale.
    /// </summary>
    public static Asset Bitmap(Material material) =>
        ((AppearanceAssetElement)material.Document.GetElement(material.AppearanceAssetId)).GetRenderingAsset()
            .FindByName(TestHost.Configuration.UnifiedBitmap).GetSingleConnectedAsset();

    [Fact]
    public void ImportedTexturesBecomeMaterialsWithImageSizePatternTechnicalValuesAndId()
    {
        // The window double is shared by the whole run, so the count is compared against its value
        // at the start of the test.
        int closed = TestHost.Windows.Closed;

        Import(Brick);
        Import(Mix);

        Assert.Equal(closed + 2, TestHost.Windows.Closed);
        var brick = Materials(document).Single(m => m.Name == "Rode gevelsteen");
        var bitmap = Bitmap(brick);
        string image = ((AssetPropertyString)bitmap.FindByName("unifiedbitmap_Bitmap")).Value;
        Assert.Equal(Path.Combine(savePath, Brick + ".png"), image);
        Assert.True(File.Exists(image));
        // The texture's millimetres are expected in inches: 1100 / 25.4 ≈ 43.307, and 650 / 25.4 ≈
        // 25.591.
        Assert.Equal(1100 / 25.4, ((AssetPropertyDistance)bitmap.FindByName("texture_RealWorldScaleX")).Value, 6);
        Assert.Equal(650 / 25.4, ((AssetPropertyDistance)bitmap.FindByName("texture_RealWorldScaleY")).Value, 6);
        Assert.Equal((160, 82, 45), (brick.Color.Red, brick.Color.Green, brick.Color.Blue));
        Assert.Equal("Galrolix", brick.MaterialClass);
        Assert.Equal(Brick, brick.LookupParameter(RevitHandler.TextureIdParameter).AsString());
        Assert.Equal(TestHost.Configuration.VDSDescription, brick.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
        Assert.Equal("GS-210-RD", brick.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());

        var grid = Assert.Single(((FillPatternElement)document.GetElement(brick.SurfaceForegroundPatternId)).GetFillPattern().GetFillGrids());
        // Fill grids are in feet: 220 / 304.8 ≈ 0.7218 for the offset, and 65 / 304.8 ≈ 0.2133 for
        // the shift and for both segments.
        Assert.Equal(220 / 304.8, grid.Offset, 9);
        Assert.Equal(65 / 304.8, grid.Shift, 9);
        Assert.All(grid.GetSegments(), dashOrGap => Assert.Equal(65 / 304.8, dashOrGap, 9));
        Assert.Equal(2, grid.GetSegments().Count);
        var thermal = ((PropertySetElement)document.GetElement(brick.ThermalAssetId)).GetThermalAsset();
        // The expected conductivity is 0.9 divided by 0.3048 (metres per foot), about 2.953.
        Assert.Equal(0.9 / 0.3048, thermal.ThermalConductivity, 6);
        Assert.Equal(1800 * TestHost.Configuration.DensityMultiplier, thermal.Density, 6);

        // A texture of several articles has no technical values.
        var mix = Materials(document).Single(m => m.Name == "Grijze mix");
        Assert.Equal(ElementId.InvalidElementId, mix.ThermalAssetId);
        Assert.Null(mix.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
        Assert.Equal(Mix, mix.LookupParameter(RevitHandler.TextureIdParameter).AsString());
    }

    [Fact]
    public void AnUnknownTextureChangesNothingAndKeepsThePageOpen()
    {
        int closed = TestHost.Windows.Closed;

        // The failed download surfaces to the caller of import as an HttpRequestException.
        Assert.ThrowsAny<HttpRequestException>(() => Import(Guid.NewGuid().ToString()));

        // No partial material is left behind, and an unchanged Closed count shows the page was not
        // closed.
        Assert.Empty(Materials(document));
        Assert.Equal(closed, TestHost.Windows.Closed);
    }

    [Fact]
    public void ATakenNameGetsASuffix()
    {
        Import(Brick);
        Import(Brick);

        // The second import of the same texture gets the suffix " (2)" instead of a clash or a
        // replacement.
        Assert.Equal(new[] { "Rode gevelsteen", "Rode gevelsteen (2)" }, Materials(document).Select(m => m.Name).OrderBy(n => n));
    }
}
