/*
 * Gives each table a repository over the shared ArchiveContext. The generic base exposes queries
 * and staging, while EventRepository and NodeRepository add abstract queries and a few shared
 * helpers. Add only stages an entity, and nothing reaches the database until SaveChanges runs;
 * Create is the one helper that saves by itself. Find and GetAll return deferred queries, so they
 * must be enumerated while the context is still open.
 */
using DB.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SyncLib.Database
{
    public abstract class Repository<TEntity> where TEntity : class
    {
        protected readonly ArchiveContext _context;

        protected Repository(ArchiveContext context)
        {
            _context = context;
        }

        public IQueryable<TEntity> GetAll()
        {
            return _context.Set<TEntity>();
        }

        public IQueryable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            return _context.Set<TEntity>().Where(predicate);
        }

        public void Add(TEntity entity)
        {
            _context.Set<TEntity>().Add(entity);
        }
    }

    public abstract class EventRepository : Repository<Event>
    {
        protected EventRepository(ArchiveContext context)
            : base(context)
        {
        }

        public abstract List<Event> GetEventsByWorkspace(string workspaceName);
        public abstract int GetNewEventCount(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract Tuple<bool, string> FullSyncRequired(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract void Reset();
        public abstract List<Event> GetByStatusAndDirection(IEventInfo info);
        public abstract List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info);
        public abstract Event CreateIfParentExists(string pFilePath);
        public abstract List<Event> ClearEvents();
        public abstract bool Truncate();

        public Event GetByPath(string pPath)
        {
            return Find(e => e.Path == pPath).FirstOrDefault();
        }

        /// <summary>
        /// The events, pending or not, of the folders above the path.
        /// </summary>
        public List<Event> GetParentEvents(string pPath)
        {
            var parents = new List<string>();
            // The loop collects every ancestor folder: a/b/c.txt gives a at i=1 and a/b at i=3,
            // then stops when IndexOf returns -1. A path with no slash, or one that starts with a
            // slash, yields no parents.
            for (int i = pPath.IndexOf('/'); i > 0; i = pPath.IndexOf('/', i + 1))
            {
                parents.Add(pPath.Substring(0, i));
            }
            // Contains on the list becomes a SQL IN over the collected paths; the events are not
            // filtered by workspace.
            return Find(e => parents.Contains(e.Path)).ToList();
        }

        public Event Create(string pPath, IEventInfo pInfo)
        {
            // Information that is not IClientEventInfo leaves status, direction and priority null.
            // WorkspaceName and LocationId are never set here.
            var clientInfo = pInfo as IClientEventInfo;
            var ev = new Event
            {
                Path = pPath,
                Parent = Node.ParentOf(pPath),
                EventType = pInfo.EventType,
                NodeType = pInfo.NodeType,
                SyncStatus = clientInfo?.SyncStatus.ToString(),
                SyncDirection = clientInfo?.SyncDirection.ToString(),
                HighPriority = clientInfo?.HighPriority.ToString()
            };
            Add(ev);
            // Saves at once, so the returned event already carries its database Id.
            _context.SaveChanges();
            return ev;
        }
    }

    public abstract class NodeRepository : Repository<Node>
    {
        protected NodeRepository(ArchiveContext context)
            : base(context)
        {
        }

        public abstract void DeleteByPath(string pPath, string pWorkspace);
        public abstract void DeleteTree(string pPath, string pWorkspace);
        public abstract IEnumerable<Node> GetByParent(string pPath, string pWorkspace);
        public abstract IEnumerable<Node> GetByPath(string pPath, string pWorkspace);
        public abstract Node GetFirstByParent(string pPath, string pWorkspace);
        public abstract Node GetFirstByPath(string pPath, string pWorkspace);
        public abstract void DeleteNode(string pPath, string pWorkspace, NodeType pType);
        public abstract List<Node> GetNewNodes(string pPath, List<string> pAccountNames, string pWorkspaceName);
        public abstract bool Truncate();
        public abstract Node GetByHashAndSize(string pHash, long pSize, string pWorkspaceName);
    }

    public class SettingRepository : Repository<Setting>
    {
        public SettingRepository(ArchiveContext context)
            : base(context)
        {
        }

        public string GetValue(string pName)
        {
            // Returns null when the setting does not exist.
            return Find(s => s.Name == pName).FirstOrDefault()?.Value;
        }

        public void SetValue(string pName, string pValue)
        {
            // Inserts or updates in memory only; the caller must still save.
            var setting = Find(s => s.Name == pName).FirstOrDefault();
            if (setting == null)
            {
                Add(new Setting { Name = pName, Value = pValue });
            }
            else
            {
                setting.Value = pValue;
            }
        }
    }
}
