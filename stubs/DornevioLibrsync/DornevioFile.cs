// Stand-in for the maker's rsync library (DornevioLibrsync), which no package registry serves:
// a small working replacement with only the members this project calls. A signature holds the MD5
// hash of each block of the old file; a delta copies each block of the newer file that the old
// file holds and carries the others as literal bytes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DornevioLibrsync.DornevioFile
{
    public class BraberiaFileSignature
    {
        public int BlockSize { get; set; }
        public List<string> Blocks { get; set; }

        public static BraberiaFileSignature Create(Stream pFile, int pBlockSize = 2048)
        {
            return new BraberiaFileSignature { BlockSize = pBlockSize, Blocks = Split(pFile, pBlockSize).Select(Hash).ToList() };
        }

        internal static string Hash(byte[] pBlock) => System.Convert.ToHexString(MD5.HashData(pBlock));

        internal static IEnumerable<byte[]> Split(Stream pFile, int pBlockSize)
        {
            var block = new byte[pBlockSize];
            int read;
            while ((read = pFile.ReadAtLeast(block, pBlockSize, false)) > 0)
            {
                yield return block[..read];
            }
        }
    }

    /// <summary>
    /// Delta of a newer file against a signature: each run copies a block of the old file
    /// (Literal is null) or writes literal bytes.
    /// </summary>
    public class BraberiaFileDelta
    {
        public int BlockSize { get; set; }
        public List<(int Block, byte[] Literal)> Runs { get; set; }

        public static BraberiaFileDelta Create(Stream pNewFile, BraberiaFileSignature pSignature)
        {
            var blocks = new Dictionary<string, int>();
            for (int i = pSignature.Blocks.Count - 1; i >= 0; i--)
            {
                blocks[pSignature.Blocks[i]] = i;
            }
            var runs = BraberiaFileSignature.Split(pNewFile, pSignature.BlockSize)
                .Select(block => blocks.TryGetValue(BraberiaFileSignature.Hash(block), out var index) ? (index, null) : (-1, block));
            return new BraberiaFileDelta { BlockSize = pSignature.BlockSize, Runs = runs.ToList() };
        }

        public void Apply(Stream pOldFile, Stream pOutput)
        {
            var buffer = new byte[BlockSize];
            foreach (var run in Runs)
            {
                if (run.Literal == null)
                {
                    pOldFile.Seek((long)run.Block * BlockSize, SeekOrigin.Begin);
                }
                var bytes = run.Literal ?? buffer[..pOldFile.ReadAtLeast(buffer, BlockSize, false)];
                pOutput.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
