-- The GxP server's database, created in the secure folder on first open.
CREATE TABLE IF NOT EXISTS users (
    name TEXT PRIMARY KEY,
    active INTEGER NOT NULL,
    permissions INTEGER NOT NULL,
    usertype TEXT NOT NULL,
    domain TEXT NOT NULL,
    loginfails INTEGER NOT NULL DEFAULT 0,
    passwordhash TEXT,
    passwordset INTEGER NOT NULL DEFAULT 0
);
-- Hashes a user's password had before, for the prevent-repeats rule.
CREATE TABLE IF NOT EXISTS passwordhistory (
    name TEXT NOT NULL,
    passwordhash TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS setup (
    key TEXT PRIMARY KEY,
    value TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS log (
    id INTEGER PRIMARY KEY,
    timestamp INTEGER NOT NULL,
    vcuser TEXT,
    winuser TEXT,
    machine TEXT,
    logaction TEXT,
    logcontent TEXT
);
CREATE TABLE IF NOT EXISTS projects (
    id INTEGER PRIMARY KEY,
    name TEXT NOT NULL,
    state TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS operations (
    id INTEGER PRIMARY KEY,
    project INTEGER NOT NULL REFERENCES projects(id),
    payload INTEGER NOT NULL,
    event TEXT NOT NULL,
    state TEXT NOT NULL,
    vcuser TEXT,
    timestamp INTEGER NOT NULL,
    comment TEXT,
    machine TEXT,
    address TEXT,
    winuser TEXT
);
