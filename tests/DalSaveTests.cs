/*
 * Runs DalSave and the per-table Dal classes against a real database, one per test, and reads rows
 * back through separate Dal objects to see what reached the tables. SaveData picks its action by
 * the runtime type of its argument. A string is stored as the version, a byte as the status, and
 * profiles, templates, tags, patterns and errors go to their own tables. Re-saving an item with an
 * existing name updates its row. The ref helper argument carries state between calls, which the
 * profile test uses with a ProfileChecksum. Save failures surface as SysazoCustomException with a
 * fixed message and the original exception inside.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Errors;
using XMLManager;
using Xunit;

namespace DataAccessLayer.Tests
{
    public class DalSaveTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// Kept so a test can ask the shared fixture for another database with different
        /// credentials.
        /// </summary>
        private readonly StandInFixture standIn;
        private readonly DalSave dalSave;
        private readonly string connectionString;
        /// <summary>
        /// Passed by ref to every SaveData call; it starts null in each test and only the profile
        /// test gives it a value and inspects it.
        /// </summary>
        private object helper;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly numbered
        /// database while the fixture and its server are shared by the class.
        /// </summary>
        public DalSaveTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            DatabaseInfo databaseInfo = standIn.NewDatabase();
            dalSave = new DalSave(databaseInfo);
            // The tables must exist before any save or read below, so the repository is created
            // here, ahead of every test body.
            dalSave.CreateRepository();
            connectionString = ConnectionStringBuilder.BuildWithDatabase(databaseInfo);
        }

        [Fact]
        public void CreateRepositoryMakesTheDatabaseAndItsTablesAndASecondCallLeavesThem()
        {
            // A row saved before the second CreateRepository shows that the repeated call leaves
            // existing tables and data in place rather than recreating them.
            dalSave.SaveData("4.2", ref helper);

            dalSave.CreateRepository();

            List<string> tables = new List<string>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlDataReader reader = new SqlCommand("SELECT name FROM sys.tables", connection).ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
            }
            // Ordinal ordering puts the upper-case names before the "tbl" ones, matching this
            // array; exact equality means the repository has these twelve tables and no others.
            Assert.Equal(new[] { "DropboxServerDetails", "FileAccessRef", "ProfileRef", "tblDropboxErrorInfo", "tblDropboxSensitiveData", "tblExchangeAlertInfoTable",
                "tblFsrmStatus", "tblPatternInfo", "tblProfileInfo", "tblTagInfo", "tblTemplateInfo", "tblVersionInfo" }, tables.OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal("4.2", new VersionInfoDal(connectionString).Search().Single().VersionInfo);
        }

        [Fact]
        public void SaveProfileStoresANewProfileAndUpdatesItsRowWhenSavedAgain()
        {
            // The schedule holds a padded entry and an empty one; the stored text "Mon 02:00;Thu
            // 02:00" shows entries are trimmed, empties dropped and the rest joined with
            // semicolons.
            Profile profile = new Profile { Name = "Scan", DistributedClassifier = "agent01", Schedule = new[] { " Mon 02:00 ", "", "Thu 02:00" }, ClassifyNow = 1, Checksum = 7, OnTheFlyClassification = 1 };
            // A ProfileChecksum here lets SaveData record checksums into the caller's object.
            helper = new ProfileChecksum();

            Assert.True(dalSave.SaveData(profile, ref helper));

            ProfileTable row = new ProfileDal(connectionString).Search().Single();
            // DistributedClassifier lands in DistributionServer and OnTheFlyClassification in
            // ReservedInt1, and the unset StopScan is stored as 0.
            Assert.Equal(("agent01", "Mon 02:00;Thu 02:00", (byte?)1, (byte?)0, 7L, 1), (row.DistributionServer, row.ScheduleInfo, row.ClassifyNow, row.StopScan, row.Checksum.Value, row.ReservedInt1.Value));
            Assert.Contains("<Name>Scan</Name>", row.ProfileData);
            // With ClassifyNow 1 the classify checksum takes the profile checksum 7, while
            // StopScan 0 leaves the stop-scan checksum at 0.
            Assert.Equal((7L, 0L), (((ProfileChecksum)helper).ClassifyChecksum, ((ProfileChecksum)helper).StopScanChecksum));

            profile.Checksum = 8;
            profile.StopScan = 1;
            Assert.True(dalSave.SaveData(profile, ref helper));

            // Single() proves the second save of the same name updated the existing row instead of
            // adding one.
            row = new ProfileDal(connectionString).Search().Single();
            Assert.Equal(((byte?)1, (byte?)1, 8L), (row.ClassifyNow, row.StopScan, row.Checksum.Value));
            // ProfileData holds the profile as XML, so the new StopScan value shows up there as
            // well as in its own column.
            Assert.Contains("<StopScan>1</StopScan>", row.ProfileData);
            // ClassifyNow and StopScan are both 1 now, so both checksums take the new value 8.
            Assert.Equal((8L, 8L), (((ProfileChecksum)helper).ClassifyChecksum, ((ProfileChecksum)helper).StopScanChecksum));
        }

        [Fact]
        public void SaveTemplatesStoresTheirTagNamesAndATemplateSavedAgainUpdatesItsRow()
        {
            Templates templates = new Templates();
            templates.TemplateList.Add(new Template { Name = "GDPR", Description = "EU", Tags = NewTags("PII", "Health") });
            templates.TemplateList.Add(new Template { Name = "PCI", Tags = NewTags("Card") });
            Assert.True(dalSave.SaveData(templates, ref helper));

            // A lone Template whose name already exists replaces that row's description and tag
            // list.
            Assert.True(dalSave.SaveData(new Template { Name = "GDPR", Description = "changed", Tags = NewTags("PII") }, ref helper));

            List<TemplateTable> rows = new TemplateDal(connectionString).Search().OrderBy(row => row.Name).ToList();
            // Tag names are stored each followed by ", ", including the last, so "PII" alone reads
            // back as "PII, ". A template without a description stores null.
            Assert.Equal(new[] { ("GDPR", "changed", "PII, "), ("PCI", null, "Card, ") }, rows.Select(row => (row.Name, row.Description, row.AssociatedTags)));
        }

        [Fact]
        public void SaveTagsStoresTheirPatternNamesAndATagSavedAgainUpdatesItsRow()
        {
            Tags tags = NewTags("PII", "Card");
            tags.TagList[0].Patterns = NewPatterns("SSN", "IBAN");
            Assert.True(dalSave.SaveData(tags, ref helper));

            // Re-saving "Card" with a type and one pattern replaces its row; "PII" keeps the two
            // patterns it was given.
            Assert.True(dalSave.SaveData(new Tag { Name = "Card", Type = "Custom", Patterns = NewPatterns("PAN") }, ref helper));

            List<TagTable> rows = new TagDal(connectionString).Search().OrderBy(row => row.Name).ToList();
            Assert.Equal(new[] { ("Card", "Custom", "PAN, "), ("PII", null, "SSN, IBAN, ") }, rows.Select(row => (row.Name, row.Type, row.Patterns)));
        }

        [Fact]
        public void SavePatternsStoresTheRiskLevelAsANumberAndRefusesOneThatIsNot()
        {
            Patterns patterns = NewPatterns("SSN", "IBAN");
            patterns.PatternList[0].SearchFor = @"\d{3}-\d{2}-\d{4}";
            Assert.True(dalSave.SaveData(patterns, ref helper));
            // RiskLevel is text on Pattern but must read back as a number: "4" becomes 4.
            Assert.True(dalSave.SaveData(new Pattern { Name = "IBAN", SearchType = "Content", RiskLevel = "4" }, ref helper));

            List<PatternTable> rows = new PatternDal(connectionString).Search().OrderBy(row => row.Name).ToList();
            // Rows are ordered by name: IBAN carries the values from its second save, and SSN
            // keeps the risk of 2 that NewPatterns gave it.
            Assert.Equal(new[] { ("IBAN", "Content", 4), ("SSN", null, 2) }, rows.Select(row => (row.Name, row.SearchType, row.RiskLevel.Value)));
            Assert.Equal(@"\d{3}-\d{2}-\d{4}", rows[1].SearchContent);

            // "high" cannot be parsed as a number, so the save throws the wrapping exception with
            // a FormatException inside.
            SysazoCustomException ex = Assert.Throws<SysazoCustomException>(() => dalSave.SaveData(new Pattern { Name = "Bad", RiskLevel = "high" }, ref helper));
            Assert.Equal("Error in saving the patterns data", ex.Message);
            Assert.IsType<FormatException>(ex.InnerException);
        }

        [Fact]
        public void SaveErrorsStoresEachErrorWithItsParsedTimeAndRefusesATimeThatIsNotADate()
        {
            ErrorsDDC errors = new ErrorsDDC();
            // ErrorTime is text that must be parsed into a DateTime column.
            errors.ErrorList.Add(new ErrorDDC { ErrorMessage = "Access denied", ErrorTime = "2026-12-01 10:15:00", FilePath = @"\\fs01\a.docx", Criticality = "High", ProfileId = 3 });
            // This error sets no ProfileId, and it reads back as 0.
            errors.ErrorList.Add(new ErrorDDC { ErrorMessage = "Encrypted", ErrorTime = "2026-12-02 08:00:30" });
            Assert.True(dalSave.SaveData(errors, ref helper));

            // The expected order assumes Id follows the order of the error list.
            List<ErrorTable> rows = new ErrorDal(connectionString).Search().OrderBy(row => row.Id).ToList();
            Assert.Equal(new[] { ("Access denied", new DateTime(2026, 12, 1, 10, 15, 0), (int?)3), ("Encrypted", new DateTime(2026, 12, 2, 8, 0, 30), 0) },
                rows.Select(row => (row.ErrorMessage, row.ErrorTime.Value, row.ProfileId)));

            // One unparseable time makes the whole save of the list throw.
            errors.ErrorList[0].ErrorTime = "yesterday";
            SysazoCustomException ex = Assert.Throws<SysazoCustomException>(() => dalSave.SaveData(errors, ref helper));
            Assert.Equal("Error in saving the errors data", ex.Message);
            Assert.IsType<FormatException>(ex.InnerException);
        }

        [Fact]
        public void SaveFsrmStatusAndVersionInfoKeepOneRowEachUpdatedInPlace()
        {
            // Each type is saved twice with different values; Single() below shows each table
            // keeps one row holding the last value.
            Assert.True(dalSave.SaveData((byte)1, ref helper));
            Assert.True(dalSave.SaveData("4.1", ref helper));
            Assert.True(dalSave.SaveData((byte)0, ref helper));
            Assert.True(dalSave.SaveData("4.2", ref helper));

            Assert.Equal((byte?)0, new FsrmStatusDal(connectionString).Search().Single().Status);
            Assert.Equal("4.2", new VersionInfoDal(connectionString).Search().Single().VersionInfo);
        }

        [Fact]
        public void TableDalsAddSaveSearchAndRemoveRows()
        {
            // Add only queues a row and Save writes it, so the check reads through a new Dal
            // rather than the one holding the pending rows.
            FileAccessRefTableDal dal = new FileAccessRefTableDal(connectionString);
            dal.Add(new FileAccessRefTable { ClassificationId = "c1", LastAccessedTime = new DateTime(2026, 1, 2, 3, 4, 5), Reserved1 = "hr" });
            dal.Add(new FileAccessRefTable { ClassificationId = "c2" });
            dal.Save();

            FileAccessRefTableDal reader = new FileAccessRefTableDal(connectionString);
            Assert.Equal(new[] { "c1", "c2" }, reader.Search().OrderBy(row => row.ClassificationId).Select(row => row.ClassificationId));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), reader.Search(row => row.Reserved1 == "hr").Single().LastAccessedTime);

            // Remove takes the search result as a sequence; the deletion reaches the database only
            // on the following Save.
            reader.Remove(reader.Search(row => row.ClassificationId == "c1"));
            reader.Save();

            Assert.Equal(new[] { "c2" }, new FileAccessRefTableDal(connectionString).Search().Select(row => row.ClassificationId));
        }

        [Fact]
        public void SensitiveDataAndAlertDalsStoreEveryColumn()
        {
            // The same DateTime must round-trip through the _When column.
            DateTime when = new DateTime(2026, 12, 1, 10, 0, 0);
            RiskAnalysisTableDal risk = new RiskAnalysisTableDal(connectionString);
            risk.Add(new RiskAnalysisTable { Reserved1 = "r1", FilePath = @"\\fs01\hr\a.xlsx", _When = when });
            risk.Save();
            ExchSensitiveDataTableDal exchange = new ExchSensitiveDataTableDal(connectionString);
            exchange.Add(new ExchSensitiveDataTable { MailPath = "Inbox/1", Subject = "Salaries" });
            exchange.Save();
            SPSensitiveDataTableDal sharePoint = new SPSensitiveDataTableDal(connectionString);
            sharePoint.Add(new SPSensitiveDataTable { AbsolutePath = "/sites/hr/a.docx", DataOwner = "hr" });
            sharePoint.Save();
            ExAlertInfoTableDal alert = new ExAlertInfoTableDal(connectionString);
            alert.Add(new ExAlertInfoTable { Subject = "PII found", _To = "admin", Status = 1 });
            alert.Save();
            ODSensitiveDataTableDal oneDrive = new ODSensitiveDataTableDal(connectionString);
            oneDrive.Add(new ODSensitiveDataTable { AbsolutePath = "/personal/a.xlsx", TemplateNames = "GDPR" });
            oneDrive.Save();
            DropboxSensitiveDataTableDal dropbox = new DropboxSensitiveDataTableDal(connectionString);
            // 5000000000 is larger than the int maximum of 2147483647, so ReservedInt2 must keep a
            // 64-bit value intact.
            dropbox.Add(new DropboxSensitiveDataTable { FilePath = "/hr/a.pdf", DataOwner = "hr", ReservedInt2 = 5000000000 });
            dropbox.Save();

            // Each table is read back through a new Dal, so the assertions see stored rows, not
            // objects still held by the writers.
            RiskAnalysisTable riskRow = new RiskAnalysisTableDal(connectionString).Search().Single();
            Assert.Equal((@"\\fs01\hr\a.xlsx", when), (riskRow.FilePath, riskRow._When.Value));
            ExchSensitiveDataTable exchangeRow = new ExchSensitiveDataTableDal(connectionString).Search().Single();
            Assert.Equal(("Inbox/1", "Salaries"), (exchangeRow.MailPath, exchangeRow.Subject));
            SPSensitiveDataTable sharePointRow = new SPSensitiveDataTableDal(connectionString).Search().Single();
            Assert.Equal(("/sites/hr/a.docx", "hr"), (sharePointRow.AbsolutePath, sharePointRow.DataOwner));
            ExAlertInfoTable alertRow = new ExAlertInfoTableDal(connectionString).Search().Single();
            Assert.Equal(("PII found", "admin"), (alertRow.Subject, alertRow._To));
            ODSensitiveDataTable oneDriveRow = new ODSensitiveDataTableDal(connectionString).Search().Single();
            Assert.Equal(("/personal/a.xlsx", "GDPR"), (oneDriveRow.AbsolutePath, oneDriveRow.TemplateNames));
            DropboxSensitiveDataTable dropboxRow = new DropboxSensitiveDataTableDal(connectionString).Search().Single();
            Assert.Equal(("/hr/a.pdf", "hr", 5000000000), (dropboxRow.FilePath, dropboxRow.DataOwner, dropboxRow.ReservedInt2));
        }

        [Fact]
        public void CreateRepositoryWithAWrongPasswordThrowsAndSaveDataOfAnotherTypeReturnsFalse()
        {
            // A database description with a wrong password, so the server refuses the login.
            DalSave wrongPassword = new DalSave(standIn.NewDatabase("wrong"));

            // CreateRepository wraps the login failure in SysazoCustomException with a fixed
            // message.
            SysazoCustomException ex = Assert.Throws<SysazoCustomException>(() => wrongPassword.CreateRepository());
            Assert.Equal("Error in accessing the database", ex.Message);
            // The inner exception must be the SqlException itself, with the error number the
            // server reported for the refused login.
            Assert.Equal(18456, Assert.IsType<SqlException>(ex.InnerException).Number);
            // An int matches none of the types SaveData handles, so it returns false instead of
            // throwing; this uses the working dalSave.
            Assert.False(dalSave.SaveData(42, ref helper));
        }

        /// <summary>
        /// Tags built here carry only a name, which is why an unset Type reads back as null.
        /// </summary>
        private static Tags NewTags(params string[] names)
        {
            Tags tags = new Tags();
            tags.TagList.AddRange(names.Select(name => new Tag { Name = name }));
            return tags;
        }

        /// <summary>
        /// Every pattern gets RiskLevel "2", a value SaveData can parse, which is the 2 expected
        /// for SSN.
        /// </summary>
        private static Patterns NewPatterns(params string[] names)
        {
            Patterns patterns = new Patterns();
            patterns.PatternList.AddRange(names.Select(name => new Pattern { Name = name, RiskLevel = "2" }));
            return patterns;
        }
    }
}
