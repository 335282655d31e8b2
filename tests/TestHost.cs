using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evleria.Galrolix.TextureGenerator.Tests;

/// <summary>
/// One Revit session and one composition for the whole run, as the add-in's locator is process-wide.
/// </summary>
internal static class TestHost
{
    public static readonly string Folder = Directory.CreateTempSubdirectory("galrolix-tests").FullName;
    public static readonly Application Application = new();
    public static readonly UIControlledApplication ControlledApplication = new(Application);
    public static readonly UIApplication App = new(Application);
    public static readonly LanguageConfiguration Languages = ReadJson<LanguageConfiguration>("Locales.json");
    public static readonly CompositionContainer Container = new(new TypeCatalog());

    static TestHost()
    {
        MefServiceLocator.Initiate(Container);
        MefServiceLocator.Instance.RegisterServiceByInstance<ISharedParameters>(
            new SharedParameters(new FileInfo(Path.Combine(Folder, "Galrolix_Revit_Shared_Parameters.txt")), ControlledApplication));
    }

    public static T ReadJson<T>(string name) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name)));

    /// <summary>A new document, made the active one.</summary>
    public static Document NewDocument()
    {
        var document = Application.NewProjectDocument(UnitSystem.Metric);
        App.ActiveUIDocument = new UIDocument(document);
        return document;
    }

    public static void InTransaction(Document document, Action action)
    {
        using var transaction = new Transaction(document, "test");
        transaction.Start();
        action();
        transaction.Commit();
    }
}
