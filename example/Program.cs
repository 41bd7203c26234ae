// Does the caller's part, as the product's services do: creates the repository, saves what the
// classifier works from, and prints what the tables hold, read back through the library's DALs.
// Example [server] [database] [user] [password]; the defaults match the README's stand-in command.
using System;
using DataAccessLayer;
using XMLManager;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Arguments are read by position, so passing two sets the server and database while
            // the user and password keep their defaults; no argument turns Windows authentication
            // on.
            DatabaseInfo databaseInfo = new DatabaseInfo
            {
                ServerName = args.Length > 0 ? args[0] : "127.0.0.1,14330",
                DatabaseName = args.Length > 1 ? args[1] : "DDC",
                UserName = args.Length > 2 ? args[2] : "ddc",
                Password = args.Length > 3 ? args[3] : "StandIn#1",
                WindowsAuthentication = false
            };
            DalSave dalSave = new DalSave(databaseInfo);
            // Runs before any save or read below.
            dalSave.CreateRepository();

            Patterns patterns = new Patterns();
            // Matches text such as 123-45-6789: three digits, two, then four, joined by hyphens.
            patterns.PatternList.Add(new Pattern { Name = "SSN", Description = "US social security number", Type = "Regex", SearchType = "Content", SearchFor = @"\d{3}-\d{2}-\d{4}", RiskLevel = "3" });
            // Two capitals, two digits, then 11 to 30 capitals or digits, so a match runs from 15
            // to 34 characters.
            patterns.PatternList.Add(new Pattern { Name = "IBAN", Description = "Bank account number", Type = "Regex", SearchType = "Content", SearchFor = @"[A-Z]{2}\d{2}[A-Z0-9]{11,30}", RiskLevel = "4" });
            Tags tags = new Tags();
            // The tag holds the same Patterns object built above, not a copy, and the template
            // below holds this same Tags object.
            tags.TagList.Add(new Tag { Name = "PII", Description = "Personal data", Type = "Builtin", Patterns = patterns });
            Templates templates = new Templates();
            templates.TemplateList.Add(new Template { Name = "GDPR", Description = "EU personal data", Type = "Builtin", Tags = tags });
            // StopScan and OnTheFlyClassification stay 0, and both file-server fields stay unset.
            Profile profile = new Profile { Name = "FileServerScan", DistributedClassifier = "agent01", Schedule = new[] { "Mon 02:00", "Thu 02:00" }, ClassifyNow = 1, Checksum = 1001 };
            ErrorsDDC errors = new ErrorsDDC();
            // Both errors share agent, server and ProfileId 1; only path, message, time and
            // criticality differ.
            errors.ErrorList.Add(new ErrorDDC { ClassifierType = "File", AgentServer = "agent01", FilePath = @"\\fs01\hr\salaries.xlsx", ErrorMessage = "Access denied", ErrorTime = "2026-12-01 10:15:00", Criticality = "High", FileServer = "fs01", ProfileId = 1 });
            errors.ErrorList.Add(new ErrorDDC { ClassifierType = "File", AgentServer = "agent01", FilePath = @"\\fs01\hr\old.doc", ErrorMessage = "File is encrypted", ErrorTime = "2026-12-01 10:16:30", Criticality = "Low", FileServer = "fs01", ProfileId = 1 });

            // A null helper is passed for every save except the profile's.
            object helper = null;
            // The profile save gets this ProfileChecksum by reference, and the last line casts it
            // back, so whatever SaveData leaves in it must still be a ProfileChecksum or that cast
            // throws.
            object checksum = new ProfileChecksum();
            dalSave.SaveData(patterns, ref helper);
            dalSave.SaveData(tags, ref helper);
            dalSave.SaveData(templates, ref helper);
            dalSave.SaveData(profile, ref checksum);
            dalSave.SaveData(errors, ref helper);
            // The byte and the string go in bare, with no wrapper object around them.
            dalSave.SaveData((byte)1, ref helper);
            dalSave.SaveData("DDC 4.2.0", ref helper);

            // Built once with the database name included, and shared by every DAL read below.
            string connectionString = ConnectionStringBuilder.BuildWithDatabase(databaseInfo);
            // Each line joins the row's fields by string concatenation, so a null field prints as
            // empty.
            foreach (PatternTable pattern in new PatternDal(connectionString).Search())
                Console.WriteLine("Pattern  " + pattern.Id + ": " + pattern.Name + ", risk level " + pattern.RiskLevel + ", searches for " + pattern.SearchContent);
            foreach (TagTable tag in new TagDal(connectionString).Search())
                Console.WriteLine("Tag      " + tag.Id + ": " + tag.Name + ", patterns " + tag.Patterns);
            foreach (TemplateTable template in new TemplateDal(connectionString).Search())
                Console.WriteLine("Template " + template.Id + ": " + template.Name + ", tags " + template.AssociatedTags);
            foreach (ProfileTable row in new ProfileDal(connectionString).Search())
                Console.WriteLine("Profile  " + row.Id + ": " + row.Name + " on " + row.DistributionServer + ", schedule " + row.ScheduleInfo + ", ClassifyNow " + row.ClassifyNow
                    + ", StopScan " + row.StopScan + ", checksum " + row.Checksum + ", " + row.ProfileData.Length + " characters of XML");
            foreach (ErrorTable error in new ErrorDal(connectionString).Search())
                Console.WriteLine("Error    " + error.Id + ": " + error.ErrorTime + " " + error.Criticality + " " + error.FilePath + ": " + error.ErrorMessage);
            foreach (FsrmStatusTable status in new FsrmStatusDal(connectionString).Search())
                Console.WriteLine("FSRM status " + status.Status);
            foreach (VersionInfoTable version in new VersionInfoDal(connectionString).Search())
                Console.WriteLine("Version  " + version.VersionInfo);
            // Reads the checksum object after all saves, showing whatever values the profile save
            // left in it.
            Console.WriteLine("Helper: ClassifyChecksum " + ((ProfileChecksum)checksum).ClassifyChecksum + ", StopScanChecksum " + ((ProfileChecksum)checksum).StopScanChecksum);
        }
    }
}
