CREATE TABLE IF NOT EXISTS Event (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Path TEXT NOT NULL,
    NodeType INTEGER NOT NULL,
    EventType INTEGER NOT NULL,
    Parent TEXT,
    HighPriority TEXT,
    SyncStatus TEXT,
    SyncDirection TEXT,
    SyncType TEXT
);
CREATE TABLE IF NOT EXISTS Nodes (
    Path TEXT PRIMARY KEY,
    Workspacename TEXT,
    Hash TEXT,
    Mtime INTEGER NOT NULL,
    Ctime INTEGER NOT NULL,
    Hidden INTEGER NOT NULL,
    Size INTEGER NOT NULL,
    Type INTEGER NOT NULL,
    ReadOnly INTEGER NOT NULL,
    Parent TEXT
);
CREATE TABLE IF NOT EXISTS Settings (
    Name TEXT PRIMARY KEY,
    Value TEXT
);
