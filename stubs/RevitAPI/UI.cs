// Stand-in for part of Revit 2025's RevitAPI.dll and RevitAPIUI.dll: the application, the ribbon
// that keeps what is added to it, commands and external events. Revit itself creates the
// application objects; here the host (stubs/RevitHost) and the tests do, through internal members.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal Application() { }

        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>Null when no file is set or the file does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrWhiteSpace(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
                ? null : new DefinitionFile(SharedParametersFilename);

        /// <summary>
        /// The unit system argument is ignored here and the document is always named Project1.rvt,
        /// whereas Revit gives the new project the default units of that unit system.
        /// </summary>
        public Document NewProjectDocument(UnitSystem unitSystem) => new(this, "Project1.rvt");

        internal Document OpenDocument(string pathName) => new(this, pathName);
    }

    public class ControlledApplication
    {
        private readonly Application application;
        internal ControlledApplication(Application application) { this.application = application; }

        public string SharedParametersFilename
        {
            get => application.SharedParametersFilename;
            set => application.SharedParametersFilename = value;
        }

        public DefinitionFile OpenSharedParameterFile() => application.OpenSharedParameterFile();
    }
}

namespace Autodesk.Revit.DB
{
    public enum UnitSystem { Imperial, Metric }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.UI.Events;

    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class UIApplication
    {
        /// <summary>The running session's application, which external events are run with.</summary>
        internal static UIApplication Current;

        public UIApplication(Application application)
        {
            Application = application;
            Current = this;
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; internal set; }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new();

        internal UIControlledApplication(Application application) { ControlledApplication = new ControlledApplication(application); }

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName)) throw new Exceptions.ArgumentException("Tab " + tabName + " already exists.");
            tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = Panels(tabName);
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("Panel " + panelName + " already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => Panels(tabName).ToList();

        /// <summary>Every panel of every tab, which Revit shows; the host lists them.</summary>
        internal IEnumerable<RibbonPanel> AllPanels => tabs.Values.SelectMany(p => p);

        private List<RibbonPanel> Panels(string tabName) =>
            tabs.TryGetValue(tabName, out var panels) ? panels : throw new Exceptions.ArgumentException("Tab " + tabName + " does not exist.");
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push-button and combo-box data are accepted in this stub, and any other kind
            // throws; Revit also accepts pulldown, split, radio-group and text-box data.
            RibbonItem item = itemData switch
            {
                PushButtonData push => new PushButton(push),
                ComboBoxData combo => new ComboBox(combo),
                _ => throw new Exceptions.ArgumentException("This kind of item is not supported here."),
            };
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Nothing is recorded in this stub, whereas Revit adds a separator to the panel.
        /// </summary>
        public void AddSeparator() { }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name) { Name = name; }
        public string Name { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text) : base(name) { Text = text; }
        public string Text { get; set; }
        public ImageSource Image { get => (ImageSource)Images[0]; set => Images[0] = value; }
        public ImageSource LargeImage { get => (ImageSource)Images[1]; set => Images[1] = value; }

        // Held untyped, so that a button is made without loading WPF until an image is used.
        internal readonly object[] Images = new object[2];
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name) : base(name) { }
    }

    public class ComboBoxMemberData : RibbonItemData
    {
        public ComboBoxMemberData(string name, string text) : base(name) { Text = text; }
        public string Text { get; set; }
    }

    public abstract class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            // Only the name and tooltip are copied here. The data's LongDescription and
            // ToolTipImage are dropped, although Revit's RibbonItem exposes both as properties.
            ToolTip = data.ToolTip;
        }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            ItemText = data.Text;
            data.Images.CopyTo(images, 0);
        }
        private readonly object[] images = new object[2];
        public ImageSource Image { get => (ImageSource)images[0]; set => images[0] = value; }
        public ImageSource LargeImage { get => (ImageSource)images[1]; set => images[1] = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public class ComboBoxMember : RibbonItem
    {
        internal ComboBoxMember(ComboBoxMemberData data) : base(data) { ItemText = data.Text; }
    }

    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> members = new();
        internal ComboBox(ComboBoxData data) : base(data) { }

        public ComboBoxMember Current { get; private set; }
        public event EventHandler<ComboBoxCurrentChangedEventArgs> CurrentChanged;

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            var member = new ComboBoxMember(memberData);
            members.Add(member);
            if (Current == null)
            {
                Current = member;
                CurrentChanged?.Invoke(this, new ComboBoxCurrentChangedEventArgs(null, member));
            }
            return member;
        }

        public IList<ComboBoxMember> GetItems() => members.ToList();
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>
    /// Raise asks Revit to run the handler; Revit runs it on its own thread once it is idle, with the
    /// running application. A raise while one is pending is not queued again.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly BlockingCollection<ExternalEvent> idle = new();
        private static readonly Thread revitThread = new(RunIdle) { IsBackground = true, Name = "Revit" };
        private readonly IExternalEventHandler handler;
        private int pending;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public bool IsPending => pending == 1;

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            lock (idle)
            {
                if (!revitThread.IsAlive) revitThread.Start();
            }
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            if (Interlocked.Exchange(ref pending, 1) == 1) return ExternalEventRequest.Pending;
            idle.Add(this);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }

        private static void RunIdle()
        {
            // Raised events run in raise order as soon as this background thread takes them, with
            // no wait for idle time and alongside whatever the raising thread does next. Revit
            // instead runs the handler between its own work.
            foreach (var raised in idle.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref raised.pending, 0);
                try
                {
                    raised.handler.Execute(UIApplication.Current);
                }
                catch (Exception e)
                {
                    Trace.TraceError("External event " + raised.handler.GetName() + " failed: " + e.Message);
                }
            }
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class RevitAPIEventArgs : EventArgs { }

    public class ComboBoxCurrentChangedEventArgs : RevitAPIEventArgs
    {
        internal ComboBoxCurrentChangedEventArgs(ComboBoxMember oldValue, ComboBoxMember newValue) { OldValue = oldValue; NewValue = newValue; }
        public ComboBoxMember OldValue { get; }
        public ComboBoxMember NewValue { get; }
    }

    public class ComboBoxDropDownOpenedEventArgs : RevitAPIEventArgs { }

    public class ComboBoxDropDownClosedEventArgs : RevitAPIEventArgs { }
}
