/*
 * Tests the create-texture flow against the relay that the test host serves. After the
 * controller's Run, a texture posted under the controller's ProjectId must show a confirm window
 * with the import-success message and leave one material of that name. An unknown id must give the
 * download-error message and no material, and after CloseSocket a posted texture must open no
 * window. Each test takes a new document and controller and records how many windows were already
 * opened, so that ConfirmWindow waits for the window this test opens.
 */
using System.ComponentModel.Composition.Hosting;
using System.Net.Http.Json;
using System.Text.Json;
using Autodesk.Revit.DB;
using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Controllers;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.Threading;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class CreateTextureTests
{
    private readonly Document document = TestHost.NewDocument();
    private readonly BaseLogicController controller = (BaseLogicController)TestHost.Resolve<IBaseLogicController>();
    private readonly int opened = TestHost.Windows.Opened.Count;

    /// <summary>
    /// Settings.Default is shared between tests, so each constructor sets it again. A new GUID
    /// folder keeps the files saved by one test apart from those of every other test.
    /// </summary>
    public CreateTextureTests()
    {
        Properties.Settings.Default.LanguageCode = "be-nl";
        Properties.Settings.Default.SavePath = Path.Combine(TestHost.Folder, Guid.NewGuid().ToString());
    }

    /// <summary>The website's part: a texture created for the project.</summary>
    private void CreateOnWebsite(string name) =>
        TestHost.Server.Http.PostAsJsonAsync(TestHost.Configuration.VDSRelayUrl + controller.ProjectId, new { Name = name, Width = 900, Height = 300 },
            JsonSerializerOptions.Default).Result.EnsureSuccessStatusCode();

    private IWebviewWindowDataContext ConfirmWindow()
    {
        // Polls every 50 ms for up to 10 s until the count rises above the one taken at
        // construction. If nothing opens, Last() returns an earlier window and the Url check
        // fails, or it throws if no window was ever opened.
        for (var until = DateTime.Now.AddSeconds(10); TestHost.Windows.Opened.Count == opened && DateTime.Now < until;) Thread.Sleep(50);
        var vm = (IWebviewWindowDataContext)TestHost.Windows.Opened.Last().ViewModel;
        Assert.Equal(TestHost.Configuration.UrlConfirm, vm.Url);
        return vm;
    }

    [Fact]
    public void ATextureCreatedForTheProjectArrivesOverTheSocketAndBecomesAMaterial()
    {
        // Wait() makes Run finish before the texture is posted.
        controller.Run(TestHost.App, false).Wait();
        CreateOnWebsite("Website texture");

        Assert.Equal(TestHost.Languages.Locales[0].Import_Success, ConfirmWindow().Message);
        Assert.Equal("Website texture", ImportTests.Materials(document).Single().Name);
        controller.CloseSocket();
    }

    [Fact]
    public void AnUnknownTextureGivesTheDownloadErrorAndNoMaterial()
    {
        controller.DownloadTexture(Guid.NewGuid().ToString(), TestHost.App);

        Assert.Equal(TestHost.Languages.Locales[0].Import_ErrorDownload_Text, ConfirmWindow().Message);
        Assert.Empty(ImportTests.Materials(document));
    }

    [Fact]
    public void AfterCloseSocketATextureCreatedNoLongerArrives()
    {
        controller.Run(TestHost.App, false).Wait();
        controller.CloseSocket();

        CreateOnWebsite("Too late");
        // This fixed pause gives a late delivery time to open a window before the test asserts
        // that none did.
        Thread.Sleep(1000);

        Assert.Equal(opened, TestHost.Windows.Opened.Count);
        Assert.Empty(ImportTests.Materials(document));
    }

    [Fact]
    public void EveryPartThatTheCommandsAndShutdownResolveIsComposed()
    {
        Assert.NotNull(TestHost.Resolve<AppConfiguration>());
        Assert.NotNull(TestHost.Resolve<IWebviewWindowDataContext>().RevitJsObject);
        Assert.NotNull(TestHost.Resolve<IWindowController>());
        Assert.NotNull(TestHost.Resolve<IBaseLogicController>());
        Assert.NotNull(TestHost.Resolve<IRevitExternalEventManager>());
        Assert.NotNull(TestHost.Resolve<IThreadDispatcher>());
        // The container resolves to itself.
        Assert.Same(TestHost.Container, TestHost.Resolve<CompositionContainer>());
        // Two resolves give different instances, so this part is not shared.
        Assert.NotSame(TestHost.Resolve<IWebviewWindowDataContext>(), TestHost.Resolve<IWebviewWindowDataContext>());
    }
}
