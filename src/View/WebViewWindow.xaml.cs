/*
 * Hosts a WebView2 page in a WPF window and exposes a Revit interaction object to the page's
 * script. When the data context changes, the window takes the view model's RevitJsObject. Once
 * loaded, it posts Init through the shared thread dispatcher's context. Init creates a WebView2
 * environment with its own data folder and attaches the interaction object as a host object. It
 * then injects a script that makes the object a global under its JSObjectName, and only after that
 * navigates to the view model's Url.
 */
using System.Windows;

using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.Threading;
using Evleria.Galrolix.TextureGenerator.ViewModel;

using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Windows.Threading;

namespace Evleria.Galrolix.TextureGenerator.View;

/// <summary>
/// Interaction logic for WebViewWindow.xaml
/// </summary>
public partial class WebViewWindow : Window
{
    CoreWebView2Environment? env;

    public IRevitJSObject? interactions;

    public WebViewWindow()
    {
        InitializeComponent();
        // The view model can be assigned before or after the window is built, since each change
        // picks up its RevitJsObject again.
        DataContextChanged += (s, e) => { AttachViewmodel(); };
    }



    private void AttachViewmodel()
    {
        // Any other data context type leaves interactions unchanged, so it may stay null.
        if (DataContext is WebviewWindowDataContext viewmodel)
        {
            interactions = viewmodel.RevitJsObject;
        }
    }

    public async Task Init()
    {
        // This roaming AppData folder holds WebView2's profile and cache files across sessions.
        string userDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "YourRevitPlugin",
            "WebView2Data");

        if (!Directory.Exists(userDataFolder))
        {
            Directory.CreateDirectory(userDataFolder);
        }

        // The environment must exist before the control is initialized.
        env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);

        // Init needs interactions to be set by now. If it is null the dereference throws and, like
        // any other failure in this block, is only written to the console.
        try
        {
#pragma warning disable CS8604 // Possible null reference argument.
            await webView.EnsureCoreWebView2Async(env);
#pragma warning restore CS8604 // Possible null reference argument.
            webView.CoreWebView2.AddHostObjectToScript(interactions!.JSObjectName, interactions);
            // Example: with JSObjectName "revit", each new document runs "revit =
            // chrome.webview.hostObjects.revit", so page code can call revit directly.
            await webView.CoreWebView2
            .AddScriptToExecuteOnDocumentCreatedAsync(
                    interactions!.JSObjectName + " = chrome.webview.hostObjects." + interactions!.JSObjectName + " ");
            // The page is opened only now, so that its script finds the host object.
            if (DataContext is IWebviewWindowDataContext viewmodel && !string.IsNullOrEmpty(viewmodel.Url))
            {
                webView.CoreWebView2.Navigate(viewmodel.Url);
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex);
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Init is queued on the dispatcher's SynchronizationContext and runs there, rather than
        // inside the Loaded handler itself.
        MefServiceLocator.Instance.GetInstance<IThreadDispatcher>().Context.Post(async (o) =>
         {
             await this.Init();
         }, null);
    }
}
