/*
 * Checks the Service life cycle against the fixture database. Start and Stop turn the Timer on and
 * off and each writes a log line. Every WorkProcess tick sets the next timer interval from the
 * configured delay and runs Save only while this copy's row is ON. Save downloads finished
 * recordings of pending chats into the configured folder, records them in User_ArchivedVideo and
 * marks chats as downloaded or expired.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace SaveArchivedVideo.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Fixture.Reset();
        }

        [Fact]
        public void StartEnablesTheTimerAndStartAndStopAreLogged()
        {
            using (var service = new Service())
            {
                service.Start();
                Assert.True(service.Timer.Enabled);
                // The start log carries this copy's name as ApplicationName and a yyMMddHHmmss
                // text date.
                object[] row = Fixture.Rows("select ApplicationName, Date from Modules_Logs where FunctionName = 'ArchivedVideo' and Description = 'Archived Video Service Started'").Single();
                Assert.Equal(Fixture.SrvName, row[0]);
                Assert.True(DateTime.TryParseExact((string)row[1], "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));

                service.Stop();
                Assert.False(service.Timer.Enabled);
                Assert.True(Fixture.HasLog("ArchivedVideo", "Archived Video Service Stoped"));
            }
        }

        [Fact]
        public void TickRetriesWithoutConfigAndSavesOnlyWhenThisCopyIsOn()
        {
            using (var service = new Service())
            {
                Fixture.Server(Fixture.SrvName, "ON", DateTime.Now, 1);
                // With no config row, the tick logs an ERROR and sets the interval to 1 ms so it
                // retries almost at once. The counter in the message already reads 2 after this
                // first tick.
                service.WorkProcess(null, EventArgs.Empty);
                Assert.True(Fixture.HasLog("ERROR", "Couldnt get ArchivedVideo configuration-Didnt Run The Service  NEXT TICK = 2 IN 1 ms"));
                Assert.Equal(1, service.Timer.Interval);

                Fixture.Config(delay: 4321);
                // Now the configured 4321 ms delay becomes the interval, and Save runs because
                // this copy is ON.
                service.WorkProcess(null, EventArgs.Empty);
                Assert.Equal(4321, service.Timer.Interval);
                Assert.True(Fixture.HasLog("ArchivedVideo", "Save Archived Video Function"));

                // Logs are cleared so the absence check below sees only the third tick.
                Fixture.Exec("delete from Modules_Logs");
                Fixture.Exec("update ArchivedVideo_SrvDetails set srv_status = 'OFF'");
                service.WorkProcess(null, EventArgs.Empty);
                // The third tick reports tick 4 and keeps the configured delay, but skips Save
                // because the row is OFF.
                Assert.True(Fixture.HasLog("PROCESS", "OUT isProcessON = False NEXT TICK = 4 IN 4321 ms"));
                Assert.False(Fixture.HasLog("ArchivedVideo", "Save Archived Video Function"));
            }
        }

        [Fact]
        public void SaveDownloadsEachAvailableRecordingOfAPendingChat()
        {
            // A fresh folder keeps this test's downloads apart from any other files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Fixture.Config(file: folder, path: "http://videos.test/");
            Fixture.Exec("insert into user_master (UserID, Fname, Lname) values (7, 'Ann', 'Lee')");
            // With no user row, the name parts are empty, so "" + " " + "" + " " + "F0" gives "
            // F0". For user 7 the same join gives "Ann Lee F1".
            Fixture.Chat(8, "S0", "F0", DateTime.Now); // user 8 has no user_master row
            Fixture.Chat(7, "S1", "F1", DateTime.Now);
            Fixture.Chat(7, "S2", "F2", DateTime.Now);
            Fixture.Archive("a0", "S0", "Chat Zero", "available", 1765000000000, true);
            Fixture.Archive("a1", "S1", "Chat One", "available", 1765000000000, true);
            Fixture.Archive("a2", "S2", "Chat Two", "available", 1765000100000, true);

            using (var service = new Service())
                service.Save();

            var rows = Fixture.Rows("select ArchiveId, Name, Url from User_ArchivedVideo order by ArchiveId");
            Assert.Equal(3, rows.Count);
            // Each URL is the configured path followed by the archive name without spaces, its
            // time as "yyyyMMdd HHmmss", and ".mp4".
            Assert.Equal(new object[] { "a0", "  F0", "http://videos.test/ChatZero20251206 054640.mp4" }, rows[0]);
            // The third archive's time is 100000 larger, and its file-name time is 1 min 40 s
            // later.
            string[] files = { "ChatOne20251206 054640.mp4", "ChatTwo20251206 054820.mp4" };
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(new object[] { "a" + (i + 1), "Ann Lee F" + (i + 1), "http://videos.test/" + files[i] }, rows[i + 1]);
                Assert.Equal("recording a" + (i + 1), File.ReadAllText(Path.Combine(folder, files[i])));
            }
            // Every chat counts as downloaded, including user 8's, whose recording gets only a
            // database row here.
            Assert.Empty(Fixture.Rows("select ID from User_Video_Chat where isDownloaded = 0"));
        }

        [Fact]
        public void SaveLeavesUnavailableAndRecentChatsPendingAndExpiresOldOnesWithoutArchive()
        {
            Fixture.Config(file: Path.GetTempPath());
            // A ten-day-old chat whose archive is still "started" stays pending and is not
            // expired.
            Fixture.Chat(7, "Started", "F", DateTime.Now.AddDays(-10));
            Fixture.Archive("a3", "Started", "Started", "started", 1765000000000, true);
            // A four-day-old chat with no archive is expired. The current one with no archive is
            // left untouched.
            Fixture.Chat(7, "Old", "F", DateTime.Now.AddDays(-4));
            Fixture.Chat(7, "Recent", "F", DateTime.Now);

            using (var service = new Service())
                service.Save();

            var chats = Fixture.Rows("select SessionID, isDownloaded, isExpired from User_Video_Chat").ToDictionary(r => (string)r[0]);
            Assert.Equal(new object[] { "Started", false, false }, chats["Started"]);
            Assert.Equal(new object[] { "Old", false, true }, chats["Old"]);
            Assert.Equal(new object[] { "Recent", false, false }, chats["Recent"]);
            Assert.Empty(Fixture.Rows("select Id from User_ArchivedVideo"));
        }
    }
}
