/*
 * Checks how checkSrvMaintenanceAndProcess reacts to the rows of peer copies that the fixture
 * seeds in ArchivedVideo_SrvDetails. Each row has a name, an ON/OFF status, a last-seen time and a
 * rank, where a lower number ranks higher. With auto-switch on, this copy takes over from a stale
 * copy unless a fresher, higher-ranked copy is running. With auto-switch off, it only stamps
 * itself and reports the stale copy.
 */
using System;
using Xunit;

namespace SaveArchivedVideo.Tests
{
    /// <summary>The redundant-copies check that every tick runs first.</summary>
    public class FunctionsTests
    {
        public FunctionsTests()
        {
            // xUnit builds a new instance for each test, so every test starts from an emptied
            // fixture.
            Fixture.Reset();
        }

        [Fact]
        public void AutoSwitchTakesOverFromAnIdleCopyOnlyWhenNoHigherPriorityCopyRuns()
        {
            Fixture.Config(autoSwitch: true, minutes: 5);
            // Idle was last seen 10 minutes ago, which is past the 5-minute limit, so it counts as
            // stalled. This copy ranks 1 and Idle ranks 2.
            Fixture.Server("Idle", "ON", DateTime.Now.AddMinutes(-10), 2);
            Fixture.Server(Fixture.SrvName, "OFF", DateTime.Now, 1);
            // True means this copy switched itself ON, set Idle OFF and wrote exactly one
            // maintenance notice naming itself.
            Assert.True(new Functions().checkSrvMaintenanceAndProcess());
            Assert.Equal("ON", Fixture.Status(Fixture.SrvName));
            Assert.Equal("OFF", Fixture.Status("Idle"));
            Assert.Single(Fixture.Rows("select id from Modules_Notifications where subject = @p0", "Service " + Fixture.SrvName + " Maintenance"));

            // This copy's row named in other case and padded, as a fixed-width column holds it.
            Fixture.Reset();
            Fixture.Config(autoSwitch: true, minutes: 5);
            Fixture.Server(Fixture.SrvName.ToUpper() + "  ", "OFF", DateTime.Now, 1);
            Fixture.Server("Idle", "ON", DateTime.Now.AddMinutes(-10), 2);
            // The lookup of this copy's row ignores case and trailing spaces, so the takeover
            // still happens.
            Assert.True(new Functions().checkSrvMaintenanceAndProcess());
            Assert.Equal("ON", Fixture.Status(Fixture.SrvName));
            Assert.Equal("OFF", Fixture.Status("Idle"));

            Fixture.Reset();
            Fixture.Config(autoSwitch: true, minutes: 5);
            Fixture.Server(Fixture.SrvName, "OFF", DateTime.Now, 2);
            Fixture.Server("Primary", "ON", DateTime.Now, 1);
            // Primary ranks 1, is ON and is fresh, so it outranks this copy (rank 2). Nothing
            // changes and no notice is written, even though Idle is stale.
            Fixture.Server("Idle", "ON", DateTime.Now.AddMinutes(-10), 3);
            Assert.False(new Functions().checkSrvMaintenanceAndProcess());
            Assert.Equal("OFF", Fixture.Status(Fixture.SrvName));
            Assert.Equal("ON", Fixture.Status("Idle"));
            Assert.Empty(Fixture.Rows("select id from Modules_Notifications"));
        }

        [Fact]
        public void WithoutAutoSwitchThisCopyIsStampedAndAnIdleCopyOnlyNotifies()
        {
            Fixture.Config(autoSwitch: false, minutes: 5);
            // This copy's own day-old time does not block it: the call restamps it and still
            // returns true.
            Fixture.Server(Fixture.SrvName, "ON", DateTime.Now.AddDays(-1), 1);
            Fixture.Server("Idle", "ON", DateTime.Now.AddMinutes(-10), 2);
            Assert.True(new Functions().checkSrvMaintenanceAndProcess());

            string stamp = (string)Fixture.Rows("select srv_dateProcessed from ArchivedVideo_SrvDetails where srv_name = @p0", Fixture.SrvName)[0][0];
            // The stamp is stored as text in the form yyyyMMddHHmmssfff and must lie within the
            // last minute.
            Assert.InRange(DateTime.ParseExact(stamp, "yyyyMMddHHmmssfff", null), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal("ON", Fixture.Status("Idle"));
            // Idle stays ON. The notice uses a generic subject, and its body names the stalled
            // copy.
            object[] notification = Assert.Single(Fixture.Rows("select subject, body from Modules_Notifications"));
            Assert.Equal("Service Maintenance", notification[0]);
            Assert.Contains("Service Idle not running since", (string)notification[1]);
        }
    }
}
