/*
 * Wraps the replica's root folder; LocalDirectoryNode.FullPath is the absolute base that
 * FileSystemActions resolves every relative path against.
 */
using System.IO;

namespace SyncLib.Node
{
    public class LocalRootNode
    {
        public LocalRootNode(DirectoryInfo pDirectory)
        {
            Directory = pDirectory;
        }

        public DirectoryInfo Directory { get; }
    }

    public class LocalDirectoryNode
    {
        public LocalDirectoryNode(LocalRootNode pRoot)
        {
            Root = pRoot;
        }

        public LocalRootNode Root { get; }

        public string FullPath => Root.Directory.FullName;
    }
}
