/*
 * Decides whether this copy of the archived-video service should do its work, when several copies
 * share one ArchivedVideo_SrvDetails table of names, statuses, last-run times and priorities.
 * checkSrvMaintenanceAndProcess writes a heartbeat for this copy through updateService and reads
 * every row through getArchivedVideoServicesDetails. It returns true if this copy's row is ON or
 * if this copy takes over from a copy that stopped updating, depending on priority and the
 * autoswitch setting. Service rows live in the conString database; log rows and notifications go
 * to the Logsconnection database through InsertLogs and pushBOModuleNotification. Each database
 * helper opens and closes its own connection and reports failure through its return value (false,
 * null, "False" or "error") rather than by throwing, so callers test those values.
 */
using DBModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace SaveArchivedVideo
{
    /// <summary>
    /// Its only fields are read from app.config when an instance is created. A missing
    /// connection-string entry makes ConnectionStrings[...] return null, so the .ConnectionString
    /// read throws during construction.
    /// </summary>
    class Functions
    {
        #region "Configuration"
        string LogError = ConfigurationManager.AppSettings["LogError"];
        /// <summary>
        /// Only the text TRUE, in any letter case, adds the extra "DBConnection Opened/Closed" log
        /// rows in the database helpers; any other value leaves them out.
        /// </summary>
        string LogTrace = ConfigurationManager.AppSettings["LogTrace"];
        string LogActivity = ConfigurationManager.AppSettings["LogActivity"];
        /// <summary>
        /// Identity of this copy: compared trimmed and lower-cased against srv_name in
        /// checkSrvMaintenanceAndProcess, used as the WHERE key in updateService, and written as
        /// ApplicationName on every log row.
        /// </summary>
        string srvName = ConfigurationManager.AppSettings["srvName"];
        /// <summary>
        /// Connection for reading and updating ArchivedVideo_SrvDetails.
        /// </summary>
        string conString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
        /// <summary>
        /// Second database, for Modules_Logs and Modules_Notifications, so logging and notifying
        /// can fail on their own without touching the service table.
        /// </summary>
        string Logsconnection = ConfigurationManager.ConnectionStrings["LogsConnection"].ConnectionString;
        #endregion

        #region "Generic Functions"
        /// <summary>
        /// Writes one Modules_Logs row through a fresh connection on each call, so it can be called
        /// from any helper, including inside their catch blocks. Returns true on success and false
        /// on failure.
        /// </summary>
        public bool InsertLogs(string Function, string Text)
        {
            SqlConnection conn = null;
            try
            {
                DateTime DateLog = DateTime.Now;
                // Two-digit year and no milliseconds, giving 12 characters. The service table uses
                // the 17-character yyyyMMddHHmmssfff instead, so the two kinds of timestamp cannot
                // be compared as text.
                string Date = DateLog.ToString("yyMMddHHmmss");

                string SourceServerApp = srvName;

                conn = new SqlConnection(Logsconnection);

                string CMDString = "Insert into Modules_Logs(ApplicationName,FunctionName,Description,Date) Values(@ApplicationName,@FunctionName,@Description,@DateLog)";

                SqlCommand command = new SqlCommand(CMDString, conn);

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }

                conn.Open();

                command.CommandText = CMDString;
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@ApplicationName", SourceServerApp);
                command.Parameters.AddWithValue("@FunctionName", Function);
                command.Parameters.AddWithValue("@Description", Text);
                command.Parameters.AddWithValue("@DateLog", Date);

                command.ExecuteNonQuery();
                conn.Close();

                return true;

            }
            catch (Exception ex)
            {
                // A failing log write is reported through the error logger; since both write to
                // the same table, a dead log database yields only a false return,
                // never an exception.
                InsertErrorLogs("Error Log", ex);
                return false;
            }
            finally
            {
                if (conn != null)
                {
                    // Close on an already closed SqlConnection has no effect, so this second close
                    // only matters on the exception path.
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Same insert as InsertLogs, but it stores only exception.Message, without type or stack
        /// trace. It swallows its own failures without logging them, which ends the InsertLogs to
        /// InsertErrorLogs chain after one step.
        /// </summary>
        public bool InsertErrorLogs(string FunctionName, Exception exception)
        {
            SqlConnection conn = null;
            try
            {
                DateTime DateLog = DateTime.Now;
                string Date = DateLog.ToString("yyMMddHHmmss");

                string SourceServerApp = srvName;

                conn = new SqlConnection(Logsconnection);

                string CMDString = "Insert into Modules_Logs(ApplicationName,FunctionName,Description,Date) Values(@ApplicationName,@FunctionName,@Description,@DateLog)";

                SqlCommand command = new SqlCommand(CMDString, conn);

                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }

                conn.Open();

                command.CommandText = CMDString;
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@ApplicationName", SourceServerApp);
                command.Parameters.AddWithValue("@FunctionName", FunctionName);
                command.Parameters.AddWithValue("@Description", exception.Message);
                command.Parameters.AddWithValue("@DateLog", Date);

                command.ExecuteNonQuery();
                conn.Close();

                return true;
            }
            catch (Exception e)
            {
                // Any failure ends here with false and no further logging.
                return false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region "Check Srv status before running the process"
        /// <summary>
        /// Returns true when this copy should do its work in this pass: either its own row is ON,
        /// or it has just taken over from a stale copy. Each call also refreshes this copy's
        /// srv_dateProcessed, which is what lets other copies see it as alive.
        /// </summary>
        public bool checkSrvMaintenanceAndProcess()
        {
            bool isServiceOn = false;
            try
            {
                DataContext db = new DataContext();
                // Only the first configuration row is used. If the table is empty this is null,
                // and the first read of srv_autoSwitch inside the loop throws, so the catch
                // returns whatever isServiceOn held by then.
                ArchivedVideo_Config oArchivedVideo_Config = db.MArchivedVideo_Config.FirstOrDefault();
                InsertLogs("checkSrvMaintenanceAndProcess","START service name = "+srvName);
                //Update Service Datetime
                string resDateProcessed = updateService("srv_dateProcessed", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                // The heartbeat is written before the list is read, so this copy's own row
                // normally looks fresh below. Its yyyyMMddHHmmssfff text must match the ParseExact
                // in getArchivedVideoServicesDetails. A result of "False" means no row had
                // srv_name equal to srvName.
                if (resDateProcessed.Trim().ToLower().Equals("error") || resDateProcessed.Trim().ToLower().Equals("false"))
                {
                    InsertLogs("ERROR", "Couldnt update dateProcessed for " + srvName);
                }


                // Get all services
                List<WindowsServiceDescription> lstServicesDetails = getArchivedVideoServicesDetails();
                // getArchivedVideoServicesDetails returns null on any read or parse error and an
                // empty list for an empty table. Both skip the loop, so the method returns false.
                if (lstServicesDetails != null && lstServicesDetails.Count != 0)
                {
                    foreach (WindowsServiceDescription sRV in lstServicesDetails)
                    {
                        // Both sides are trimmed and lower-cased, so " SrvA" and "srva" name the
                        // same copy. Only this copy's own row can turn isServiceOn on through its
                        // status.
                        if (sRV.srv_name.Trim().ToLower().Equals(srvName.Trim().ToLower()))
                        {
                            // Reads the status loaded before any switch in this pass, so a takeover
                            // from a copy listed earlier keeps its result.
                            isServiceOn = isServiceOn || doContinueProcess(sRV.srv_status);
                        }
                        // Runs for every row, this copy's own included. With autoSwitch on, a
                        // stale row that is still ON may be replaced by this copy; with it off,
                        // stale rows only raise notifications.
                        if (oArchivedVideo_Config.srv_autoSwitch)
                        {
                            //Send Notification if service has not been running for x minutes - AutoSwitch On
                            if (sRV.srv_dateProcessed.AddMinutes(oArchivedVideo_Config.srv_minutesToNotifyMaintenance) <= DateTime.Now && sRV.srv_status.Trim().ToUpper().Equals("ON"))
                            {
                                // A row is stale when srv_dateProcessed plus
                                // srv_minutesToNotifyMaintenance is at or before now. With 5
                                // minutes, a heartbeat at 10:00 is stale from 10:05 on. A row
                                // whose date column was empty reads as DateTime.MinValue and is
                                // always stale.
                                Predicate<WindowsServiceDescription> matchSrvName = (s) => s.srv_name.Trim().ToLower().Equals(srvName.Trim().ToLower());
                                // The same trimmed lower-case match as the status check above.
                                WindowsServiceDescription currentService = lstServicesDetails.Find(matchSrvName);
                                // Stays empty unless updateService runs. Only a result equal to
                                // "true" in any case leads to the notification block below, so
                                // "False" and "error" produce only the log line.
                                string upStatus = "";
                                if (currentService != null)
                                {
                                    // Current service priority = 1
                                    if (currentService.priority == 1) {
                                        // Priority 1 takes over at once, without checking any
                                        // other copy. The logged list is the snapshot read before
                                        // any switch in this pass.
                                        InsertLogs("checkSrvMaintenanceAndProcess", "Contact ArchivedVideo SERVICES STATUS BEFORE SWITCH " + serializeToJSON(lstServicesDetails));
                                        // Passing the stale row's name selects the two-statement
                                        // form of updateService: this copy's status becomes ON and
                                        // the stale copy's becomes OFF.
                                        upStatus = updateService("srv_status", "ON", sRV.srv_name);
                                        if (upStatus.Trim().ToLower().Equals("error") || upStatus.Trim().ToLower().Equals("false"))
                                        {
                                            InsertLogs("ERROR", "Couldnt update STATUS for " + srvName + " and Down Sevice : " + sRV.srv_name);
                                        }
                                        // Set even when the update returned "False" or "error", so
                                        // this copy runs in this pass even though the table may
                                        // not show it as ON.
                                        isServiceOn = true;
                                    }
                                    else if (currentService.priority == 0)
                                    {
                                        // Priority 0 is also what getArchivedVideoServicesDetails
                                        // gives for a NULL priority column, so such a copy never
                                        // takes over.
                                        InsertLogs("Error", "ERROR Invalid Priority 0 for current service srvname = " + srvName);
                                    }
                                    else
                                    {
                                        // Check if services with lower priority have not been running for at least X Minutes then turn on current service
                                        bool serviceIsDown = false;
                                        Predicate<WindowsServiceDescription> matchserviceWithlowerPriority = null;
                                        WindowsServiceDescription serviceWithlowerPriority = null;
                                        // Checks levels 1 to p-1 in order, and any lower-priority
                                        // copy found fresh ends the loop with no takeover.
                                        // serviceIsDown ends true only when at least one lower
                                        // level exists and every one found is stale. Example with
                                        // this copy at priority 3: priority 1 stale and 2 fresh
                                        // gives false, and both stale gives true.
                                        for (int i = 1; i < currentService.priority; i++)
                                        {
                                            // The lambda captures i, but Find runs in the same
                                            // iteration, so it sees the current value. Find
                                            // returns the first row with that priority, so with
                                            // duplicate priorities later rows are not checked.
                                            matchserviceWithlowerPriority = (s) => s.priority == i;
                                            serviceWithlowerPriority = lstServicesDetails.Find(matchserviceWithlowerPriority);
                                            if (serviceWithlowerPriority != null)
                                            {
                                                if (serviceWithlowerPriority.srv_dateProcessed.AddMinutes(oArchivedVideo_Config.srv_minutesToNotifyMaintenance) <= DateTime.Now)
                                                {
                                                    serviceIsDown = true;// this service is down also
                                                }
                                                else
                                                {
                                                    serviceIsDown = false; // service i is running - stop the loop - stop the service
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Logged for each missing level. serviceIsDown is
                                                // not changed here, so the outcome depends only on
                                                // the levels that do exist; if none exist it stays
                                                // false.
                                                InsertLogs("checkSrvMaintenanceAndProcess","WARNING Invalid Priority Sequence - No services with priority between 1 and " + (currentService.priority - 1) + " were found and current service priority is not 1 - Current service will be turned ON " + sRV);
                                            }
                                        }
                                        if (serviceIsDown)
                                        {
                                            // Same two-row update as the priority 1 path. The row
                                            // set OFF is the stale row being examined (sRV), not
                                            // the lower-priority rows checked in the loop.
                                            upStatus = updateService("srv_status", "ON", sRV.srv_name);
                                            if (upStatus.Trim().ToLower().Equals("error") || upStatus.Trim().ToLower().Equals("false"))
                                            {
                                                InsertLogs("ERROR", "Couldnt update STATUS for " + srvName + " and Down Service : " + sRV.srv_name);
                                            }
                                            isServiceOn = true;
                                        }
                                    }
                                    // Get all services
                                    if (upStatus.Trim().ToLower().Equals("true"))
                                    {
                                        // Re-read only for the log, to set against the BEFORE
                                        // snapshot. The loop keeps going over the old list, so
                                        // later rows still carry their status from before the
                                        // switch.
                                        List<WindowsServiceDescription> lstServicesDetailsNew = getArchivedVideoServicesDetails();
                                        InsertLogs("ArchivedVideo SERVICES STATUS AFTER SWITCH", lstServicesDetailsNew == null ? @"GetArchivedVideoServicesDetailsReturned NULL" : serializeToJSON(lstServicesDetailsNew));

                                        // Send Notification
                                        Modules_Notifications oModules_Notifications = new Modules_Notifications();
                                        oModules_Notifications.subject = "Service " + srvName + " Maintenance";
                                        // Uses TimeSpan components, not totals: a row 26 h 5 min
                                        // old reads "1 Days 2 Hours 5 minutes". The AutoSwitch
                                        // text is always ON here, because this block only runs
                                        // with autoSwitch set.
                                        oModules_Notifications.body = @"AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF")
                                                                                                    + " : Service " + sRV.srv_name
                                                                                                    + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes + " minutes."
                                                                                                    + " Service " + srvName + " is turned ON instead at priority : " + currentService.priority;
                                        // Same 17-digit yyyyMMddHHmmssfff text the service table
                                        // uses.
                                        oModules_Notifications.date = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                        oModules_Notifications.module_name = "ArchivedVideo";
                                        oModules_Notifications.priority = 1;
                                        string returnInsertNotification = pushBOModuleNotification(oModules_Notifications);
                                        // pushBOModuleNotification returns "True", "False" or
                                        // "error"; lower-casing handles the capital letter that
                                        // bool.ToString produces.
                                        if (returnInsertNotification.ToLower().Trim().Equals("false") || returnInsertNotification.ToLower().Equals("error"))
                                        {
                                            InsertLogs("ERROR", "NOT NOTIFIED => AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF")
                                                                                                    + " : Service " + sRV.srv_name
                                                                                                    + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes + " minutes."
                                                                                                    + " Service " + srvName + " is turned ON instead at priority : " + currentService.priority);
                                        }
                                        else
                                        {
                                            // Successful notifications are also logged under the
                                            // function name "ERROR" and differ only by the
                                            // NOTIFIED / NOT NOTIFIED prefix, so a log search by
                                            // function name returns both.
                                            InsertLogs("ERROR", "NOTIFIED => AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF")
                                                                                                    + " : Service " + sRV.srv_name
                                                                                                    + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes + " minutes."
                                                                                                    + " Service " + srvName + " is turned ON instead at priority : " + currentService.priority);

                                        }
                                    }
                                }
                                else
                                {
                                    // Reached only when the list has no row for srvName; nothing
                                    // is switched for this stale row.
                                    InsertLogs("ERROR", "Couldnt find current service with srvname = " + srvName);
                                }
                            }
                        } // Send Notification if service has not been running for x minutes - AutoSwitch Off
                        else
                        {
                            // Without autoSwitch, every stale row is reported whatever its status,
                            // OFF rows included, and no status is changed. Nothing refreshes those
                            // rows here, so the same notification is sent on every call until that
                            // row's srv_dateProcessed is updated.
                            if (sRV.srv_dateProcessed.AddMinutes(oArchivedVideo_Config.srv_minutesToNotifyMaintenance) <= DateTime.Now)
                            {
                                Modules_Notifications oModules_Notifications = new Modules_Notifications();
                                oModules_Notifications.subject = "Service Maintenance";
                                // Reports the stale row's own status, unlike the autoSwitch
                                // message, which names the copy that took over.
                                oModules_Notifications.body = @"AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF")
                                                                                                + " : Service " + sRV.srv_name 
                                                                                                + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes+" minutes."
                                                                                                + " Service " + sRV.srv_name + " status is currently "+sRV.srv_status;
                                oModules_Notifications.date = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                                oModules_Notifications.module_name = "ArchivedVideo";
                                oModules_Notifications.priority = 1;
                                string returnInsertNotification = pushBOModuleNotification(oModules_Notifications);
                                if (returnInsertNotification.ToLower().Trim().Equals("false") || returnInsertNotification.ToLower().Equals("error"))
                                {
                                    InsertLogs("ERROR", "NOT NOTIFIED => AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF") 
                                                                                                    + " : Service " + sRV.srv_name 
                                                                                                    + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes+" minutes."
                                                                                                    + " Service " + sRV.srv_name + " status is currently "+sRV.srv_status);
                                }
                                else
                                {
                                    InsertLogs("ERROR", "NOTIFIED => AutoSwitch Mode " + (oArchivedVideo_Config.srv_autoSwitch ? "ON" : "OFF")
                                                                                                     + " : Service " + sRV.srv_name
                                                                                                    + " not running since " + (DateTime.Now - sRV.srv_dateProcessed).Days + " Days " + (DateTime.Now - sRV.srv_dateProcessed).Hours + " Hours " + (DateTime.Now - sRV.srv_dateProcessed).Minutes + " minutes."
                                                                                                    + " Service " + sRV.srv_name + " status is currently " + sRV.srv_status);
                                }
                            }
                        }
                    }
                }
                else
                {
                    InsertLogs("ERROR", "Process will not run : services list nullOrEmpty");
                }
                InsertLogs("END", "Is Service On = " + isServiceOn);
                return isServiceOn;

            }
            catch (Exception ex)
            {
                // Returns the value built so far rather than false, so if this copy's own row read
                // ON before the exception, it still runs.
                InsertLogs("ERROR", "Is Service On = " + isServiceOn + " - Exception message : " + ex.Message);
                return isServiceOn;
            }
        }
        /// <summary>
        /// Inserts one Modules_Notifications row in the logs database, marked as a pop-up and
        /// unread, and reads the new id back through OUTPUT inserted.id. Returns "True" for an id
        /// of at least 1, "False" otherwise, and "error" on any exception.
        /// </summary>
        public string pushBOModuleNotification(Modules_Notifications notification)
        {
            SqlCommand command = null;
            SqlConnection connection = null;
            try
            {
                InsertLogs("pushBOModuleNotification", "START notification : " + serializeToJSON(notification));
                connection = new SqlConnection(Logsconnection);
                command = new SqlCommand();
                string commandString = "insert into Modules_Notifications (module_name, subject,body,priority,date,isNotificationPopUp,isRead) " +
                                            " output inserted.id values (@module_name, @subject,@body,@priority,@date,@isNotificationPopUp,@isRead) ";
                command.Connection = connection;

                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
                // With trace on, the "Opened" row is written just before Open, so it appears even
                // if Open then fails.
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("pushBOModuleNotification", "DBConnection Opened");
                    connection.Open();
                }
                else
                {
                    connection.Open();
                }

                command.CommandText = commandString;

                command.Parameters.Clear();
                command.Parameters.AddWithValue("@module_name", notification.module_name);
                command.Parameters.AddWithValue("@subject", notification.subject);
                command.Parameters.AddWithValue("@body", notification.body);
                command.Parameters.AddWithValue("@priority", notification.priority);
                command.Parameters.AddWithValue("@date", notification.date);
                command.Parameters.AddWithValue("@isNotificationPopUp", true);
                command.Parameters.AddWithValue("@isRead", false);

                // ExecuteScalar returns the first column of the first row, here the OUTPUT id. The
                // unboxing cast needs the value to be an int; any other type throws and ends in
                // "error".
                int generatedId = (int)command.ExecuteScalar();
                connection.Close();
                string pushSuccess = (generatedId >= 1).ToString();
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("pushBOModuleNotification", "DBConnection Closed");
                }
                InsertLogs("pushBOModuleNotification", "END Notification Added :  "+ pushSuccess+", GeneratedID : "+generatedId);
                return pushSuccess;
            }
            catch (Exception ex)
            {
                InsertLogs("pushBOModuleNotification", "ERROR Exception message : " + ex.Message);
                return "error";
            }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        /// <summary>
        /// Writes one column of this copy's ArchivedVideo_SrvDetails row. When downSrvName is
        /// given, it also sets that row's srv_status to OFF in the same command. Returns "True" if
        /// at least one row was reported affected, "False" if none, and "error" on exception.
        /// </summary>
        private string updateService(string field, string value, string downSrvName = "")
        {
            SqlCommand command = null;
            SqlConnection connection = null;
            try
            {
                InsertLogs("updateService", "START Parameters : field = " + field + ", value = " + value + ", srvName = "+srvName);
                connection = new SqlConnection(conString);
                command = new SqlCommand();
                command.Connection = connection;
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("updateService", "DBConnection Opened");
                    connection.Open();
                }
                else
                {
                    connection.Open();
                }
                // The default empty string selects the single-row form; any non-empty name turns
                // the call into a takeover.
                if (downSrvName.Equals(""))
                {
                    // Column names cannot be SQL parameters, so field is spliced into the text
                    // while value and the names are bound. The shown callers pass only
                    // srv_dateProcessed and srv_status.
                    string commandString = @"update ArchivedVideo_SrvDetails set " + field + " =@value where srv_name=@srvName";
                    command.CommandText = commandString;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@value", value);
                    command.Parameters.AddWithValue("@srvName", srvName);
                }
                else
                {
                    // Two UPDATE statements sent as one batch: the first sets this copy's column
                    // and the second sets the down copy to OFF. Both takeover callers pass
                    // srv_status and ON, so the batch swaps which copy the table shows as active.
                    string commandString = @"update ArchivedVideo_SrvDetails set " + field + @" =@value where srv_name=@srvName
                              update ArchivedVideo_SrvDetails set srv_status =@OFF where srv_name=@downSrvName ";
                    command.CommandText = commandString;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@value", value);
                    command.Parameters.AddWithValue("@OFF", "OFF");
                    command.Parameters.AddWithValue("@srvName", srvName);
                    command.Parameters.AddWithValue("@downSrvName", downSrvName);
                }

                int rowsAffected = command.ExecuteNonQuery();
                connection.Close();
                // bool.ToString gives "True" or "False"; callers lower-case the result before
                // comparing.
                string success = (rowsAffected >= 1).ToString();
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("updateService", "DBConnection Closed");
                }
                InsertLogs("updateService", "END Update Status : " + success);
                return success;
            }
            catch (Exception ex)
            {
                InsertLogs("updateService", "ERROR Exception message : " + ex.Message);
                return "error";
            }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }

        }
        /// <summary>
        /// Reads every row of ArchivedVideo_SrvDetails into WindowsServiceDescription objects.
        /// Returns an empty list for an empty table and null on any exception, so a single
        /// unparsable value hides every copy from checkSrvMaintenanceAndProcess.
        /// </summary>
        private List<WindowsServiceDescription> getArchivedVideoServicesDetails()
        {
            List<WindowsServiceDescription> allservicesDetails = null;
            WindowsServiceDescription serviceDetails = null;
            SqlCommand command = null;
            SqlConnection connection = null;
            SqlDataReader reader = null;
            try
            {
                InsertLogs("getArchivedVideoServicesDetails" , "START No Parameters are available");
                connection = new SqlConnection(conString);
                command = new SqlCommand();
                allservicesDetails = new List<WindowsServiceDescription>();
                string commandString = "select * from ArchivedVideo_SrvDetails ";
                command.Connection = connection;
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("getArchivedVideoServicesDetails", "DBConnection Opened");
                    connection.Open();
                }
                else
                {
                    connection.Open();
                }
                command.CommandText = commandString;
                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        serviceDetails = new WindowsServiceDescription();
                        // A missing value arrives as DBNull, not null; id, srv_TreatedBy and priority
                        // handle DBNull, and the other columns depend on ToString of DBNull being
                        // empty.
                        serviceDetails.id = reader["id"] == DBNull.Value ? 0 : int.Parse(reader["id"].ToString());
                        // Dates are stored as 17-digit yyyyMMddHHmmssfff text, the format
                        // updateService writes. Empty text gives DateTime.MinValue; any other
                        // layout throws FormatException, which sends the whole read to the catch.
                        serviceDetails.srv_dateCreated = reader["srv_dateCreated"] == null ? DateTime.MinValue : reader["srv_dateCreated"].ToString().Equals("") ? DateTime.MinValue : DateTime.ParseExact(reader["srv_dateCreated"].ToString(), "yyyyMMddHHmmssfff", null);
                        serviceDetails.srv_dateProcessed = reader["srv_dateProcessed"] == null ? DateTime.MinValue : reader["srv_dateProcessed"].ToString().Equals("") ? DateTime.MinValue : DateTime.ParseExact(reader["srv_dateProcessed"].ToString(), "yyyyMMddHHmmssfff", null);
                        serviceDetails.srv_name = reader["srv_name"] == null ? "" : reader["srv_name"].ToString();
                        serviceDetails.srv_status = reader["srv_status"] == null ? "" : reader["srv_status"].ToString();
                        // int.Parse of the column's text works for integer values; text that is
                        // not an integer throws and ends the read in the catch.
                        serviceDetails.srv_TreatedBy = reader["srv_TreatedBy"] == DBNull.Value ? 0 : int.Parse(reader["srv_TreatedBy"].ToString());
                        serviceDetails.priority = reader["priority"] == DBNull.Value ? 0 : int.Parse(reader["priority"].ToString());
                        allservicesDetails.Add(serviceDetails);
                    }
                }
                connection.Close();
                if (LogTrace.ToUpper() == "TRUE")
                {
                    InsertLogs("getArchivedVideoServicesDetails", "DBConnection Closed");
                }
                InsertLogs("getArchivedVideoServicesDetails", "END Returned services : " + serializeToJSON(allservicesDetails));
                return allservicesDetails;
            }
            catch (Exception ex)
            {
                InsertLogs("getArchivedVideoServicesDetails", "ERROR Exception message : " + ex.Message);
                // null, not an empty list, signals failure; the caller treats both the same way.
                return null;
            }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        /// <summary>
        /// A status counts as ON only when it equals ON after trimming and ignoring case, so " on "
        /// counts, while "ONLINE" and empty text do not.
        /// </summary>
        private bool doContinueProcess(string status)
        {
            return status.Trim().ToUpper().Equals("ON");
        }
        /// <summary>
        /// Uses default Json.NET settings; the result is only used as log and notification text.
        /// </summary>
        private string serializeToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        #endregion
    }

}
