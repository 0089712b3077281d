/*
 * Provides node lookups and deletions for the client archive over the Nodes table and ignores the
 * workspace and account arguments in each method that takes them. Lookups go through the inherited
 * Find with predicates on path, parent, or hash and size. Deletions use raw SQL: DeleteNode
 * deletes a single row for files and uses a prefix delete to remove the whole subtree for any
 * other node type.
 */
using DB.Context;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace SyncLib.Database
{
    public class ClientNodeRepository : NodeRepository
    {
        protected ClientArchiveContext Context
        {
            get
            {
                return _context as ClientArchiveContext;
            }
        }

        public ClientNodeRepository(ClientArchiveContext context)
            : base(context)
        {

        }

        public override void DeleteByPath(string pPath, string pWorkspace)
        {
            // Exact match on Path, so every row with that path is removed, not only the first.
            _context.Database.ExecuteSqlCommand("DELETE FROM Nodes WHERE Path = @Path", new SQLiteParameter("@Path", pPath));
        }

        public override void DeleteTree(string pPath, string pWorkspace)
        {
            // Removes all descendants by prefix using the stored forward slash, with LIKE wildcards
            // in the path escaped; the node itself is removed after.
            _context.Database.ExecuteSqlCommand("DELETE FROM Nodes WHERE Path like @path ESCAPE '!';", new SQLiteParameter("@path", pPath.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "/%"));
            // The ! escape is doubled first so that the escapes added for % and _ are not escaped
            // again. For example, "a_b" becomes "a!_b/%", which matches "a_b/c" but not "axb/c"
            // and not "a_b" itself, so this separate exact delete is needed.
            DeleteByPath(pPath, pWorkspace);
        }

        public override IEnumerable<Node> GetByParent(string pPath, string pWorkspace)
        {
            return Find(node => node.Parent == pPath);
        }

        public override IEnumerable<Node> GetByPath(string pPath, string pWorkspace)
        {
            return Find(node => node.Path == pPath);
        }

        public override Node GetFirstByParent(string pPath, string pWorkspace)
        {
            return Find(node => node.Parent == pPath).FirstOrDefault();
        }

        public override Node GetFirstByPath(string pPath, string pWorkspace)
        {
            return Find(node => node.Path == pPath).FirstOrDefault();
        }

        public override void DeleteNode(string pPath, string pWorkspace, NodeType pType)
        {
            // Any type other than File is treated as a directory and removed together with its
            // subtree.
            if (pType == NodeType.File)
            {
                DeleteByPath(pPath, pWorkspace);
            }
            else
            {
                DeleteTree(pPath, pWorkspace);
            }
        }

        public override List<Node> GetNewNodes(string pPath, List<string> pAccountNames, string pWorkspaceName)
        {
            // New nodes are simply the direct children of pPath.
            return Find(node => node.Parent == pPath).ToList();
        }

        public override bool Truncate()
        {
            Context.Database.ExecuteSqlCommand("DELETE FROM Nodes");
            return true;
        }

        public override Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName)
        {
            // Returns the first node with equal hash and size, or null if none matches; no
            // ordering decides which one comes first when several match.
            return Find(node => node.Hash == pHash && node.Size == pSize).FirstOrDefault();
        }
    }
}
