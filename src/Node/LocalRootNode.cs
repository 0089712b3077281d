using System.IO;

namespace SyncLib.Node
{
    /// <summary>
    /// The folder on disk that a local replica holds.
    /// </summary>
    public class LocalRootNode
    {
        public LocalRootNode(DirectoryInfo pDirectory)
        {
            Directory = pDirectory;
        }

        public DirectoryInfo Directory { get; }
    }

    /// <summary>
    /// The root folder of a local replica, as the directory node that all its paths are relative to.
    /// </summary>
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
