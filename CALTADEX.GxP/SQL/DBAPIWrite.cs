/*
 * Writes users, password hashes, login-failure counts, log events, setup values and project
 * transitions to the SQLite tables. Each method runs one or two parameterised statements through
 * CFRDB.execute on a transaction the caller supplies. Enums are stored by name, permissions as an
 * int, and times as DateTime ticks. In setPassword and transition, the two statements share that
 * transaction, so they commit or roll back together.
 */
using System;
using CALTADEX.GxP.Lib;
using Microsoft.Data.Sqlite;

namespace CALTADEX.GxP.SQL
{
    /// <summary>
    /// Changes, each inside a transaction (CFRDB.transaction).
    /// </summary>
    public static class DBAPIWrite
    {
        /// <summary>
        /// The ?. lets password be null without a NullReferenceException. The set time is the local
        /// clock at insert, not a caller-supplied value.
        /// </summary>
        public static void addUser(SqliteTransaction q, GxPUser user, CFRHashedPassword password)
        {
            CFRDB.execute(q, "INSERT INTO users (name, active, permissions, usertype, domain, loginfails, passwordhash, passwordset) VALUES ($name, $active, $permissions, $usertype, $domain, $loginfails, $hash, $set)",
                ("$name", user.name), ("$active", user.active), ("$permissions", (int)user.permissions), ("$usertype", user.userType.ToString()),
                ("$domain", user.domain), ("$loginfails", user.loginFails), ("$hash", password?.ToString()), ("$set", DateTime.Now.Ticks));
        }

        /// <summary>
        /// Stores the user's state, permissions, type and domain; the name picks the user.
        /// </summary>
        public static void updateUser(SqliteTransaction q, GxPUser user)
        {
            // The password hash, password-set time and loginfails are not touched here. A name
            // that matches no row updates nothing and raises no error.
            CFRDB.execute(q, "UPDATE users SET active = $active, permissions = $permissions, usertype = $usertype, domain = $domain WHERE name = $name",
                ("$name", user.name), ("$active", user.active), ("$permissions", (int)user.permissions), ("$usertype", user.userType.ToString()), ("$domain", user.domain));
        }

        /// <summary>
        /// Stores the new password's hash and the time it was set; the old hash goes to the history.
        /// </summary>
        public static void setPassword(SqliteTransaction q, string name, string password, DateTime set)
        {
            CFRDB.execute(q, "INSERT INTO passwordhistory (name, passwordhash) SELECT name, passwordhash FROM users WHERE name = $name AND passwordhash IS NOT NULL", ("$name", name));
            // The plain password is hashed here through CFRHashedPassword.create, so callers pass
            // it unhashed.
            CFRDB.execute(q, "UPDATE users SET passwordhash = $hash, passwordset = $set WHERE name = $name",
                ("$name", name), ("$hash", CFRHashedPassword.create(password).ToString()), ("$set", set.Ticks));
        }

        /// <summary>
        /// Sets the password-set time to zero, so an expiry rule asks for a new password.
        /// </summary>
        public static void expirePassword(SqliteTransaction q, string name)
        {
            // Ticks 0 is DateTime.MinValue, so any age check against it sees the oldest possible
            // password.
            CFRDB.execute(q, "UPDATE users SET passwordset = 0 WHERE name = $name", ("$name", name));
        }

        public static void setPasswordFails(SqliteTransaction q, string name, int fails)
        {
            // This stores the count as given; any increment or reset is worked out by the caller.
            CFRDB.execute(q, "UPDATE users SET loginfails = $fails WHERE name = $name", ("$name", name), ("$fails", fails));
        }

        public static void setUserActive(SqliteTransaction q, string name, bool active)
        {
            CFRDB.execute(q, "UPDATE users SET active = $active WHERE name = $name", ("$name", name), ("$active", active));
        }

        public static void recordLogEvent(SqliteTransaction q, GxPLogEvent e)
        {
            // The event time is stored as ticks, like the other times in these tables.
            CFRDB.execute(q, "INSERT INTO log (timestamp, vcuser, winuser, machine, logaction, logcontent) VALUES ($timestamp, $vcuser, $winuser, $machine, $logaction, $logcontent)",
                ("$timestamp", e.timestamp.Ticks), ("$vcuser", e.vcuser), ("$winuser", e.winuser), ("$machine", e.machine), ("$logaction", e.logaction), ("$logcontent", e.logcontent));
        }

        public static void setupSetValue(SqliteTransaction q, string key, string value)
        {
            // This is an upsert: a new key is inserted, and an existing key gets its value
            // replaced. SQLite accepts ON CONFLICT (key) only when key has a unique constraint or
            // index.
            CFRDB.execute(q, "INSERT INTO setup (key, value) VALUES ($key, $value) ON CONFLICT (key) DO UPDATE SET value = excluded.value", ("$key", key), ("$value", value));
        }

        /// <summary>
        /// Records the event against the payload and moves the project to the new state.
        /// </summary>
        public static void transition(SqliteTransaction q, long projectID, long payloadID, string user, DateTime timestamp, string comment,
            string machine, string address, string winuser, GxPProjectEvent projectEvent, GxPProjectState state)
        {
            // The operations row records both the event and the state it leads to, so the state
            // history can be read without the projects table.
            CFRDB.execute(q, "INSERT INTO operations (project, payload, event, state, vcuser, timestamp, comment, machine, address, winuser) VALUES ($project, $payload, $event, $state, $user, $timestamp, $comment, $machine, $address, $winuser)",
                ("$project", projectID), ("$payload", payloadID), ("$event", projectEvent.ToString()), ("$state", state.ToString()), ("$user", user),
                ("$timestamp", timestamp.Ticks), ("$comment", comment), ("$machine", machine), ("$address", address), ("$winuser", winuser));
            // If projectID matches no project, this changes nothing, but the operations row above
            // is still written.
            CFRDB.execute(q, "UPDATE projects SET state = $state WHERE id = $project", ("$project", projectID), ("$state", state.ToString()));
        }
    }
}
