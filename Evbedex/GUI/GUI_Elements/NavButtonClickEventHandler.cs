/*
 * Signature for navigation button click callbacks: a link kind plus search text.
 */
using System;
using System.Windows.Forms;

using TreeViewExplorer;
using TreeViewExplorer.Source;
using Evbedex;

namespace Evbedex.GUI.GUI_Elements {
    public delegate void NavButtonClickEventHandler(LinkType link, String search);
}
