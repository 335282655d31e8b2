/*
 * A view model exported as non-shared, so each import gets a new instance together with its own
 * non-shared IRevitJSObject, to which it attaches itself in the constructor. Every property setter
 * goes through Set, which stores the value and raises PropertyChanged with the name that
 * CallerMemberName fills in.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;

namespace Evleria.Galrolix.TextureGenerator.ViewModel
{
    /// <summary>
    /// A new view model for each window, with its own page callbacks, so that setWindowTitle,
    /// resize and getMessage reach this window.
    /// </summary>
    [Export(typeof(IWebviewWindowDataContext))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WebviewWindowDataContext : IWebviewWindowDataContext, INotifyPropertyChanged
    {
        private string url;
        private string title;
        /// <summary>
        /// The size is 800 by 600 until a caller or the page sets another.
        /// </summary>
        private long width = 800;
        private long height = 600;
        private string message;

        [ImportingConstructor]
        public WebviewWindowDataContext([Import(RequiredCreationPolicy = CreationPolicy.NonShared)] IRevitJSObject revitJsObject)
        {
            RevitJsObject = revitJsObject;
            revitJsObject.AttachViewmodel(this);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public IRevitJSObject RevitJsObject { get; }
        public string Url { get => url; set => Set(ref url, value); }
        public string Title { get => title; set => Set(ref title, value); }
        public long Width { get => width; set => Set(ref width, value); }
        public long Height { get => height; set => Set(ref height, value); }
        public string Message { get => message; set => Set(ref message, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            // PropertyChanged is raised even when the new value equals the old one.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
