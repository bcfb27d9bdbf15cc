using System;
using System.Windows.Forms;

using TreeViewExplorer.Source;
using Evbedex;
using EventArgs = System.EventArgs;

namespace TreeViewExplorer {
}
