/*
 * Creates the WPF Window instances used for webview and content windows.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Evleria.Galrolix.TextureGenerator.Services.WindowController
{
    public interface IWindowFactory
    {
        Window GetWebviewWindow();
        Window GetContentWindow();
    }
}
