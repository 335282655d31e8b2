/*
 * Loads the Galrolix add-in into Revit and unloads it again. OnStartup runs a fixed sequence. It
 * fills in a default save path and starts a fresh trace log under the roaming AppData folder. It
 * then builds a MEF container from this assembly plus any extensions folder beside it. Into that
 * container it feeds shared parameters, the locale and app configuration read from JSON files next
 * to the assembly, the Revit UI application and an empty dictionary. Any exception in that
 * sequence is traced, shown in a message box and turned into Result.Failed. OnShutdown closes the
 * controller's socket before disposing the container that holds the controller.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Windows;

using Autodesk.Revit.UI;

using Evleria.Galrolix.TextureGenerator.Configuration;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Ribbon;
using Evleria.Galrolix.TextureGenerator.Services.Threading;
using Evleria.Galrolix.TextureGenerator.ViewModel;

namespace Evleria.Galrolix.TextureGenerator;

/// <summary>
/// Revit creates this class through IExternalApplication, calling OnStartup once when the add-in
/// loads and OnShutdown when Revit closes.
/// </summary>
internal class Addin : IExternalApplication, IDisposable
{

    /// <summary>
    /// Set by OnStartup's composition step; every later exported value in OnStartup goes into this
    /// same container.
    /// </summary>
    private CompositionContainer? mefcontainer;
    public string PluginName { get { return "Galrolix"; } }
    private readonly DirectoryInfo basePath;
    private readonly HttpListener http = new();

    public Addin()
    {
        // Roaming AppData\Galrolix, which holds only the log. The default material save path
        // instead goes under the machine-wide CommonApplicationData folder.
        basePath = new(
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                PluginName
            )
        );
    }

    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            // check if the savepath is empty
            if (string.IsNullOrEmpty(Properties.Settings.Default.SavePath))
            {
                // set the default save path
                Properties.Settings.Default.SavePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Galrolix\\Materials"
                );
                Properties.Settings.Default.Save();
            }


            // DirectoryInfo caches Exists once it has been read, so Refresh makes the check below
            // reflect the disk as it is now.
            basePath.Refresh();

            if (!basePath.Exists)
            {
                basePath.Create();
            }

            FileInfo log = new(Path.Combine(basePath.FullName, "log.txt"));

            // Each start begins a fresh log. If the old file can't be deleted, the error is
            // swallowed and startup goes on.
            try
            {
                if (log.Exists)
                {
                    log.Delete();
                }
            }
            catch { }

            Trace.Listeners.Add(new TextWriterTraceListener(log.FullName));
            Trace.TraceInformation("Logging started.");
            Trace.TraceInformation(string.Format("`{0}` plugin, version: {1}", PluginName, Assembly.GetExecutingAssembly().GetName().Version));
            // From here on every trace call is flushed at once, so the log stays complete even if
            // Revit stops abruptly.
            Trace.AutoFlush = true;

            // Parts come from this assembly and, when the folder exists, from every assembly in an
            // extensions folder beside it.
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(GetType().Assembly));

            var extensionspath = new DirectoryInfo(string.Format("{0}\\extensions", new FileInfo(typeof(Addin).Assembly.Location).Directory?.FullName));
            if (extensionspath.Exists)
            {
                catalog.Catalogs.Add(new DirectoryCatalog(extensionspath.FullName));
            }

            // A composition failure is reported and ends startup here, before any service or
            // configuration is registered.
            try
            {
                mefcontainer = new CompositionContainer(catalog);
                AttributedModelServices.ComposeParts(mefcontainer, this);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Failed to initialize MEF container.");
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
                MessageBox.Show(string.Format("Failed to initialize `{0}`.{1}{2}", PluginName, Environment.NewLine, ex.Message));
                return Result.Failed;
            }

            // Exports the container as a value of itself, so anything asking for a
            // CompositionContainer gets this instance; OnShutdown relies on that to dispose it.
            AttributedModelServices.ComposeExportedValue(mefcontainer, mefcontainer);
            Services.Mef.MefServiceLocator.Initiate(mefcontainer);


            // The shared parameters file lives under CommonApplicationData\Galrolix\Revit, and the
            // Revit application is passed along with it.
            Services.Mef.MefServiceLocator.Instance.RegisterServiceByInstance<ISharedParameters>(new SharedParameters(
                    new FileInfo(string.Format("{0}\\Galrolix\\Revit\\Galrolix_Revit_Shared_Parameters.txt", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))),
                    application)
            );

            //Locales
            LanguageConfiguration languages = JsonSerializer.Deserialize<LanguageConfiguration>(
                File.ReadAllText(
                    new System.IO.FileInfo(
                        Path.Combine(
                            System.IO.Path.GetDirectoryName(
                                Assembly.GetExecutingAssembly().Location),
                                "Locales.json")
                            ).FullName));

            AttributedModelServices.ComposeExportedValue(mefcontainer, languages);

            // Built from the locales already deserialized above. The LocalAppData Locales.json
            // path is kept by the provider only when that file exists.
            ConfigurationProvider configurationProvider = new(
                new(
                    string.Format("{0}\\Galrolix\\Revit\\Locales.json", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))),
                    languages
            );

            Services.Mef.MefServiceLocator.Instance.RegisterServiceByInstance<IConfigurationProvider>(configurationProvider);

            //Appconfiguration

            AppConfiguration? appConfiguration = JsonSerializer.Deserialize<AppConfiguration>(
                File.ReadAllText(
                    new System.IO.FileInfo(
                        Path.Combine(
                            Path.GetDirectoryName(
                                Assembly.GetExecutingAssembly().Location),
                                "AppConfiguration.json")
                            ).FullName));

            AttributedModelServices.ComposeExportedValue(mefcontainer, appConfiguration);

            // The match is ordinal and case-sensitive. Example: with a saved code "de" and locales
            // "en","de", the second locale is used; with "fr", the first locale's code "en" is
            // saved and that locale is used. An empty locale list makes the null dereference throw
            // into the outer catch.
            Locale? availableLocale = languages.Locales.FirstOrDefault(y => string.Equals(y.LanguageCode, Properties.Settings.Default.LanguageCode, StringComparison.Ordinal));

            if (availableLocale == null)
            {
                Properties.Settings.Default.LanguageCode = languages.Locales.FirstOrDefault()!.LanguageCode;
                Properties.Settings.Default.Save();
                availableLocale = languages.Locales.FirstOrDefault(y => string.Equals(y.LanguageCode, Properties.Settings.Default.LanguageCode, StringComparison.OrdinalIgnoreCase));
            }

            RibbonBuilder.BuildRibbon(application, availableLocale!);
            // These two values are exported under string contract names, so imports must name the
            // same contracts to receive them.
            AttributedModelServices.ComposeExportedValue(mefcontainer, "REVITUIAPP", application);
            AttributedModelServices.ComposeExportedValue(mefcontainer, "UPLOADEDVDSFILES", new Dictionary<string, string>());
            // Reading Value creates the dispatcher now, during startup, instead of at its first
            // import; the web view window later posts work through its Context.
            _ = mefcontainer.GetExport<IThreadDispatcher>().Value;


            return Result.Succeeded;
        }
        catch (Exception e)
        {
            // Catches every failure not handled above, such as a missing or unreadable JSON file;
            // Revit then sees Result.Failed.
            Trace.TraceError(e.Message);
            Trace.TraceError(e.StackTrace);
            MessageBox.Show("Failed to load plugin, " + e.Message);
            return Result.Failed;
        }
    }
    /// <summary>
    /// Errors here are only traced, and Revit is told the shutdown failed.
    /// </summary>
    public Result OnShutdown(UIControlledApplication application)
    {
        try
        {
            // The controller is resolved and its socket closed while the container still holds it;
            // disposing the container then releases every part.
            Services.Mef.MefServiceLocator.Instance.GetInstance<Controllers.IBaseLogicController>().CloseSocket();
            Services.Mef.MefServiceLocator.Instance.GetInstance<CompositionContainer>().Dispose();
            return Result.Succeeded;
        }
        catch (Exception e)
        {
            Trace.TraceError("Error shutting down plugin");
            Trace.TraceError(e.Message);
            Trace.TraceError(e.StackTrace);
            return Result.Failed;
        }
    }
    /// <summary>
    /// Binding to port 0 makes the OS pick a free loopback port; its number is read and the
    /// listener released. The port is only known free at that moment, so another process may take
    /// it before it is used.
    /// </summary>
    private int GetOpenPort()
    {
        TcpListener l = new(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }


    public void Dispose()
    {
        Dispose(true);

    }

    /// <summary>
    /// Only the managed container is released, and nulling it makes a second Dispose call do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (mefcontainer != null)
            {
                mefcontainer.Dispose();
                mefcontainer = null;
            }
        }
    }
}
