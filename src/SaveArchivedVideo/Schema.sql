-- The service's database: the seven tables that Functions and DataContext read and write.
CREATE TABLE [dbo].[ArchivedVideo_Config] (
    [ID] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Datecreated] nvarchar(50) NULL,
    [ArchivedVideoPath] nvarchar(500) NULL,
    [ArchivedVideoFile] nvarchar(500) NULL,
    [srv_minutesToNotifyMaintenance] int NOT NULL DEFAULT 0,
    [srv_MsTimeDelay] int NOT NULL DEFAULT 0,
    [srv_autoSwitch] bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE [dbo].[ArchivedVideo_SrvDetails] (
    [id] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [srv_name] nvarchar(100) NOT NULL,
    [srv_status] nvarchar(10) NOT NULL,
    [srv_dateCreated] nvarchar(17) NULL,
    [srv_dateProcessed] nvarchar(17) NULL,
    [srv_TreatedBy] int NULL,
    [priority] int NOT NULL DEFAULT 1
)
GO
CREATE TABLE [dbo].[Modules_Logs] (
    [Id] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ApplicationName] nvarchar(100) NULL,
    [FunctionName] nvarchar(200) NULL,
    [Description] nvarchar(max) NULL,
    [Date] nvarchar(12) NULL
)
GO
CREATE TABLE [dbo].[Modules_Notifications] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [module_name] nvarchar(100) NULL,
    [subject] nvarchar(200) NULL,
    [body] nvarchar(max) NULL,
    [priority] int NOT NULL DEFAULT 0,
    [date] nvarchar(17) NULL,
    [isNotificationPopUp] bit NOT NULL DEFAULT 0,
    [isRead] bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE [dbo].[User_ArchivedVideo] (
    [Id] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ArchiveId] nvarchar(100) NULL,
    [Name] nvarchar(300) NULL,
    [SessionId] nvarchar(200) NULL,
    [Status] nvarchar(50) NULL,
    [CreatedAt] nvarchar(50) NULL,
    [Duration] nvarchar(50) NULL,
    [PartnerId] nvarchar(50) NULL,
    [Reason] nvarchar(200) NULL,
    [Size] nvarchar(50) NULL,
    [Url] nvarchar(1000) NULL
)
GO
CREATE TABLE [dbo].[user_master] (
    [ID] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserID] int NOT NULL,
    [ParentID] int NOT NULL DEFAULT 0,
    [MBuserID] nvarchar(50) NULL,
    [RimNo] nvarchar(50) NULL,
    [IBusername] nvarchar(100) NULL,
    [MBusername] nvarchar(100) NULL,
    [isMBuser] tinyint NOT NULL DEFAULT 0,
    [Fname] nvarchar(100) NULL,
    [Mname] nvarchar(100) NULL,
    [Lname] nvarchar(100) NULL,
    [Title] nvarchar(50) NULL,
    [MobileNo] nvarchar(50) NULL,
    [Email] nvarchar(200) NULL,
    [DeviceID] nvarchar(200) NULL,
    [Token] nvarchar(500) NULL,
    [Model] nvarchar(100) NULL,
    [LocalModel] nvarchar(100) NULL,
    [SysName] nvarchar(100) NULL,
    [SysVersion] nvarchar(50) NULL,
    [Status] nvarchar(50) NULL,
    [PIN] nvarchar(200) NULL,
    [WrongPin] tinyint NOT NULL DEFAULT 0,
    [ActivationCode] nvarchar(50) NULL,
    [DateAC] nvarchar(50) NULL,
    [WrongAC] tinyint NOT NULL DEFAULT 0,
    [UnlockCode] nvarchar(50) NULL,
    [DateUC] nvarchar(50) NULL,
    [WrongUC] tinyint NOT NULL DEFAULT 0,
    [WrongHeader] tinyint NOT NULL DEFAULT 0,
    [Serial] nvarchar(100) NULL,
    [QRstamp] nvarchar(100) NULL,
    [QRkey] nvarchar(200) NULL,
    [QRdata] nvarchar(max) NULL,
    [MaxQRusage] smallint NOT NULL DEFAULT 0,
    [QRusage] smallint NOT NULL DEFAULT 0,
    [MaxSubAcc] smallint NOT NULL DEFAULT 0,
    [DateEnrollment] nvarchar(50) NULL,
    [DateLastLogin] nvarchar(50) NULL,
    [isLatinText] tinyint NOT NULL DEFAULT 0,
    [IsExpress] bit NULL,
    [Branch] nvarchar(100) NULL,
    [BusinessOwner] nvarchar(200) NULL,
    [MerchantOffer] bit NULL,
    [AllowFingerPrint] bit NULL,
    [PatternSettings] tinyint NOT NULL DEFAULT 0,
    [Picture] varbinary(max) NULL,
    [VideoChatFlag] nvarchar(50) NULL
)
GO
CREATE TABLE [dbo].[User_Video_Chat] (
    [ID] decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserID] decimal(18,0) NOT NULL,
    [BOUserID] decimal(18,0) NOT NULL DEFAULT 0,
    [SessionID] nvarchar(200) NULL,
    [Token] nvarchar(1000) NULL,
    [Status] nvarchar(50) NULL,
    [DateTreated] nvarchar(12) NULL,
    [DateCreated] nvarchar(12) NULL,
    [isNotificationPopUp] bit NOT NULL DEFAULT 0,
    [VideoChatFlag] nvarchar(50) NULL,
    [isDownloaded] bit NOT NULL DEFAULT 0,
    [isArchiving] bit NOT NULL DEFAULT 0,
    [isExpired] bit NULL DEFAULT 0
)
GO
