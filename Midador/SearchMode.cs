/*
 * Two-state choice between simple and advanced search, declared in the Midador namespace.
 */
using System.Windows.Forms;

using TreeViewExplorer;
using TreeViewExplorer.Source;
using Evbedex;
using Evbedex.GUI;
using Evbedex.GUI.GUI_Elements;

namespace Midador {
    public enum SearchMode {
        Simple,
        Advanced
    }
}
