/*
 * Holds the state that the service's tests share and the helpers that seed and inspect it. Reset
 * empties seven tables and recreates the archive folder. Config, Server, Chat and Archive add rows
 * or archive files. Rows, Exec, HasLog and Status use SqlClient with positional parameters.
 * Parallel tests are turned off for the assembly because every test uses the one database and
 * folder. Service subclasses the service so tests can call OnStart and OnStop and run ticks
 * themselves after WorkProcess is taken off the timer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Timers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SaveArchivedVideo.Tests
{
    /// <summary>
    /// The test database (the SQL Server stand-in that tests/run starts on a fresh file) and the
    /// OpenTok stand-in's archive folder, both named in this project's App.config.
    /// </summary>
    static class Fixture
    {
        public static readonly string SrvName = ConfigurationManager.AppSettings["srvName"];
        static readonly string ArchiveFolder = Path.GetFullPath(ConfigurationManager.AppSettings["opentok_archiveFolder"]);
        static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;

        public static void Reset()
        {
            // Rows are deleted rather than tables dropped, so the tables themselves stay for the
            // next test.
            foreach (string table in new[] { "ArchivedVideo_Config", "ArchivedVideo_SrvDetails", "Modules_Logs", "Modules_Notifications", "User_ArchivedVideo", "user_master", "User_Video_Chat" })
                Exec("delete from " + table);
            if (Directory.Exists(ArchiveFolder))
                Directory.Delete(ArchiveFolder, true);
            Directory.CreateDirectory(ArchiveFolder);
        }

        public static List<object[]> Rows(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // Values bind by position, the first to @p0 and the next to @p1, so the SQL must
                // name its parameters that way.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                var rows = new List<object[]>();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                return rows;
            }
        }

        /// <summary>
        /// Exec goes through Rows and drops the result, so a statement that returns rows still
        /// works as a plain command.
        /// </summary>
        public static void Exec(string sql, params object[] values) => Rows(sql, values);

        public static bool HasLog(string function, string description) =>
            Rows("select Id from Modules_Logs where FunctionName = @p0 and Description = @p1", function, description).Count > 0;

        public static void Config(int delay = 1000, bool autoSwitch = false, int minutes = 5, string file = "", string path = "")
        {
            // Datecreated is written as twelve digits, two for each part from year down to second.
            Exec("insert into ArchivedVideo_Config (Datecreated, ArchivedVideoPath, ArchivedVideoFile, srv_minutesToNotifyMaintenance, srv_MsTimeDelay, srv_autoSwitch) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                DateTime.Now.ToString("yyMMddHHmmss"), path, file, minutes, delay, autoSwitch);
        }

        public static void Server(string name, string status, DateTime processed, int priority)
        {
            // srv_dateProcessed is written as seventeen digits down to milliseconds, so a test can
            // set when a server last worked, while srv_dateCreated is a fixed value.
            Exec("insert into ArchivedVideo_SrvDetails (srv_name, srv_status, srv_dateCreated, srv_dateProcessed, priority) values (@p0, @p1, @p2, @p3, @p4)",
                name, status, "20260101000000000", processed.ToString("yyyyMMddHHmmssfff"), priority);
        }

        public static string Status(string name) =>
            (string)Rows("select srv_status from ArchivedVideo_SrvDetails where srv_name = @p0", name)[0][0];

        public static void Chat(int userId, string sessionId, string flag, DateTime created)
        {
            Exec("insert into User_Video_Chat (UserID, SessionID, VideoChatFlag, DateCreated, isDownloaded, isExpired) values (@p0, @p1, @p2, @p3, 0, 0)",
                userId, sessionId, flag, created.ToString("yyMMddHHmmss"));
        }

        /// <summary>One archive on the OpenTok stand-in: its record and, when recorded, its .mp4.</summary>
        public static void Archive(string id, string sessionId, string name, string status, long createdAt, bool recorded)
        {
            // The record holds the fields that ListArchives deserializes, with duration and
            // partnerId fixed. The .mp4 is what gives the archive a Size and a Url.
            File.WriteAllText(Path.Combine(ArchiveFolder, id + ".json"),
                "{\"id\":\"" + id + "\",\"sessionId\":\"" + sessionId + "\",\"name\":\"" + name + "\",\"status\":\"" + status
                + "\",\"createdAt\":" + createdAt + ",\"duration\":42,\"partnerId\":10000001,\"reason\":\"\"}");
            if (recorded)
                File.WriteAllText(Path.Combine(ArchiveFolder, id + ".mp4"), "recording " + id);
        }
    }

    /// <summary>The service with its start and stop in reach; ticks are called directly, not by the timer.</summary>
    class Service : ixriRio_ArchivedVideo
    {
        public Service()
        {
            // With WorkProcess unhooked, elapsed intervals no longer run a tick, so tests call it
            // themselves.
            Timer.Elapsed -= WorkProcess;
        }

        /// <summary>
        /// The base class keeps its timer in a private field named timer, which is read here by
        /// reflection, so renaming that field breaks this property.
        /// </summary>
        public Timer Timer => (Timer)typeof(ixriRio_ArchivedVideo).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        public void Start() => OnStart(new string[0]);
        public void Stop() => OnStop();

        protected override void Dispose(bool disposing)
        {
            Timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
