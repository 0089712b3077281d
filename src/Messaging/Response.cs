/*
 * Defines the response shapes that answer the request records of the same names.
 */
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Node;
using System.Collections.Generic;
using System.Linq;

namespace SyncLib.Messaging.Messages.Response
{
    public class FullSyncRequired
    {
        public bool Required { get; set; }
        public string Reason { get; set; }
    }

    public class GetNewEvents
    {
        public long SyncDstamp { get; set; }
        public List<Event> Events { get; set; }
    }

    public class GetNodes
    {
        public long FullSyncDstamp { get; set; }
        public List<NodeInfo> Nodes { get; set; }

        public List<INodeInfo> GetNodeInfos()
        {
            // Only the element type changes; a null Nodes list makes Cast throw.
            return Nodes.Cast<INodeInfo>().ToList();
        }
    }

    public class GetFile
    {
        public byte[] Data { get; set; }
    }

    public class GetFileDelta
    {
        public BraberiaFileDelta Delta { get; set; }
    }
}
