using System.Windows.Forms;

namespace TreeViewExplorer {
}
