/*
 * Checks the page's Update call after textures change or vanish on the server. Materials made from
 * changed textures are refreshed in place, keeping their names and element ids. The names of
 * materials whose texture is gone come back in a JSON report with hasProducts and
 * productsToReport. PutTexture stands for the maker's side through the server's texture API, so
 * each test works on its own fresh ids.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class UpdateTests
{
    private readonly Document document = TestHost.NewDocument();

    public UpdateTests()
    {
        Properties.Settings.Default.LanguageCode = "be-nl";
        Properties.Settings.Default.SavePath = Path.Combine(TestHost.Folder, Guid.NewGuid().ToString());
    }

    /// <summary>The maker's side: puts a texture on the server, new or replacing one.</summary>
    private static void PutTexture(string id, string name, double width, byte[] image) =>
        TestHost.Server.Http.PutAsJsonAsync($"{TestHost.Server.BaseUrl}/api/textures/{id}", new
        {
            Name = name, Width = width, Height = 500, Color = new { R = 10, G = 20, B = 30 }, Image = Convert.ToBase64String(image),
        }, JsonSerializerOptions.Default).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// Update returns JSON text; only its root element is kept.
    /// </summary>
    private static JsonElement Update() => JsonDocument.Parse(TestHost.Resolve<IWebviewWindowDataContext>().RevitJsObject.Update()).RootElement;

    [Fact]
    public void AChangedTextureIsUpdatedInPlaceAndARemovedOneIsReported()
    {
        string changed = Guid.NewGuid().ToString(), removed = Guid.NewGuid().ToString(), unchanged = Guid.NewGuid().ToString();
        // Each texture gets distinct image bytes, so the file behind a bitmap path can be told
        // apart later.
        PutTexture(changed, "Changed", 1000, new byte[] { 1 });
        PutTexture(removed, "Removed", 1000, new byte[] { 2 });
        PutTexture(unchanged, "Unchanged", 1000, new byte[] { 3 });
        foreach (var id in new[] { changed, removed, unchanged }) ImportTests.Import(id);
        // A material of the user's own has the texture-id parameter, without a value.
        TestHost.InTransaction(document, () => Material.Create(document, "Concrete"));
        // Comparing this name-to-id map after Update shows that no material was added, removed,
        // renamed or recreated.
        var before = ImportTests.Materials(document).ToDictionary(m => m.Name, m => m.Id);

        // After the update the width should read 2000 / 25.4 ≈ 78.74 in, and the image file should
        // hold the two new bytes.
        PutTexture(changed, "Changed", 2000, new byte[] { 4, 5 });
        TestHost.Server.Http.DeleteAsync($"{TestHost.Server.BaseUrl}/api/textures/{removed}").Result.EnsureSuccessStatusCode();
        var report = Update();

        Assert.True(report.GetProperty("hasProducts").GetBoolean());
        // Only the removed texture is reported; neither the user's Concrete nor the unchanged
        // texture appears.
        Assert.Equal(new[] { "Removed" }, report.GetProperty("productsToReport").EnumerateArray().Select(e => e.GetString()));
        Assert.Equal(before, ImportTests.Materials(document).ToDictionary(m => m.Name, m => m.Id));
        var bitmap = ImportTests.Bitmap(ImportTests.Materials(document).Single(m => m.Name == "Changed"));
        Assert.Equal(2000 / 25.4, ((AssetPropertyDistance)bitmap.FindByName("texture_RealWorldScaleX")).Value, 6);
        Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(((AssetPropertyString)bitmap.FindByName("unifiedbitmap_Bitmap")).Value));
        var kept = ImportTests.Bitmap(ImportTests.Materials(document).Single(m => m.Name == "Unchanged"));
        // The untouched texture keeps 1000 / 25.4 ≈ 39.37 in.
        Assert.Equal(1000 / 25.4, ((AssetPropertyDistance)kept.FindByName("texture_RealWorldScaleX")).Value, 6);
    }

    [Fact]
    public void ADocumentWithoutTheAddinsMaterialsReportsNothing()
    {
        TestHost.InTransaction(document, () => Material.Create(document, "Concrete"));

        // With no imported materials in the document, the report's list is empty.
        Assert.Empty(Update().GetProperty("productsToReport").EnumerateArray());
    }
}
