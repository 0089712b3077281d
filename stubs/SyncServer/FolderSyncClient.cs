// Stand-in for the sync server, which cannot be had here; it is not a real server. It implements
// ISyncClient in-process and computes each answer from a server folder on this machine.
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Messaging.Messages.Request;
using SyncLib.Node;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Response = SyncLib.Messaging.Messages.Response;

namespace SyncServer
{
    public class FolderSyncClient : ISyncClient
    {
        private readonly DirectoryInfo _folder;

        public FolderSyncClient(string pFolder)
        {
            _folder = new DirectoryInfo(pFolder);
        }

        public Task<TResponse> Request<TResponse>(RequestMessage request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            object response = request switch
            {
                FullSyncRequired r => new Response.FullSyncRequired
                {
                    Required = r.LastSyncDstamp == 0,
                    Reason = r.LastSyncDstamp == 0 ? "No sync stamp stored" : ""
                },
                GetNewEvents r => new Response.GetNewEvents
                {
                    SyncDstamp = Math.Max(r.LastSyncDstamp, Stamp()),
                    Events = Files().Where(f => f.LastWriteTimeUtc.Ticks > r.LastSyncDstamp).Select(f => new Event
                    {
                        Path = Relative(f),
                        Parent = SyncLib.Database.Node.ParentOf(Relative(f)),
                        EventType = EventType.Update,
                        SyncStatus = SyncStatus.Pending.ToString(),
                        SyncDirection = SyncDirection.Download.ToString(),
                        HighPriority = false.ToString()
                    }).ToList()
                },
                GetNodes r => new Response.GetNodes
                {
                    FullSyncDstamp = Stamp(),
                    Nodes = new DirectoryInfo(Full(r.Path)).EnumerateFileSystemInfos().Select(ToNode).ToList()
                },
                GetFile r => new Response.GetFile { Data = Range(File.ReadAllBytes(Full(r.Path)), r.StartByte, r.EndByte) },
                GetFileDelta r => new Response.GetFileDelta { Delta = Delta(r) },
                _ => throw new NotSupportedException(request.GetType().Name)
            };
            return Task.FromResult((TResponse)response);
        }

        private IEnumerable<FileInfo> Files()
        {
            return _folder.EnumerateFiles("*", SearchOption.AllDirectories);
        }

        private long Stamp()
        {
            return Files().Select(f => f.LastWriteTimeUtc.Ticks).DefaultIfEmpty(0).Max();
        }

        private string Full(string pPath)
        {
            return Path.Combine(_folder.FullName, pPath);
        }

        private string Relative(FileSystemInfo pInfo)
        {
            return Path.GetRelativePath(_folder.FullName, pInfo.FullName).Replace('\\', '/');
        }

        private NodeInfo ToNode(FileSystemInfo pInfo)
        {
            var file = pInfo as FileInfo;
            var node = NodeInfo.Create(file == null ? NodeType.Directory : NodeType.File);
            node.Path = Relative(pInfo);
            node.Mtime = pInfo.LastWriteTimeUtc.Ticks;
            node.Hidden = pInfo.Attributes.HasFlag(FileAttributes.Hidden);
            node.Size = file?.Length ?? 0;
            node.Hash = file == null ? null : Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file.FullName)));
            return node;
        }

        private static byte[] Range(byte[] pData, long pStart, long pEnd)
        {
            return pData[(int)Math.Min(pStart, pData.Length)..(int)Math.Min(pEnd, pData.Length)];
        }

        private BraberiaFileDelta Delta(GetFileDelta pRequest)
        {
            using (var file = File.OpenRead(Full(pRequest.Path)))
            {
                return BraberiaFileDelta.Create(file, pRequest.Signature);
            }
        }
    }
}
