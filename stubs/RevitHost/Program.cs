// Stand-in for Revit's part in loading the add-in, and no more: it reads the manifest, loads the
// assembly it names, calls OnStartup, prints the ribbon's buttons, runs the command named on the
// command line over a new document, waits while an add-in window is open, then calls OnShutdown.
//   dotnet run --project stubs/RevitHost -- [path to Galrolix.addin] [button name]
// The add-in's windows need WPF and the WebView2 runtime, so it runs on Windows.
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        string manifest = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "Galrolix.addin");
        string command = args.Length > 1 ? args[1] : null;

        XElement addIn = XDocument.Load(manifest).Root.Element("AddIn");
        string folder = Path.GetDirectoryName(manifest);
        string assemblyPath = Path.Combine(folder, addIn.Element("Assembly").Value.Replace('\\', Path.DirectorySeparatorChar));
        if (!File.Exists(assemblyPath)) assemblyPath = Path.Combine(folder, Path.GetFileName(assemblyPath));
        Assembly assembly = Assembly.LoadFrom(assemblyPath);

        var application = new Application();
        var controlled = new UIControlledApplication(application);
        var addin = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName").Value, true));
        Console.WriteLine("OnStartup: " + addin.OnStartup(controlled));

        var buttons = controlled.AllPanels.SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
        foreach (var button in buttons)
        {
            Console.WriteLine($"{button.Name}: {button.ItemText.Replace("\r\n", " ")} ({button.ClassName})");
        }

        if (command != null)
        {
            var ui = new UIApplication(application) { ActiveUIDocument = new UIDocument(application.NewProjectDocument(UnitSystem.Metric)) };
            var button = buttons.First(b => b.Name == command);
            var external = (IExternalCommand)Activator.CreateInstance(assembly.GetType(button.ClassName, true));
            string message = string.Empty;
            Console.WriteLine(button.Name + ": " + external.Execute(new ExternalCommandData(ui), ref message, new ElementSet()));

            // The add-in opens its windows on its own thread; wait until the last one has closed.
            Thread.Sleep(1000);
            while (System.Windows.Application.Current is { } wpf && wpf.Dispatcher.Invoke(() => wpf.Windows.Count) > 0)
            {
                Thread.Sleep(500);
            }
        }

        Console.WriteLine("OnShutdown: " + addin.OnShutdown(controlled));
        return 0;
    }
}
