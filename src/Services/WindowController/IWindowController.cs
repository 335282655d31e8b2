/*
 * Tracks and opens the add-in's windows. The commands use OpenWindows to refuse a second window.
 */
using System;
using System.Collections.Generic;

namespace Evleria.Galrolix.TextureGenerator.Services.WindowController
{
    public interface IWindowController
    {
        /// <summary>
        /// The commands treat any non-empty list as "a window is already open" and return
        /// Cancelled.
        /// </summary>
        List<string> OpenWindows();

        /// <summary>
        /// continueWith is optional; the consent and services commands supply one, and the other
        /// commands omit it.
        /// </summary>
        void OpenWebviewWindow(string name, object vm, bool asBlocking, bool useDispatcher, Action<bool> continueWith = null);

        void OpenContentWindow(string name, object vm, bool asBlocking, bool useDispatcher);

        void CloseWebview();
        void CloseWebview(string name);
    }

}
