/*
 * Script-facing contract for the webview's host object. The IDispatch interface type lets
 * late-bound callers reach members by name, which is why those members use script-style camelCase.
 * AttachViewmodel and JSObjectName are excluded from COM visibility, so script cannot see them;
 * they serve only the .NET side. Other members cover window sizing and closing, language and path,
 * consent accept, reject and view, import, update, and messages.
 */
using System.ComponentModel.Composition;
using System.IO.Enumeration;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Evleria.Galrolix.TextureGenerator.ViewModel;
namespace Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks
{ 
    [ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRevitJSObject
    {
        [ComVisible(false)]
        void AttachViewmodel(IWebviewWindowDataContext viewmodel);
        [ComVisible(false)]
        string JSObjectName { get;}


        /// <summary>
        /// Exposed as a property, so script reads it without calling it.
        /// </summary>
        string getVersionNumber { get; }

        void setWindowTitle(string title);

        void resize(int width, int height);

        void close();
        string getCurrentLanguage();
        void setLanguage(string lang);

        void setPath(string lang);
        string getPath();

        void consent_accept();

        void consent_reject();

        void consent_view(string url);

        void import(string url);

        string Update();

        string getMessage();
        string selectPath();
    }
}
