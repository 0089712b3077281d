/*
 * Maps slash-separated paths relative to the replica root onto the disk and carries out the raw
 * file work for the archive. That work covers byte-range reads, moving a finished temp file into
 * place with a given write time, deletes, SHA-256 hashes, and the signature, delta and patch steps
 * of the Braberia types. Every path is resolved against RootNode.FullPath at call time. The delta
 * and signature helpers open the file through Read, which closes it as soon as the callback
 * returns.
 */
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Replica;
using System;
using System.IO;
using System.Security.Cryptography;

namespace SyncLib.Archive
{
    public interface IFileSystemActions
    {
        string FullPath(string pRelativePath);
        string RelativePath(string pFullPath);
        byte[] GetBytes(string pRelativePath, long pStartByte, long pEndByte);
        void MoveIn(string pTempFile, string pRelativePath, long pMtime);
        void CreateDirectory(string pRelativePath);
        void Delete(string pRelativePath, NodeType pType);
        string GetHash(string pRelativePath);
        BraberiaFileSignature GetFileSignature(string pRelativePath);
        BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature);
        void ApplyDelta(string pRelativePath, BraberiaFileDelta delta, string pTargetFile);
    }

    public class FileSystemActions : IFileSystemActions
    {
        private readonly LocalReplica _replica;

        public FileSystemActions(LocalReplica pLocalReplica)
        {
            _replica = pLocalReplica;
        }

        public string FullPath(string pRelativePath) => Path.Combine(_replica.RootNode.FullPath, pRelativePath);

        /// <summary>
        /// The result always uses forward slashes, as Node.ParentOf and GetParentEvents split on
        /// them. For example, root C:\r and C:\r\a\b.txt give a/b.txt.
        /// </summary>
        public string RelativePath(string pFullPath) => Path.GetRelativePath(_replica.RootNode.FullPath, pFullPath).Replace('\\', '/');

        /// <summary>
        /// The bytes from pStartByte up to, not including, pEndByte.
        /// </summary>
        public byte[] GetBytes(string pRelativePath, long pStartByte, long pEndByte)
        {
            using (var file = File.OpenRead(FullPath(pRelativePath)))
            {
                // The length is clamped to the file and to zero. For a 100-byte file, start 90 and
                // end 200 read 10 bytes, and start 120 reads none.
                var bytes = new byte[Math.Max(0, Math.Min(pEndByte, file.Length) - pStartByte)];
                file.Seek(pStartByte, SeekOrigin.Begin);
                file.ReadExactly(bytes);
                return bytes;
            }
        }

        public void MoveIn(string pTempFile, string pRelativePath, long pMtime)
        {
            File.Move(pTempFile, FullPath(pRelativePath), true);
            // The time is set after the move, because the moved file keeps the time at which the
            // temp copy was written.
            File.SetLastWriteTimeUtc(FullPath(pRelativePath), new DateTime(pMtime, DateTimeKind.Utc));
        }

        public void CreateDirectory(string pRelativePath) => Directory.CreateDirectory(FullPath(pRelativePath));

        public void Delete(string pRelativePath, NodeType pType)
        {
            if (pType == NodeType.File)
            {
                File.Delete(FullPath(pRelativePath));
            }
            else
            {
                Directory.Delete(FullPath(pRelativePath), true);
            }
        }

        /// <summary>
        /// The whole file is read into memory; the result is 64 uppercase hex characters.
        /// </summary>
        public string GetHash(string pRelativePath) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(FullPath(pRelativePath))));

        public BraberiaFileSignature GetFileSignature(string pRelativePath) => Read(pRelativePath, file => BraberiaFileSignature.Create(file));

        public BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature) => Read(pRelativePath, file => BraberiaFileDelta.Create(file, signature));

        public void ApplyDelta(string pRelativePath, BraberiaFileDelta delta, string pTargetFile)
        {
            // The target is created or truncated first. The file at pRelativePath is then opened
            // as the delta's base, so the two paths must differ.
            using (var target = File.Create(pTargetFile))
            {
                Read(pRelativePath, file => { delta.Apply(file, target); return 0; });
            }
        }

        private T Read<T>(string pRelativePath, Func<Stream, T> pRead)
        {
            using (var file = File.OpenRead(FullPath(pRelativePath)))
            {
                return pRead(file);
            }
        }
    }
}
