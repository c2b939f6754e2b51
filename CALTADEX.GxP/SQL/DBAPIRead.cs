/*
 * Reads users, policy settings, password rules and project histories from a connection that is
 * already open. Every query goes through rows, which runs a parameterized command and maps each
 * row with a delegate. Both password checks build on setup, so each check reads the setup table
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALTADEX.f;
using CALTADEX.GxP.Lib;
using Microsoft.Data.Sqlite;

namespace CALTADEX.GxP.SQL
{
    /// <summary>
    /// Queries; the connection must be open (CFRDB.openRunClose).
    /// </summary>
    public static class DBAPIRead
    {
        /// <summary>
        /// Reads every row before returning, so the reader and command are disposed before callers
        /// use the list. An empty result gives an empty list.
        /// </summary>
        static List<T> rows<T>(SqliteConnection connection, string sql, Func<SqliteDataReader, T> row, params (string, object)[] args)
        {
            using var cmd = CFRDB.command(connection, null, sql, args);
            using var r = cmd.ExecuteReader();
            var list = new List<T>();
            while (r.Read())
                list.Add(row(r));
            return list;
        }

        /// <summary>
        /// Every user, inactive ones included, by name.
        /// </summary>
        public static List<GxPUser> users(SqliteConnection connection)
        {
            return rows(connection, "SELECT active, permissions, usertype, name, domain, loginfails FROM users ORDER BY name",
                r => new GxPUser(r.GetBoolean(0), (GxPPermissions)r.GetInt32(1), Enum.Parse<GxPUserType>(r.GetString(2)), r.GetString(3), r.GetString(4), r.GetInt32(5)));
        }

        /// <summary>
        /// The policy settings as setupSetValue stored them; a missing or unreadable value means no
        /// rule.
        /// </summary>
        public static GxPSetup setup(SqliteConnection connection)
        {
            var values = rows(connection, "SELECT key, value FROM setup", r => (key: r.GetString(0), value: r.GetString(1))).ToDictionary(x => x.key, x => x.value);
            // A missing key, or text that is not an integer, becomes -1, which GxPSetup treats as
            // no rule. A flag is on only when its text parses as true.
            int number(string key) => Parse.int_32(values.GetValueOrDefault(key), -1);
            bool flag(string key) => bool.TryParse(values.GetValueOrDefault(key), out var v) && v;
            return new GxPSetup(number("password-expire-days"), number("password-min-length"), number("password-lock-count"),
                flag("password-require-mixedcase"), flag("password-require-nonalpha"), flag("password-prevent-repeats"),
                flag("mandatory-approve-comment"), flag("require-qc"), flag("calibration-require"));
        }

        /// <summary>
        /// Null when the password meets the policy, else the reason it does not.
        /// </summary>
        public static string isPasswordUsable(SqliteConnection connection, string password)
        {
            var s = setup(connection);
            // Each check returns at its first failure, so only one reason is reported. For
            // example, with a minimum of 8, "abc" fails here before case is tested.
            if (s.passwordMinLength > 0 && password.Length < s.passwordMinLength)
                return $"The password must have at least {s.passwordMinLength} characters.";
            if (s.passwordRequireMixedCase && !(password.Any(char.IsUpper) && password.Any(char.IsLower)))
                return "The password must mix upper and lower case letters.";
            // All is true for an empty string, so under this rule an empty password is refused
            // here as well.
            if (s.passwordRequireNonalpha && password.All(char.IsLetter))
                return "The password must contain a character that is not a letter.";
            return null;
        }

        /// <summary>
        /// As the policy-only check, and, when repeats are prevented, refuses the user's current
        /// and previous passwords.
        /// </summary>
        public static string isPasswordUsable(SqliteConnection connection, GxPUser user, string password)
        {
            // The policy check runs first, and the history is read only when repeats are prevented
            // and the password passed the policy.
            var err = isPasswordUsable(connection, password);
            if (err != null || !setup(connection).passwordPreventRepeats)
                return err;
            // Gathers the user's current hash, when there is one, and every history entry. Each
            // comparison derives the candidate again with that entry's salt, so the cost grows
            // with the length of the history.
            var used = rows(connection, "SELECT passwordhash FROM users WHERE name = $name AND passwordhash IS NOT NULL UNION ALL SELECT passwordhash FROM passwordhistory WHERE name = $name",
                r => CFRHashedPassword.parse(r.GetString(0)), ("$name", user.name));
            return used.Any(h => h.matches(password)) ? "The password has been used before." : null;
        }

        /// <summary>
        /// The projects in the query's states, each with its operations up to the given time.
        /// </summary>
        public static List<GxPProjectLog> projectLog(SqliteConnection connection, GxPProjectQuery query, DateTime at)
        {
            var states = query.projectStates;
            var sql = "SELECT id, name, state FROM projects";
            var args = new List<(string, object)>();
            if (states != null)
            {
                // Each state gets its own numbered parameter. For checkedOut and rejected this
                // gives WHERE state IN ($s0, $s1), bound to the enum names as text.
                sql += $" WHERE state IN ({string.Join(", ", states.Select((s, i) => "$s" + i))})";
                args.AddRange(states.Select((s, i) => ("$s" + i, (object)s.ToString())));
            }
            var projects = rows(connection, sql + " ORDER BY id", r => new GxPProject(r.GetInt64(0), r.GetString(1), Enum.Parse<GxPProjectState>(r.GetString(2))), args.ToArray());
            // Runs one operations query per project and keeps only the operations stamped at or
            // before at, comparing ticks as they are stored. Results are oldest first, with id
            // breaking ties.
            return projects.Select(p => new GxPProjectLog(p, rows(connection,
                "SELECT id, project, payload, event, state, vcuser, timestamp, comment, machine, address, winuser FROM operations WHERE project = $id AND timestamp <= $at ORDER BY timestamp, id",
                r => new GxPOperation(r.GetInt64(0), r.GetInt64(1), r.GetInt64(2), Enum.Parse<GxPProjectEvent>(r.GetString(3)), Enum.Parse<GxPProjectState>(r.GetString(4)),
                    r.GetString(5), new DateTime(r.GetInt64(6)), r.GetString(7), r.GetString(8), r.GetString(9), r.GetString(10)),
                ("$id", p.id), ("$at", at.Ticks)))).ToList();
        }
    }
}
