/*
 * Creates a new WebViewWindow or ContentWindow on each call, on whatever thread calls it, so the
 * caller decides which thread owns the window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Evleria.Galrolix.TextureGenerator.View;

namespace Evleria.Galrolix.TextureGenerator.Services.WindowController
{
    [Export(typeof(IWindowFactory))]
    public class WindowFactory : IWindowFactory
    {
        public Window GetWebviewWindow()
        {
            return new WebViewWindow();
        }

        public Window GetContentWindow()
        {
            return new ContentWindow();
        }
    }
}
