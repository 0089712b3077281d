/*
 * Implements event queries for the client archive over ClientArchiveContext and ignores the
 * workspace, location and account arguments that the base signatures take. Status, direction and
 * priority are stored as text, so queries compare against enum and bool ToString() values, and
 * Reset writes them the same way. CreateIfParentExists builds a new Update event from pending
 * parent events. ClearEvents and Truncate empty the table with raw SQL.
 */
using DB.Context;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System;

namespace SyncLib.Database
{
    public class ClientEventRepository : EventRepository
    {
        /// <summary>
        /// Typed view of the base _context; the `as` cast yields null if the stored context is some
        /// other type.
        /// </summary>
        protected ClientArchiveContext Context
        {
            get
            {
                return _context as ClientArchiveContext;
            }
        }

        public ClientEventRepository(ClientArchiveContext context)
            : base(context)
        {

        }

        /// <summary>
        /// Returns every event; the workspace name plays no part.
        /// </summary>
        public override List<Event> GetEventsByWorkspace(string workspaceName)
        {
            return GetAll().ToList();
        }

        /// <summary>
        /// The client always reports zero new events, whatever the arguments.
        /// </summary>
        public override int GetNewEventCount(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return 0;
        }

        public override int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return 0;
        }

        /// <summary>
        /// Asks for a full sync once the table holds 1000 or more events: 999 events give (false,
        /// "") and 1000 give (true, "More than 1000 events"). If counting fails, the exception is
        /// caught and the method returns false with the exception message as the reason, so callers
        /// must read the reason to tell an error from a plain false.
        /// </summary>
        public override Tuple<bool, string> FullSyncRequired(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            var reason = "";

            try
            {
                int count = GetAll().Count();
                if (count >= 1000)
                {
                    reason = "More than 1000 events";
                    return new Tuple<bool, string>(true, reason);
                }
            }
            catch (Exception exc)
            {
                reason = "An error occurred while trying to get FullSyncRequired: " + exc.Message;
            }

            return new Tuple<bool, string>(false, reason);
        }

        /// <summary>
        /// Every stored event counts as new; the arguments are not used.
        /// </summary>
        public override List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return GetAll().ToList();
        }

        public override void Reset()
        {
            // Both columns hold text, so the values written are "False" and the Pending enum name,
            // matching the ToString() comparisons in the queries below.
            Context.Database.ExecuteSqlCommand("UPDATE Event Set HighPriority = @p0", new SQLiteParameter("@p0", false.ToString()));
            Context.Database.ExecuteSqlCommand("UPDATE Event Set SyncStatus = @p0", new SQLiteParameter("@p0", SyncStatus.Pending.ToString()));
        }

        public override List<Event> GetByStatusAndDirection(IEventInfo info)
        {
            var events = new List<Event>();

            // Any other IEventInfo implementation yields an empty list rather than an exception.
            if (info is IClientEventInfo)
            {
                var clientInfo = info as IClientEventInfo;
                events = Context.Events.Where(e => e.SyncStatus == clientInfo.SyncStatus.ToString() && e.SyncDirection == clientInfo.SyncDirection.ToString()).ToList();
            }

            return events;
        }

        public override List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info)
        {
            var events = new List<Event>();

            if (info is IClientEventInfo)
            {
                var clientInfo = info as IClientEventInfo;
                // Priority is also matched as text, so rows match only if HighPriority was written
                // with bool.ToString().
                events = Context.Events.Where(e => e.SyncStatus == clientInfo.SyncStatus.ToString()
                    && e.SyncDirection == clientInfo.SyncDirection.ToString()
                    && e.HighPriority == clientInfo.HighPriority.ToString()).ToList();
            }

            return events;
        }

        public override Event CreateIfParentExists(string pFilePath)
        {
            // Backslashes become forward slashes before any lookup, so GetByPath, GetParentEvents
            // and the new event all see the same form of the path.
            pFilePath = pFilePath.Replace("\\", "/");

            SyncDirection direction = SyncDirection.Upload;
            bool parentFound = false;
            bool highPrio = false;

            Event existingEvent = GetByPath(pFilePath);
            if (existingEvent != null)
            {
                // A pending event for this path already exists, so no new one is created. An
                // existing event in any other status does not stop creation.
                if (existingEvent.SyncStatus == SyncStatus.Pending.ToString())
                {
                    return null;
                }
            }

            var parentEvents = GetParentEvents(pFilePath);
            // Only pending parents count, and any pending high-priority parent makes the new event
            // high priority. The first pending parent sets the direction, and a later one with a
            // different direction forces Upload. For example, pending parents Download, Upload,
            // Download give Upload, while Download, Download gives Download.
            foreach (var parentEvent in parentEvents)
            {
                if (parentEvent.SyncStatus == SyncStatus.Pending.ToString())
                {
                    if (parentEvent.IsHighPriority)
                    {
                        highPrio = true;
                    }

                    // check both conditions - if it is the second node that has a different direction, set direction to Upload (default)
                    if (parentFound && parentEvent.SyncDirection != direction.ToString())
                    {
                        direction = SyncDirection.Upload;
                    }
                    else
                    {
                        // Enum.Parse throws if the stored SyncDirection text is not a
                        // SyncDirection member name.
                        direction = (SyncDirection)Enum.Parse(typeof(SyncDirection), parentEvent.SyncDirection);
                    }

                    parentFound = true;
                }
            }

            if (parentFound)
            {
                var ev = new ClientEventInfo()
                {
                    Path = pFilePath,
                    EventType = EventType.Update,
                    SyncDirection = direction,
                    HighPriority = highPrio
                };
                // Only reached when at least one pending parent was seen; otherwise the method
                // returns null.
                return Create(pFilePath, ev);
            }

            return null;
        }

        public override List<Event> ClearEvents()
        {
            // The events are read before the DELETE, so the list returned is the table as it was
            // just before it was emptied. The raw SQL does not change entities the context already
            // tracks.
            var events = GetAll().ToList();

            Context.Database.ExecuteSqlCommand("DELETE FROM Event");

            return events;
        }

        public override bool Truncate()
        {
            // Returns true whenever the command completes; an exception from it propagates.
            Context.Database.ExecuteSqlCommand("DELETE FROM Event");
            return true;
        }
    }
}
