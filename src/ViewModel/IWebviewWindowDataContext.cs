/*
 * View model contract for a webview window: its URL, title, size and message, plus the script host
 * object. The commands set Url from AppConfiguration before handing the view model to the window
 * controller.
 */
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Microsoft.Web.WebView2.Core;



namespace Evleria.Galrolix.TextureGenerator.ViewModel
{ 
    public interface IWebviewWindowDataContext
    {
        IRevitJSObject RevitJsObject { get; }
        string Url { get; set; }
        string Title { get; set; }
        /// <summary>
        /// Width and Height are long here, while IRevitJSObject.resize takes int values.
        /// </summary>
        long Width { get; set; }
        long Height { get; set; }
        string Message { get; set; }
    }
}
