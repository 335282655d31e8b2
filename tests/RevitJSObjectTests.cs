/*
 * Exercises the callbacks the page makes on the window's view model object. These cover the title
 * and size, the status message as JSON, the language switch that relabels ribbon buttons and saves
 * the code, and the save path. The view model is resolved from the shared composition, so its
 * state carries over between tests.
 */
using System.Reflection;
using Evleria.Galrolix.TextureGenerator.Commands;
using System.Text.Json;
using Autodesk.Revit.UI;
using Evleria.Galrolix.TextureGenerator.Ribbon;
using Evleria.Galrolix.TextureGenerator.Services.EventManager;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class RevitJSObjectTests
{
    private readonly WebviewWindowDataContext viewmodel = (WebviewWindowDataContext)TestHost.Resolve<IWebviewWindowDataContext>();

    private IRevitJSObject Page => viewmodel.RevitJsObject;

    [Fact]
    public void WindowCallbacksReachTheWindowsViewModel()
    {
        var changed = new List<string>();
        // Recorded to check that each setter raises PropertyChanged once, in the order of the
        // calls.
        viewmodel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        viewmodel.Message = "Texture imported";

        Page.setWindowTitle("Import");
        Page.resize(640, 480);
        var message = JsonDocument.Parse(Page.getMessage()).RootElement;

        // Width and height come back as long, hence 640L and 480L in the tuple comparison.
        Assert.Equal(("Import", 640L, 480L), (viewmodel.Title, viewmodel.Width, viewmodel.Height));
        Assert.Equal(new[] { "Message", "Title", "Width", "Height" }, changed);
        Assert.Equal("Texture imported", message.GetProperty("message").GetString());
        Assert.Equal("TEXTURE_DOWNLOAD", message.GetProperty("msgType").GetString());
        Assert.False(message.GetProperty("isError").GetBoolean());
    }

    [Fact]
    public void SetLanguageRelabelsTheRibbonAndSavesTheCodeButAnUnknownCodeChangesNothing()
    {
        // BuildRibbon loads the buttons' images, which needs WPF: the button is added as it adds it.
        var attribute = typeof(VdsDownloadCommand).GetCustomAttribute<ButtonAttribute>();
        var button = (PushButton)TestHost.ControlledApplication.GetRibbonPanel("Test", "Test")
            .AddItem(new PushButtonData(Guid.NewGuid().ToString(), attribute.Text, "", typeof(VdsDownloadCommand).FullName));
        // RibbonBuilder.Buttons is static, so this button stays registered for the rest of the
        // run.
        RibbonBuilder.Buttons.Add(new Ribbon.RibbonButton { Attribute = attribute, PushButton = button });
        // Starting from be-nl makes the switch to BE-FR a real change. The upper-case code then
        // reads back lower-cased.
        Page.setLanguage("be-nl");

        Page.setLanguage("BE-FR");
        Assert.Equal("be-fr", Page.getCurrentLanguage());
        Assert.Equal(TestHost.Languages.Locales[1].Ribbon_Create_Texture, button.ItemText);

        // An unknown code leaves both the saved code and the label as they were. The final call
        // restores be-nl for other tests.
        Page.setLanguage("xx-yy");
        Assert.Equal("be-fr", Page.getCurrentLanguage());
        Assert.Equal(TestHost.Languages.Locales[1].Ribbon_Create_Texture, button.ItemText);
        Page.setLanguage("be-nl");
    }

    [Fact]
    public void SetPathIsWhatGetPathGives()
    {
        var path = Path.Combine(TestHost.Folder, "materials");

        Page.setPath(path);

        Assert.Equal(path, Page.getPath());
    }
}
