using System;
using System.IO;
using System.Linq;
using CALTADEX.GxP.Lib;
using CALTADEX.GxP.Server.UIContext;
using CALTADEX.GxP.SQL;
using Xunit;

namespace CALTADEX.GxP.Tests
{
    /// <summary>
    /// The secure folder's jobs as AdminTool runs them: each action inside openRunClose, each change
    /// inside a transaction.
    /// </summary>
    public sealed class SecureFolderTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory("gxp-").FullName;
        /// <summary>
        /// Each test gets a fresh DBAPI over its own temp folder, so the raw SQL below sees only
        /// the rows that test wrote.
        /// </summary>
        readonly DBAPI cfr;

        public SecureFolderTests()
        {
            cfr = new DBAPI(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Users are compared by record equality, so every field given here must come back
        /// unchanged from the users table.
        /// </summary>
        static GxPUser localUser(string name) => new GxPUser(true, GxPPermissions.entry | GxPPermissions.password, GxPUserType.localuser, name, "", 0);

        /// <summary>
        /// Opens the connection, runs f in one transaction and closes it again. The rollback test
        /// checks that the connection ends closed.
        /// </summary>
        void write(Action<Microsoft.Data.Sqlite.SqliteTransaction> f) => CFRDB.openRunClose(cfr.connection, () => CFRDB.transaction(cfr.connection, f));

        GxPUser user(string name) => CFRDB.openRunClose(cfr.connection, () => DBAPIRead.users(cfr.connection).Single(u => u.name == name));

        /// <summary>
        /// Reads raw columns to check how values are stored, not only what the API returns.
        /// Convert.ChangeType turns SQLite's long or string into T.
        /// </summary>
        T scalar<T>(string sql) => CFRDB.openRunClose(cfr.connection, () =>
        {
            using var cmd = cfr.connection.CreateCommand();
            cmd.CommandText = sql;
            return (T)Convert.ChangeType(cmd.ExecuteScalar(), typeof(T));
        });

        /// <summary>
        /// All keys are written in one transaction. A later call overwrites only the keys it names.
        /// </summary>
        void setup(params (string key, string value)[] values) => write(q =>
        {
            foreach (var (key, value) in values)
                DBAPIWrite.setupSetValue(q, key, value);
        });

        [Fact]
        public void AddedUserIsListedAndItsPasswordStoredOnlyAsSaltedHash()
        {
            write(q => DBAPIWrite.addUser(q, localUser("ann") with { permissions = GxPPermissions.entry | GxPPermissions.signoff }, CFRHashedPassword.create("secret")));

            var ann = user("ann");
            Assert.Equal(localUser("ann") with { permissions = GxPPermissions.entry | GxPPermissions.signoff }, ann);
            Assert.True(ann.hasPermission(GxPPermissions.signoff));
            Assert.False(ann.hasPermission(GxPPermissions.admin));
            // Only one user exists, so a query with no WHERE reads that user's row.
            var stored = scalar<string>("SELECT passwordhash FROM users");
            Assert.DoesNotContain("secret", stored);
            Assert.True(CFRHashedPassword.parse(stored).matches("secret"));
            Assert.False(CFRHashedPassword.parse(stored).matches("Secret"));
            // Two hashes of the same password differ, which shows each hash has its own salt.
            Assert.NotEqual(stored, CFRHashedPassword.create("secret").ToString());
        }

        [Fact]
        public void EditAndChangeDomainStoreTheEditedUser()
        {
            // A domain user is added with no password hash.
            write(q => DBAPIWrite.addUser(q, localUser("bob") with { userType = GxPUserType.windowsdomain, domain = "OLD" }, null));
            var edited = user("bob") with { domain = "NEW", permissions = GxPPermissions.admin };
            write(q => DBAPIWrite.updateUser(q, edited));
            Assert.Equal(edited, user("bob"));
        }

        [Fact]
        public void SetPasswordStoresHashTimeAndAuditEventTogether()
        {
            write(q => DBAPIWrite.addUser(q, localUser("cy"), CFRHashedPassword.create("first")));
            // A fixed time lets the stored ticks be compared exactly.
            var then = new DateTime(2024, 5, 6, 7, 8, 9);
            // The password change and its audit event share one transaction, so they commit or
            // roll back together.
            write(q =>
            {
                DBAPIWrite.setPassword(q, "cy", "second", then);
                DBAPIWrite.recordLogEvent(q, new GxPLogEvent { timestamp = then, vcuser = "[admin]", winuser = "w", machine = "m", logaction = "SetPassword", logcontent = "user: cy" });
            });
            Assert.True(CFRHashedPassword.parse(scalar<string>("SELECT passwordhash FROM users")).matches("second"));
            Assert.Equal(then.Ticks, scalar<long>("SELECT passwordset FROM users"));
            Assert.Equal("SetPassword|user: cy|" + then.Ticks, scalar<string>("SELECT logaction || '|' || logcontent || '|' || timestamp FROM log"));
        }

        [Fact]
        public void ExpirePasswordResetsPasswordSetTimeToZero()
        {
            write(q => DBAPIWrite.addUser(q, localUser("dee"), CFRHashedPassword.create("pw")));
            // Adding a user with a password records a nonzero set time. Expiring sets it to 0 but
            // keeps the hash.
            Assert.NotEqual(0L, scalar<long>("SELECT passwordset FROM users"));
            write(q => DBAPIWrite.expirePassword(q, "dee"));
            Assert.Equal(0L, scalar<long>("SELECT passwordset FROM users"));
            Assert.True(CFRHashedPassword.parse(scalar<string>("SELECT passwordhash FROM users")).matches("pw"));
        }

        [Fact]
        public void LoginFailuresReachTheLockCountUntilReset()
        {
            write(q => DBAPIWrite.addUser(q, localUser("eve"), CFRHashedPassword.create("pw")));
            setup(("password-lock-count", "3"));
            // setPasswordFails sets the count outright, not as an increment: 3, then back to 0.
            write(q => DBAPIWrite.setPasswordFails(q, "eve", 3));
            var lockCount = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.setup(cfr.connection)).passwordLockCount;
            Assert.True(user("eve").loginFails >= lockCount);
            write(q => DBAPIWrite.setPasswordFails(q, "eve", 0));
            Assert.True(user("eve").loginFails < lockCount);
        }

        [Fact]
        public void DeactivatedUsersAreListedOnlyWhenInactiveUsersAreShown()
        {
            write(q =>
            {
                DBAPIWrite.addUser(q, localUser("fay"), CFRHashedPassword.create("pw"));
                DBAPIWrite.addUser(q, localUser("gus"), CFRHashedPassword.create("pw"));
                DBAPIWrite.setUserActive(q, "gus", false);
            });
            // updateWithConfig also reads server.config from the DBAPI's folder, which is where
            // the port 18000 below comes from.
            File.WriteAllText(Path.Combine(folder, "server.config"), "<config><port>18000</port></config>");
            var state = new Connected { cfr = cfr };

            var shown = ConnetedState.updateWithConfig(state);
            Assert.Equal(new[] { "fay" }, shown.users.Select(u => u.name));
            Assert.Equal(18000, shown.serverConfig.port);
            // No lock count was stored, so the setting reads as -1.
            Assert.Equal(-1, shown.setup.passwordLockCount);
            // The with expression leaves state unchanged, so the later call on state still hides
            // inactive users.
            Assert.Equal(new[] { "fay", "gus" }, ConnetedState.updateWithConfig(state with { showInactiveUsers = true }).users.Select(u => u.name));

            write(q => DBAPIWrite.setUserActive(q, "gus", true));
            Assert.Equal(2, ConnetedState.updateWithConfig(state).users.Length);
        }

        [Fact]
        public void PolicySettingsAreReadUnderTheKeysAdminToolWrites()
        {
            // In an empty database every numeric setting reads -1 and every flag false.
            Assert.Equal(new GxPSetup(-1, -1, -1, false, false, false, false, false, false), CFRDB.openRunClose(cfr.connection, () => DBAPIRead.setup(cfr.connection)));
            // Flags are stored as bool.ToString gives them, "True" or "False", the same strings
            // the theory data uses.
            setup(("password-expire-days", "90"), ("password-min-length", "8"), ("password-lock-count", "5"),
                ("password-require-mixedcase", true.ToString()), ("password-require-nonalpha", true.ToString()), ("password-prevent-repeats", true.ToString()),
                ("mandatory-approve-comment", true.ToString()), ("require-qc", true.ToString()), ("calibration-require", true.ToString()));
            // Only these two keys change; the other seven keep the values just written.
            setup(("password-min-length", "10"), ("require-qc", false.ToString()));
            // The argument order follows the keys above: 90 expire days, 10 min length, 5 lock
            // count, then the six flags, with require-qc false in eighth place.
            Assert.Equal(new GxPSetup(90, 10, 5, true, true, true, true, false, true), CFRDB.openRunClose(cfr.connection, () => DBAPIRead.setup(cfr.connection)));
        }

        /// <summary>
        /// null from isPasswordUsable means usable. A min length of 8 refuses 7 letters and accepts
        /// 8, while -1 accepts even one letter. Mixed case needs both an upper and a lower letter,
        /// and non-alpha needs a character that is not a letter.
        /// </summary>
        [Theory]
        [InlineData("8", "False", "False", "abcdefg", false)]
        [InlineData("8", "False", "False", "abcdefgh", true)]
        [InlineData("-1", "False", "False", "a", true)]
        [InlineData("-1", "True", "False", "abcdef", false)]
        [InlineData("-1", "True", "False", "ABCDEF", false)]
        [InlineData("-1", "True", "False", "abcDEF", true)]
        [InlineData("-1", "False", "True", "abcdef", false)]
        [InlineData("-1", "False", "True", "abc1ef", true)]
        public void PasswordPolicyRules(string minLength, string mixedCase, string nonAlpha, string password, bool usable)
        {
            setup(("password-min-length", minLength), ("password-require-mixedcase", mixedCase), ("password-require-nonalpha", nonAlpha));
            var err = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.isPasswordUsable(cfr.connection, password));
            Assert.Equal(usable, err == null);
        }

        /// <summary>
        /// hal's current password "second" and earlier "first" are refused. "third" belongs only to
        /// ida, so it is accepted for hal. With the flag off, even "first" is accepted.
        /// </summary>
        [Theory]
        [InlineData("True", "first", false)]
        [InlineData("True", "second", false)]
        [InlineData("True", "third", true)]
        [InlineData("False", "first", true)]
        public void PreventRepeatsRefusesTheUsersCurrentAndPreviousPasswords(string prevent, string password, bool usable)
        {
            write(q =>
            {
                DBAPIWrite.addUser(q, localUser("hal"), CFRHashedPassword.create("first"));
                DBAPIWrite.addUser(q, localUser("ida"), CFRHashedPassword.create("third"));
                DBAPIWrite.setPassword(q, "hal", "second", DateTime.Now);
            });
            setup(("password-prevent-repeats", prevent));
            var err = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.isPasswordUsable(cfr.connection, user("hal"), password));
            Assert.Equal(usable, err == null);
        }

        [Fact]
        public void TransactionRollsBackWhenItsActionThrows()
        {
            // The throw comes after both writes, so both must be rolled back.
            Assert.Throws<ApplicationException>(() => write(q =>
            {
                DBAPIWrite.addUser(q, localUser("jo"), CFRHashedPassword.create("pw"));
                DBAPIWrite.recordLogEvent(q, new GxPLogEvent { timestamp = DateTime.Now, logaction = "AddUser" });
                throw new ApplicationException("refused");
            }));
            Assert.Empty(CFRDB.openRunClose(cfr.connection, () => DBAPIRead.users(cfr.connection)));
            Assert.Equal(0L, scalar<long>("SELECT COUNT(*) FROM log"));
            // The connection is closed even though the action threw.
            Assert.Equal(System.Data.ConnectionState.Closed, cfr.connection.State);
        }

        [Fact]
        public void CancelledCheckoutLeavesTheCheckedOutListAsRejected()
        {
            // The trailing SELECT 0 gives ExecuteScalar a value to convert, since the INSERT alone
            // returns none. The transitions below take p1 and p2 to have ids 1 and 2.
            scalar<long>("INSERT INTO projects (name, state) VALUES ('p1', 'rejected'), ('p2', 'rejected'); SELECT 0");
            // Five minutes back, the events fall before the DateTime.Now cutoff used below, and a
            // cutoff one second before t excludes them all.
            var t = DateTime.Now.AddMinutes(-5);
            write(q =>
            {
                DBAPIWrite.transition(q, 1, 11, "ann", t, "", "m1", "", "w", GxPProjectEvent.checkout, GxPProjectState.checkedOut);
                DBAPIWrite.transition(q, 2, 22, "bob", t, "", "m2", "", "w", GxPProjectEvent.checkout, GxPProjectState.checkedOut);
            });
            var query = new GxPProjectQuery { projectStates = GxPProject.checkedOutStates };
            var logs = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.projectLog(cfr.connection, query, DateTime.Now));
            Assert.Equal(new[] { "p1", "p2" }, logs.Select(x => x.project.name));
            var checkout = logs[1].log.Last();
            Assert.Equal((22L, "m2", GxPProjectEvent.checkout), (checkout.payloadID, checkout.machine, checkout.projectEvent));

            // The cancel reuses the checkout's payload id, 22, and puts the project back to
            // rejected, so it drops out of the checked-out query.
            write(q => DBAPIWrite.transition(q, logs[1].project.id, checkout.payloadID, "[ADMIN]", DateTime.Now, "CHECKOUT CANCELLED BY ADMIN", "m", "", "w", GxPProjectEvent.checkoutCancel, GxPProjectState.rejected));

            logs = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.projectLog(cfr.connection, query, DateTime.Now));
            Assert.Equal(new[] { "p1" }, logs.Select(x => x.project.name));
            var all = CFRDB.openRunClose(cfr.connection, () => DBAPIRead.projectLog(cfr.connection, new GxPProjectQuery(), DateTime.Now));
            Assert.Equal(GxPProjectState.rejected, all[1].project.state);
            Assert.Equal((22L, GxPProjectEvent.checkoutCancel, "[ADMIN]"), (all[1].log.Last().payloadID, all[1].log.Last().projectEvent, all[1].log.Last().user));
            // The cancel adds an event and keeps the checkout, giving two entries.
            Assert.Equal(2, all[1].log.Count);
            // Both events are later than t minus one second, so a cutoff there returns no entries.
            Assert.Empty(CFRDB.openRunClose(cfr.connection, () => DBAPIRead.projectLog(cfr.connection, new GxPProjectQuery(), t.AddSeconds(-1))).SelectMany(x => x.log));
        }
    }
}
