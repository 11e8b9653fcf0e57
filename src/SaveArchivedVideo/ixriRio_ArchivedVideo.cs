/*
 * Windows service that, on each timer tick, fetches the list of OpenTok archives and downloads the
 * recordings of pending video chats to a local folder, recording each one in User_ArchivedVideo.
 * The constructor connects the timer to WorkProcess, while OnStart and OnStop enable and disable
 * it. WorkProcess reads the first ArchivedVideo_Config row to set the next interval, then calls
 * Save when function.checkSrvMaintenanceAndProcess returns true. Save opens its own DataContext,
 * lists archives once, and matches each chat that is neither downloaded nor expired by session id.
 * A chat with no usable archive is marked expired once its creation day is more than 72 hours
 * behind today.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Net;
using OpenTokSDK;
using System.Configuration;
using System.IO;
using System.Web.Configuration;
using DBModel;
using System.Collections.Generic;
using System.Globalization;
namespace SaveArchivedVideo
{
    public partial class ixriRio_ArchivedVideo : ServiceBase
    {
        #region Declarations

        /// <summary>
        /// AutoReset stays at its default, so WorkProcess disables the timer itself at the start of
        /// each tick.
        /// </summary>
        private System.Timers.Timer timer;
        // Set by OnStop so a tick still running then does not turn the timer back on.
        private bool stopped;
        /// <summary>
        /// Provides the log and error-log calls and the maintenance check used in WorkProcess.
        /// </summary>
        private Functions function = new Functions();
        /// <summary>
        /// Built while the object is constructed, before the constructor body's try runs; a
        /// non-numeric opentok_key throws FormatException at that point.
        /// </summary>
        public OpenTok opentok = new OpenTok(Convert.ToInt32(WebConfigurationManager.AppSettings["opentok_key"]), WebConfigurationManager.AppSettings["opentok_secret"]);
        /// <summary>
        /// Page size for the single ListArchives call at offset 0, so Save never sees archives past
        /// this count.
        /// </summary>
        public const int archivesPerPage = 100000;
        /// <summary>
        /// Interval of the first tick only; WorkProcess replaces it on every tick afterwards.
        /// </summary>
        private int timerInterval = Convert.ToInt32(WebConfigurationManager.AppSettings["Timer"]);

        /// <summary>
        /// WorkProcess compares this with TRUE ignoring case to decide whether to write an extra
        /// trace entry.
        /// </summary>
        private string LogTrace = ConfigurationManager.AppSettings["LogTrace"];
        int srv_TimerDelay = Convert.ToInt16(ConfigurationManager.AppSettings["srv_TimerDelay"]);
        /// <summary>
        /// Tick counter seeded from the timerTick setting; it also becomes the retry interval in ms
        /// when the configuration is missing.
        /// </summary>
        int timerTick = Convert.ToInt16(ConfigurationManager.AppSettings["timerTick"]);
        #endregion Declarations
        /// <summary>
        /// An interval of 0 or less makes the Timer constructor throw; the exception is logged and
        /// timer stays null.
        /// </summary>
        public ixriRio_ArchivedVideo()
        {
            // Sets ServiceName to ArchivedVideoService.
            InitializeComponent();

            try
            {
                timer = new System.Timers.Timer(timerInterval);
                this.timer.Elapsed += new ElapsedEventHandler(WorkProcess);
            }
            catch (Exception E)
            {
                function.InsertErrorLogs("Error Log Archived Services", E);
            }
        }
        protected override void OnStart(string[] args)
        {

            try
            {

                // Cleared before enabling, so the first tick's closing re-enable is not
                // suppressed.
                stopped = false;
                timer.Enabled = true;
                function.InsertLogs("ArchivedVideo", "Archived Video Service Started");
            }
            catch (Exception E)
            {
                function.InsertErrorLogs("Error Log Archived Services", E);
                // A failed start leaves the timer off, so no ticks run.
                timer.Enabled = false;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Set before disabling, so a tick already running leaves the timer off when it
                // finishes.
                stopped = true;
                timer.Enabled = false;
                function.InsertLogs("ArchivedVideo", "Archived Video Service Stoped");
            }
            catch (Exception E)
            {
                function.InsertErrorLogs("Error Log Archived Services", E);
                timer.Enabled = false;
            }
        }
        /// <summary>
        /// The timer is turned off while a tick runs so ticks never overlap, and every path turns
        /// it back on unless the service has been stopped meanwhile.
        /// </summary>
        public void WorkProcess(object sender, EventArgs e)
        {

            try
            {
                timer.Enabled = false;
                // A fresh context per tick, used here only to read the configuration; Save opens
                // its own.
                DataContext data = new DataContext();
                timerTick++;
                function.InsertLogs("PROCESS", "IN CURRENT TICK = " + timerTick);
                // Checked before the configuration is read, and logged on exit even when the
                // configuration is missing.
                bool isProcessON = function.checkSrvMaintenanceAndProcess();

                // Null when the table is empty, which the check below handles.
                ArchivedVideo_Config config = data.MArchivedVideo_Config.FirstOrDefault();
                // A zero delay is handled the same way as an empty table.
                if (config == null || config.srv_MsTimeDelay == 0)
                {
                    // Example: with timerTick set to 5000, successive failed ticks wait 5001 ms,
                    // 5002 ms and so on.
                    timer.Interval = timerTick;                                                               // Increment to get time and attemps until get Conf
                    function.InsertLogs("ERROR", "Couldnt get ArchivedVideo configuration-Didnt Run The Service " + " NEXT TICK = " + (timerTick + 1) + " IN " + (timer.Interval) + " ms");
                    // The assignment after the if/else sets the same value again.
                    timer.Enabled = !stopped;
                }
                else
                {
                    // The timer restarts only after Save returns, so this is the gap between the
                    // end of one tick and the start of the next, not a fixed period.
                    timer.Interval = config.srv_MsTimeDelay; 

                    // When the check is false, only the interval is updated and no archives are
                    // touched.
                    if (isProcessON)
                    {
                        // Both branches call Save; TRUE only adds a trace entry first.
                        if (LogTrace.ToUpper() == "TRUE")
                        {
                            function.InsertLogs("ArchivedVideo ", "GenerateArchivedVideos");

                            Save();
                            
                        }
                        else
                        {

                            Save();
                        }


                    }
                }

                function.InsertLogs("PROCESS", "OUT isProcessON = " + isProcessON + " NEXT TICK = " + (timerTick + 1) + " IN " + (timer.Interval) + " ms");
                timer.Enabled = !stopped;
            }
            catch (Exception E)
            {
                // The timer restarts with the Interval last set before the failure.
                timer.Enabled = !stopped;
                function.InsertErrorLogs("Error Log ArchivedVideo Process", E);
            }
        }
        public void Save()
        {
            try
            {
                function.InsertLogs("ArchivedVideo", "Save Archived Video Function");

                // A separate context; the chat rows loaded below are tracked by it, so the
                // SaveChanges calls write their changed flags.
                DataContext data = new DataContext();
                // First() throws on an empty table, and the outer catch logs it; WorkProcess calls
                // Save only after finding a row.
                ArchivedVideo_Config config = data.MArchivedVideo_Config.First();
                User_ArchivedVideo archivedVideo = new User_ArchivedVideo();
                string name = "";
                // ServicePointManager is process-wide, so TLS 1.2 applies to the listing call and
                // to every download below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                int countRetry = 0;

                // One listing per call to Save; every lookup below searches this in-memory list.
                ArchiveList opentokarchive = opentok.ListArchives(0, archivesPerPage);
                function.InsertLogs("ArchivedVideo", "OtpenTok return " + opentokarchive.Count + " Archived Videos");

                // ToList loads all pending chats first, so the SaveChanges calls in the loop run
                // with no query still open.
                List<User_Video_Chat> allVideoChat = data.MUser_Video_Chat.Where(o => o.isDownloaded == false && o.isExpired == false).ToList();
                if (allVideoChat.Count > 0)
                {
                    function.InsertLogs("ArchivedVideo", "Saving " + allVideoChat.Count + " Videos.");

                }

                // An exception for one chat ends the loop, and the remaining chats wait for the
                // next tick.
                try
                {
                    foreach (var VideoChat in allVideoChat)
                    {

                        // Reset for each chat; each pass of the while loop searches the same
                        // listing.
                        countRetry = 0;
                        // Each pass ends with a break after saving, skipping or expiring, or
                        // counts a miss and repeats, up to 10 passes.
                        while (true)
                        {


                        // When a session has several archives, only the first one in the listing
                        // is used.
                        var item = opentokarchive.Where(o => o.SessionId.ToString() == VideoChat.SessionID).FirstOrDefault();

                        // An archive with no Url counts as a miss, the same as no match.
                        if ((item != null) && (item.Url != null))
                        {
                            // Any other status breaks without saving and without counting a miss,
                            // so the chat stays pending for a later tick.
                            if(item.Status.ToString().ToUpper() == "AVAILABLE")
                            {


                        


                            archivedVideo.CreatedAt = item.CreatedAt.ToString();
                            archivedVideo.Duration = item.Duration.ToString();
                            archivedVideo.ArchiveId = item.Id.ToString();


                                // Compares the chat's decimal UserID with the int UserID in
                                // user_master.
                                var userMaster = data.MUserMaster.Where(o => o.UserID == VideoChat.UserID).FirstOrDefault();
                            // Without a user_master row the name keeps only the chat flag.
                            archivedVideo.Name = userMaster?.Fname + " " + userMaster?.Lname + " " + VideoChat.VideoChatFlag;
                            name = item.Name.ToString();


                            // Spaces are dropped from the file name and the Url.
                            name = name.Replace(" ", string.Empty);

                            archivedVideo.PartnerId = item.PartnerId.ToString();

                            archivedVideo.SessionId = item.SessionId.ToString();


                            archivedVideo.Size = item.Size.ToString();

                            archivedVideo.Status = item.Status.ToString();
                            archivedVideo.Reason = item.Reason.ToString();

                            // ArchivedVideoFile is the local folder; a backslash and the file name
                            // are added to it.
                            string fileName = config.ArchivedVideoFile;

                            function.InsertLogs("ArchivedVideo", "Saving Video " + name);

                            WebClient webClient = new WebClient();
                            double unixDate = item.CreatedAt;
                            TimeSpan time = TimeSpan.FromMilliseconds(unixDate);
                            // CreatedAt is milliseconds since 1970-01-01; for example, 86400000
                            // gives day two of 1970 at 00:00:00.
                            DateTime dt = new DateTime(1970, 1, 1) + time;
                            // Example: archive name "Chat 1" with CreatedAt 86400000 gives
                            // folder\Chat119700102 000000.mp4, including the space from the
                            // format.
                            fileName = fileName + @"\" + name + dt.ToString("yyyyMMdd HHmmss") + ".mp4";

                            function.InsertLogs("SaveArchivedVideo", "Name " + item.Name.ToString());
                            // These flags reach the database only through the SaveChanges after a
                            // successful download; if the download throws, the loop ends and they
                            // are never saved.
                            VideoChat.isDownloaded = true;
                            VideoChat.isArchiving = false;

                            FileInfo file = new FileInfo(fileName);
                            // Creates the folder and any missing parent folders; it does nothing
                            // when the folder already exists.
                            file.Directory.Create();


                            // No separator is added, so ArchivedVideoPath must end with whatever
                            // separator the URL needs.
                            archivedVideo.Url = config.ArchivedVideoPath + name + dt.ToString("yyyyMMdd HHmmss") + ".mp4";

                            // Blocks until the file is fully written, and overwrites any existing
                            // file with the same name.
                            using (webClient) webClient.DownloadFile(new Uri(item.Url), fileName);


                            function.InsertLogs("ArchivedVideo", "Video Saved " + archivedVideo.Url);


                            data.MUser_ArchivedVideo.Add(archivedVideo);
                            // A single SaveChanges commits the new archive row together with the
                            // chat's changed flags.
                            data.SaveChanges();



                        }
                            break;
                        }
                        else
                        {
                            countRetry = countRetry + 1;
                            // The first nine misses go round again; the tenth falls through to the
                            // expiry check.
                            if (countRetry < 10)
                            {
                                continue;
                            }

                            function.InsertLogs("ArchivedVideo", "Set isExpired= 1 for VideoID" + VideoChat.ID + " Videos.");
                            // Any text that is not exactly twelve digits in yyMMddHHmmss form
                            // throws FormatException, which ends the loop for this tick.
                            DateTime date = DateTime.ParseExact(VideoChat.DateCreated, "yyMMddHHmmss", CultureInfo.InvariantCulture);
                            // Both sides are cut to midnight, so only calendar days count: three
                            // days apart is exactly 72 hours and stays pending, while four days
                            // apart (96 hours) expires.
                            TimeSpan difference = DateTime.Now.Date - date.Date;
                            if (difference.TotalHours > 72)
                            {
                                VideoChat.isArchiving = false;
                                VideoChat.isExpired = true;
                                // Saved only when the chat expires; otherwise it is left unchanged
                                // and picked up again on the next tick.
                                data.SaveChanges();
                            }

                            break;

                        }

                        }


                    }
                }
                catch (Exception E)
                {
                    // Logged under the same message as the outer catch, so a loop failure and a
                    // setup failure produce the same log text.
                    function.InsertErrorLogs("Error Log Save Archived Video", E);

                }

            }
            catch (Exception E)
            {
                function.InsertErrorLogs("Error Log Save Archived Video", E);
            }

        }
    }
}
