/*
 * Carries the metadata of one file or folder as read from the archive or received from a server.
 * The Type of each concrete class is fixed, so callers can branch with is, as or OfType on
 * IFileNode and IDirectoryNode. Mtime holds UTC ticks and Hash is null for folders.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public interface INodeInfo
    {
        string Path { get; }
        NodeType Type { get; }
        long Size { get; }
        long Mtime { get; }
        string Hash { get; }
        bool Hidden { get; }
    }

    public interface IFileNode : INodeInfo
    {
    }

    public interface IDirectoryNode : INodeInfo
    {
    }

    public abstract class NodeInfo : INodeInfo
    {
        public string Path { get; set; }
        public abstract NodeType Type { get; }
        public long Size { get; set; }
        public long Mtime { get; set; }
        public string Hash { get; set; }
        public bool Hidden { get; set; }

        public static NodeInfo Create(NodeType pType)
        {
            // Any type other than File produces a DirectoryNode.
            return pType == NodeType.File ? new FileNode() : new DirectoryNode();
        }
    }

    public class FileNode : NodeInfo, IFileNode
    {
        public override NodeType Type => NodeType.File;
    }

    public class DirectoryNode : NodeInfo, IDirectoryNode
    {
        public override NodeType Type => NodeType.Directory;
    }
}
