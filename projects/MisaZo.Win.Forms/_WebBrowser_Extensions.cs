/*
 * Hands a handler for the browser's DocumentCompleted event, by name, to HandleOnce.
 */
using System;
using System.Windows.Forms;

using MisaZo.Helpers;

public static class _WebBrowser_Extensions
{
    public static void HandleDocumentCompleted(this WebBrowser This, EventHandler eventHandler)
    {
        This.HandleOnce(nameof(This.DocumentCompleted), eventHandler);
    }
}
