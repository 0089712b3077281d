/*
 * Defines the request records sent through ISyncClient. Every record carries SyncID and
 * WorkspaceName through the shared base and compares by value.
 */
using DornevioLibrsync.DornevioFile;
using System;

namespace SyncLib.Messaging.Messages.Request
{
    public abstract record RequestMessage(Guid SyncID, string WorkspaceName);

    public record FullSyncRequired(Guid SyncID, string WorkspaceName) : RequestMessage(SyncID, WorkspaceName)
    {
        public long LastSyncDstamp { get; set; }
    }

    public record GetNewEvents(Guid SyncID, string WorkspaceName) : RequestMessage(SyncID, WorkspaceName)
    {
        public long LastSyncDstamp { get; set; }
    }

    /// <summary>
    /// This record and the two that follow put WorkspaceName after their own fields, so positional
    /// construction must follow each record's order and not the base's.
    /// </summary>
    public record GetNodes(Guid SyncID, string Path, string WorkspaceName) : RequestMessage(SyncID, WorkspaceName);

    /// <summary>
    /// Asks for the bytes of a file from StartByte up to, not including, EndByte.
    /// </summary>
    public record GetFile(Guid SyncID, string Path, long StartByte, long EndByte, string WorkspaceName) : RequestMessage(SyncID, WorkspaceName);

    /// <summary>
    /// Carries the client's signature so the server can compute a delta from the client's bytes.
    /// </summary>
    public record GetFileDelta(Guid SyncID, string Path, BraberiaFileSignature Signature, string WorkspaceName) : RequestMessage(SyncID, WorkspaceName);
}
