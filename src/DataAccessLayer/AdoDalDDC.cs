/*
 * Creates the program's SQL Server tables and their indexes, one table at a time, through a single
 * SqlCommand bound to the inherited connection and transaction. Each block puts a table name into
 * a T-SQL batch that first checks the catalog and then creates the table. A second run therefore
 * finds every object already there and changes nothing. The exception is the Dropbox
 * sensitive-data table, which may be dropped when empty or have one column widened. The batch
 * texts for the three Dropbox tables are also appended to text files under C:\ErrorLogs, but only
 * when that folder already exists.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.IO;

namespace DataAccessLayer
{
    /// <summary>
    /// Schema setup for one database, built on AbstractAdoDal, which supplies the connection, the
    /// transaction and the ExecuteDbObjects hook overridden here.
    /// </summary>
    public class AdoDalDDC : AbstractAdoDal
    {
        /// <summary>
        /// Hands the DatabaseInfo straight to the base class; this class adds no state of its own.
        /// </summary>
        public AdoDalDDC(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
        }

        /// <summary>
        /// Override of the base hook; here it only creates tables, so any further object types
        /// would be added beside the ExecuteTables call.
        /// </summary>
        protected override void ExecuteDbObjects()
        {
            ExecuteTables();
        }


        /// <summary>
        /// Runs every table batch in a fixed order, and each ExecuteNonQuery must finish before the
        /// next CommandText is set. Because the command carries the transaction, an exception from
        /// any batch leaves the method at once and the later tables are not attempted.
        /// </summary>
        private void ExecuteTables()
        {
            string _sql = "";
            // One command is reused for every batch. Its initial empty text is never run, because
            // CommandText is replaced before each ExecuteNonQuery.
            SqlCommand _cmd = new SqlCommand(_sql, connection, transaction);

            // tblPatternInfo
            string table = "tblPatternInfo";
            // Gives a per-table index name; for "tblPatternInfo" it is
            // "ClustIndex-tblPatternInfo-Name". The sys.indexes check below matches on this name
            // alone, so each table needs a distinct one.
            string indexName = "ClustIndex-" + table + "-Name";

            // The sysobjects lookup matches the name only for owner uid 1, and the table is
            // created only when no match exists. The primary key on Id is declared NONCLUSTERED so
            // that the clustered slot is free for the Name index. IGNORE_DUP_KEY = ON makes an
            // insert with a duplicate Id be discarded with a warning instead of failing. The index
            // part is nested: it first tests that the index name is absent, then that the table
            // exists, so no index is attempted on a missing table.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[Name] [nvarchar](1024) NULL, 
[Description] [nvarchar](4000) NULL, 
[Type] [nvarchar](50) NULL, 
[SearchType] [nvarchar](50) NULL, 
[SearchContent] [nvarchar](max) NULL, 
[RiskLevel] [int] NULL, 
[ReservedInt1] [int] NULL, 
[ReservedStr1] [nvarchar](4000) NULL, 
[ReservedStr2] [nvarchar](4000) NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY NONCLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = '" + indexName + @"') 
BEGIN 
IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + table + @"') 
BEGIN 
CREATE CLUSTERED INDEX [" + indexName + "] ON [dbo].[" + table + @"] 
( 
[Name] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
END 
END 
";
            // Sends the whole IF/CREATE batch as one statement; the T-SQL conditions, not this C#
            // code, decide what is actually created.
            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            //TagInfo

            table = "tblTagInfo";
            indexName = "ClustIndex-" + table + "-Name";

            // Same create-then-index pattern as the pattern table. Patterns is nvarchar(max), so
            // it has no length limit, while Name stays at 1024 characters.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[Name] [nvarchar](1024) NULL, 
[Description] [nvarchar](4000) NULL, 
[Type] [nvarchar](50) NULL, 
[Patterns] [nvarchar](max) NULL, 
[ReservedInt1] [int] NULL, 
[ReservedStr1] [nvarchar](4000) NULL, 
[ReservedStr2] [nvarchar](4000) NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY NONCLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = '" + indexName + @"') 
BEGIN 
IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + table + @"') 
BEGIN 
CREATE CLUSTERED INDEX [" + indexName + "] ON [dbo].[" + table + @"] 
( 
[Name] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
END 
END 
";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();
            
            //Template Info
            table = "tblTemplateInfo";
            indexName = "ClustIndex-" + table + "-Name";

            // Same pattern again; AssociatedTags is the only column that differs from the tag
            // table.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[Name] [nvarchar](1024) NULL, 
[Description] [nvarchar](4000) NULL, 
[Type] [nvarchar](50) NULL, 
[AssociatedTags] [nvarchar](max) NULL, 
[ReservedInt1] [int] NULL, 
[ReservedStr1] [nvarchar](4000) NULL, 
[ReservedStr2] [nvarchar](4000) NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY NONCLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = '" + indexName + @"') 
BEGIN 
IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + table + @"') 
BEGIN 
CREATE CLUSTERED INDEX [" + indexName + "] ON [dbo].[" + table + @"] 
( 
[Name] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
END 
END 
";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            //Profile Info
            table = "tblProfileInfo";
            indexName = "ClustIndex-" + table + "-Name";

            // Creates the profile table that ProfileDal reads. ProfileData is an xml column; the
            // scan and status columns are nullable tinyint/datetime so a new row needs only a
            // Name. The clustered index is again on Name.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[Name] [nvarchar](1024) NULL, 
[ProfileData] [xml] NULL, 
[DistributionServer] [nvarchar](1024) NULL, 
[ScheduleInfo] [nvarchar](1024) NULL, 
[Checksum] [bigint] NULL, 
[ClassifyNow] [tinyint] NULL, 
[LastScanStartTime] [datetime] NULL, 
[LastScanEndTime] [datetime] NULL, 
[LastScanStatus] [tinyint] NULL, 
[AgentLastActiveTime] [datetime] NULL, 
[LastScanError] [nvarchar](4000) NULL, 
[StopScan] [tinyint] NULL, 
[ReservedInt1] [int] NULL, 
[ReservedInt2] [int] NULL, 
[ReservedStr1] [nvarchar](4000) NULL, 
[ReservedStr2] [nvarchar](4000) NULL, 
[ReservedDate1] [datetime] NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY NONCLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = '" + indexName + @"') 
BEGIN 
IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + table + @"') 
BEGIN 
CREATE CLUSTERED INDEX [" + indexName + "] ON [dbo].[" + table + @"] 
( 
[Name] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
END 
END 
";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            //FSRM Status
            table = "tblFsrmStatus";
            // This table and tblVersionInfo skip the Name index, so their primary key on Id is the
            // clustered index itself. No rows are inserted here, so the table starts empty.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[Status] [tinyint] NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY CLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            // Version Info
            table = "tblVersionInfo";
            // Version table created with the same check, with a clustered key on Id and no extra
            // indexes.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[VersionInfo] [nvarchar](4000) NULL, 
[ReservedInt1] [int] NULL, 
[ReservedStr1] [nvarchar](4000) NULL, 
CONSTRAINT [PK_" + table + @"] PRIMARY KEY CLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            // ExchangeAlert

            table = "tblExchangeAlertInfoTable";

            // Created under an explicit [dbo] prefix. The leading underscore in _When, _From, _To
            // and _Action is part of the column names that callers must use.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [dbo].[" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
 [_When][datetime] NULL,     [EmailBody]  [nvarchar](max) NULL,      [Subject]  [nvarchar](2048) NULL,    [Status]  int NULL,    [Message] [nvarchar](max) NULL,    [_From]  [nvarchar](1024) NULL,     [_To]  [nvarchar](max) NULL,    [AlertType] [nvarchar](512) NULL, 
 [_Action]  [nvarchar](1024) NULL,     [ReservedStr1] nvarchar(2048) NULL ,   [ReservedStr2] nvarchar(max) NULL ,   [ReservedInt1] int NULL ,   [ReservedInt2] int NULL ,   [ReservedDateTime] datetime NULL , CONSTRAINT [PK_" + table + @"] PRIMARY KEY CLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
END 

";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            // FileAccessRef
            table = "FileAccessRef";
            // The existence test here uses OBJECT_ID with type 'U', so only a user table of that
            // name counts. The key is the 400-character ClassificationId, clustered, and
            // IGNORE_DUP_KEY silently drops a repeat ClassificationId on insert.
            _sql = " IF NOT EXISTS (SELECT * FROM sys.objects "
+ "WHERE object_id = OBJECT_ID(N'[dbo].[" + table + "]') "
+ " AND type in (N'U')) "
+ " BEGIN CREATE TABLE [dbo].["+table+"] "
+ "([ClassificationId] [nvarchar](400) NOT NULL, "
+ " [LastAccessedTime] [datetime] NULL, "
+ " [Reserved1] [nvarchar](1024) NULL, "
+ " [Reserved2] [nvarchar](1024) NULL, "
+ "  CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED "
+ "([ClassificationId] ASC) "
+ "  WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON)"
+ "    ON [PRIMARY]) ON [PRIMARY] END \r\n\r\n";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();


            // ProfileRef
            table = "ProfileRef";
            // The existence test is a name lookup in sys.tables. Rows are keyed by
            // ClassificationId and carry an optional ProfileId.
            _sql = "IF NOT EXISTS (Select Name from sys.tables where Name = N'" + table + "') "
            +" Begin CREATE TABLE [dbo].["+table+"] "
            +" ([ClassificationId] NVARCHAR (400) "
            +" NOT NULL, "
            + " [ProfileId] INT NULL, "
            + " [Reserved1] NVARCHAR (1024) NULL, "
            + " [Reserved2] NVARCHAR (1024) NULL "
            + "CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED "
            + "( [ClassificationId] ASC ) WITH "
            + "  (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) "
            + "  ON [PRIMARY]) ON [PRIMARY] End";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            // DropBox Sensitive Data Table
            table = "tblDropboxSensitiveData";
           // The first of three steps combined into one batch, and their order matters. An
           // existing but empty table is dropped here so that the create step at the end rebuilds
           // it with the current columns and all six indexes. A table that holds rows survives
           // this step untouched.
           _sql = "IF Exists(select * from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'" + table + "') BEGIN " +
               " IF NOT EXISTS( SELECT * FROM [" + table + "] ) BEGIN Drop table [" + table + "] END\r\n END\r\n";


            // The second step runs only when the table still exists, which means it has data. If
            // ReservedInt2 is not already bigint it is widened in place; this keeps the rows and
            // brings the column in line with the bigint type used in the create step.
            _sql = _sql + "IF Exists(select * from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'" + table + "') BEGIN " +
               " IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = N'" + table +
               "' AND COLUMN_NAME = 'ReservedInt2' AND DATA_TYPE = 'bigint' ) BEGIN ALTER TABLE [" + table +
               "] ALTER COLUMN [ReservedInt2] bigint NULL END\r\n\r\n END\r\n\r\n";

           // The third step creates the table only when it is absent at this point, that is, when
           // it never existed or was just dropped as empty. Its nonclustered indexes are created
           // in the same BEGIN block, so they exist exactly when the table was created by this
           // batch.
           _sql = _sql + @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [dbo].[" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
 [_When][datetime] NULL,     [ServerName]  [nvarchar](256) NULL,      [ClassificationType]  [nvarchar](max) NULL,    [PropertyValue]  [nvarchar](2048) NULL,    [DataOwner] [nvarchar](256) NULL,    [InsertionTime]  [datetime] NULL,     [Confidence]  [nvarchar](50) NULL,    [ProfileId] [int] NULL, 
 [LastAccessTime]  [datetime] NULL,     [FileName]  [nvarchar](256) NULL,    [FolderName]  [nvarchar](450) NULL,    [FilePath]  [nvarchar](450) NULL,    [FileNameId] [int] NULL, 
 [SiteCollectionURL]  [nvarchar](256) NULL,    [WebURL] nvarchar(450) NULL ,   [ObjectType] nvarchar(256) NULL ,   [ReservedStr1] nvarchar(max) NULL ,   [ReservedStr2] nvarchar(max) NULL ,   [ReservedInt1] int NULL ,   [ReservedInt2] bigint NULL ,   [ReservedDateTime] datetime NULL , CONSTRAINT [PK_" + table + @"] PRIMARY KEY CLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_FileNameId ON tblDropboxSensitiveData ([FileNameId]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_SiteCollection ON tblDropboxSensitiveData ([SiteCollectionURL]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_WebURL ON tblDropboxSensitiveData ([WebURL]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_FileName ON tblDropboxSensitiveData ([FileName]) INCLUDE(FilePath) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_FilePath ON tblDropboxSensitiveData ([FilePath]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxSensitiveData_FolderPath ON tblDropboxSensitiveData ([FolderName]) 
END 

";

            // Runs the three-step batch as one command; a failure in any step surfaces here as an
            // exception and stops the remaining tables.
            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();
            // The folder is never created here. When C:\ErrorLogs is missing nothing is written,
            // and when it exists the full batch text is appended on every run, so the file keeps
            // growing.
            string logFilePath = "C:\\ErrorLogs";
            if (Directory.Exists(logFilePath))
            {
                logFilePath += "\\DllActivityLogsDropBoxSensitive.txt";
                string strLogMessage = "-------------------------------Error------------------------\n";
                strLogMessage += _sql;
                strLogMessage += "\n-----------------------------Error-----------------------------\n\n";
                System.IO.File.AppendAllText(logFilePath, strLogMessage);
            }

            // DropBox Error Info Table 
            table = "tblDropboxErrorInfo";
            // Same create pattern with a clustered key on Id. The four nonclustered indexes are
            // created inside the same BEGIN block, so they are built only together with a new
            // table.
            _sql = @"IF NOT EXISTS( SELECT [id] FROM dbo.sysobjects WHERE name = N'" + table + @"' AND uid = 1 ) 
BEGIN 
CREATE TABLE [" + table + @"] ([Id] [int] IDENTITY(1,1) NOT NULL, 
[ProfileId] [int] NULL, 
[ServerName]  [nvarchar](256) NULL,     [ClassifierType] [nvarchar](50) NULL, 
[AgentServer] [nvarchar](256) NULL, 
 [FileName]  [nvarchar](256) NULL,    [FolderName]  [nvarchar](450) NULL,    [FilePath]  [nvarchar](450) NULL,    [FileNameId] [int] NULL, 
[SiteCollectionURL]  [nvarchar](256) NULL,   [WebURL]  [nvarchar](450) NULL,   [ListName]  [nvarchar](256) NULL,   [ObjectType]  [nvarchar](256) NULL,   [ErrorMessage] [nvarchar](4000) NULL, 
[ErrorTime] [datetime] NULL, 
[Criticality] [nvarchar](50) NULL, 
[ReservedInt1] [int] NULL, 
[ReservedInt2] [int] NULL, 
[ReservedStr1] [nvarchar](2048) NULL, 
[ReservedStr2] [nvarchar](max) NULL, 
[ReservedDateTime] datetime NULL , CONSTRAINT [PK_" + table + @"] PRIMARY KEY CLUSTERED 
( 
[Id] ASC 
) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
) 
CREATE NONCLUSTERED INDEX IX_tblDropboxErrorInfo_FileNamemId ON tblDropboxErrorInfo ([FileNameId])CREATE NONCLUSTERED INDEX IX_tblDropboxErrorInfo_SiteCollection ON tblDropboxErrorInfo ([SiteCollectionURL]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxErrorInfo_WebURL ON tblDropboxErrorInfo ([WebURL]) 
CREATE NONCLUSTERED INDEX IX_tblDropboxErrorInfo_FileName ON tblDropboxErrorInfo ([FileName]) INCLUDE(FilePath)END 

";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();
            // Appends this batch's text to a separate file, again only when the folder already
            // exists.
            logFilePath = "C:\\ErrorLogs";
            if (Directory.Exists(logFilePath))
            {
                logFilePath += "\\DllActivityLogsDropBoxErrInfo.txt";
                string strLogMessage = "-------------------------------Error------------------------\n";
                strLogMessage += _sql;
                strLogMessage += "\n-----------------------------Error-----------------------------\n\n";
                System.IO.File.AppendAllText(logFilePath, strLogMessage);
            }
            // DropBox Server Details
            table = "DropboxServerDetails";
            // Keyed by the server name itself. Unlike the other tables, IGNORE_DUP_KEY = OFF here,
            // so inserting a server name that is already stored raises an error instead of being
            // skipped.
            _sql = " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'" + table + "') "
           + "  begin "
          + "CREATE TABLE [dbo].[" + table + "]( "
          + "  [DropboxServer] [nvarchar](1024) NOT NULL, "
          + " CONSTRAINT [PK_" + table + "] PRIMARY KEY CLUSTERED ( [DropboxServer] ASC ) WITH "
           + "  (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, "
            + "ALLOW_PAGE_LOCKS = ON)   ON [PRIMARY]) ON [PRIMARY] End";

            _cmd.CommandText = _sql;
            _cmd.ExecuteNonQuery();

            // Last logging step. Writing happens after the batch has run, so a batch that throws
            // is never written to this file.
            logFilePath = "C:\\ErrorLogs";
            if (Directory.Exists(logFilePath))
            {
                logFilePath += "\\DllActivityLogsDropboxServerDetails.txt";
                string strLogMessage = "-------------------------------Error------------------------\n";
                strLogMessage += _sql;
                strLogMessage += "\n-----------------------------Error-----------------------------\n\n";
                System.IO.File.AppendAllText(logFilePath, strLogMessage);
            }
        }
    }
}
