namespace TreeViewExplorer {
}
