/*
 * Builds the single Revit session, the test server and the MEF composition that every test shares,
 * and registers them with MefServiceLocator. The window controller and the dispatcher are replaced
 * by the doubles. Static fields initialize in textual order before the static constructor runs.
 * Server must therefore come before the JSON files, since ReadJson rewrites their URLs to its
 * address. Parallel runs are switched off because all tests share the locator, the window double,
 * the settings and the active document.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;
using Evleria.Galrolix.TextureGenerator.Services.Threading;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evleria.Galrolix.TextureGenerator.Tests;

/// <summary>
/// One Revit session and one composition for the whole run, as the add-in's locator is process-wide.
/// </summary>
internal static class TestHost
{
    /// <summary>
    /// One temporary folder for the run; the shared-parameter file, save folders and test files all
    /// go under it.
    /// </summary>
    public static readonly string Folder = Directory.CreateTempSubdirectory("galrolix-tests").FullName;
    public static readonly Application Application = new();
    public static readonly UIControlledApplication ControlledApplication = new(Application);
    public static readonly UIApplication App = new(Application);
    public static readonly VdsServerProcess Server = new();
    public static readonly LanguageConfiguration Languages = ReadJson<LanguageConfiguration>("Locales.json");
    public static readonly AppConfiguration Configuration = ReadJson<AppConfiguration>("AppConfiguration.json");
    /// <summary>
    /// Shared by every test, so tests compare its counters against the value read at their start.
    /// </summary>
    public static readonly WindowControllerDouble Windows = new();
    /// <summary>
    /// Only these parts are discovered from their attributes; what they import from outside this
    /// list is supplied as exported values in the constructor.
    /// </summary>
    public static readonly CompositionContainer Container = new(new TypeCatalog(
        typeof(RevitJSObject), typeof(WebviewWindowDataContext), typeof(RevitExternalEventManager),
        typeof(RevitHandler), typeof(VDSDownloadHandler), typeof(BaseLogicController)));

    static TestHost()
    {
        // As OnStartup composes them; the window controller and the dispatcher are this test's doubles.
        AttributedModelServices.ComposeExportedValue(Container, Languages);
        AttributedModelServices.ComposeExportedValue(Container, Configuration);
        AttributedModelServices.ComposeExportedValue<IWindowController>(Container, Windows);
        AttributedModelServices.ComposeExportedValue<IThreadDispatcher>(Container, new ThreadDispatcherDouble());
        // The container exports itself, for parts that import it.
        AttributedModelServices.ComposeExportedValue(Container, Container);
        // These are contract names; MEF matches them to the parts' named imports, so the strings
        // have to agree.
        AttributedModelServices.ComposeExportedValue(Container, "REVITUIAPP", ControlledApplication);
        AttributedModelServices.ComposeExportedValue(Container, "UPLOADEDVDSFILES", new Dictionary<string, string>());
        // Initiate comes after every export has been added. The shared-parameter service is
        // registered as an instance built on the run's folder and session.
        MefServiceLocator.Initiate(Container);
        MefServiceLocator.Instance.RegisterServiceByInstance<ISharedParameters>(
            new SharedParameters(new FileInfo(Path.Combine(Folder, "Galrolix_Revit_Shared_Parameters.txt")), ControlledApplication));
    }

    /// <summary>A file that ships with the add-in, pointed at the test's own server.</summary>
    public static T ReadJson<T>(string name) => JsonSerializer.Deserialize<T>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name)).Replace("http://localhost:5080", Server.BaseUrl).Replace("ws://localhost:5080", Server.BaseUrl.Replace("http", "ws")));

    /// <summary>
    /// Resolves through the process-wide locator rather than Container, so tests get the same
    /// instances as the add-in code.
    /// </summary>
    public static T Resolve<T>() => MefServiceLocator.Instance.GetInstance<T>();

    /// <summary>A new document, made the active one.</summary>
    public static Document NewDocument()
    {
        // Setting ActiveUIDocument is what directs later imports, updates and services at this
        // document.
        var document = Application.NewProjectDocument(UnitSystem.Metric);
        App.ActiveUIDocument = new UIDocument(document);
        return document;
    }

    public static void InTransaction(Document document, Action action)
    {
        // If action throws, Commit is skipped and the using statement disposes the still-open
        // transaction.
        using var transaction = new Transaction(document, "test");
        transaction.Start();
        action();
        transaction.Commit();
    }
}
