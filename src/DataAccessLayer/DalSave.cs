/*
 * Writes configuration and status objects to the database through one table accessor per table,
 * choosing the target by the runtime type of the object. The constructor builds a single
 * connection string that names the catalog and hands it to every accessor, while AdoDalDDC
 * receives the DatabaseInfo itself for CreateRepository. Each Save method looks up existing rows,
 * changes them or adds new ones, and then calls Save once on that accessor. Because of this, the
 * list variants persist all their items together or fail before saving any. Every failure is
 * rethrown as the custom exception, carrying the innermost cause.
 */
using System;
using System.Linq;
using XMLManager;
using Errors;

namespace DataAccessLayer
{
    public class DalSave:IDalSave
    {
        AbstractAdoDal adoDal;
        ProfileDal dalProfile;
        TemplateDal dalTemplate;
        TagDal dalTag;
        PatternDal dalPattern;
        VersionInfoDal dalVersionInfo;
        ErrorDal dalError;
        FsrmStatusDal dalFsrmStatus;
        LicensingStatusDal dalLicensingStatus;
        DatabaseInfo dbInfo;
        string connectionString;
        ServerDetailsTableDal dalServerDetails;
        FileAccessRefTableDal dalFileAccessRef;
        RiskAnalysisTableDal dalRiskAnalysis;
        ProfileRefTableDal dalProfileRef;

        //Exchange s
        ExchSensitiveDataTableDal dalExchangeSensitiveData;
        ExchangeErrorDal dalExchangeError;
        ExchangeServerDetailsTableDal dalExchangeServerDetails;

        SPSensitiveDataTableDal dalSharePointSensitiveData;
        SharePointErrorDal dalSharePointError;
        SharePointServerDetailsTableDal dalSharePointServerDetails;

        //OneDrive s
        ODSensitiveDataTableDal dalOneDriveSensitiveData;
        OneDriveErrorDal dalOneDriveError;
        OneDriveServerDetailsTableDal dalOneDriveServerDetails;

        //Dropbox s
        DropboxSensitiveDataTableDal dalDropboxSensitiveData;
        DropboxErrorDal dalDropboxError;
        DropboxServerDetailsTableDal dalDropboxServerDetails;
        ExAlertInfoTableDal dalExchangeAlertInfoTable;        

        /// <summary>
        /// Every accessor gets the same connection string, so all of them target the database named
        /// in databaseInfo.
        /// </summary>
        public DalSave(DatabaseInfo databaseInfo)
        {
            dbInfo = databaseInfo;
            connectionString = ConnectionStringBuilder.BuildWithDatabase(dbInfo);
            // Receives the DatabaseInfo rather than the string, because creating the database
            // needs a second connection string without a catalog.
            adoDal = new AdoDalDDC(dbInfo);
            dalProfile = new ProfileDal(connectionString);
            dalTemplate = new TemplateDal(connectionString);
            dalTag = new TagDal(connectionString);
            dalPattern = new PatternDal(connectionString);
            dalError = new ErrorDal(connectionString);
            dalFsrmStatus = new FsrmStatusDal(connectionString);
            dalLicensingStatus = new LicensingStatusDal(connectionString);
            dalVersionInfo = new VersionInfoDal(connectionString);

            dalExchangeSensitiveData = new ExchSensitiveDataTableDal(connectionString);
            dalExchangeError = new ExchangeErrorDal(connectionString);
            dalExchangeServerDetails = new ExchangeServerDetailsTableDal(connectionString);

            dalSharePointSensitiveData = new SPSensitiveDataTableDal(connectionString);
            dalSharePointError = new SharePointErrorDal(connectionString);
            dalSharePointServerDetails = new SharePointServerDetailsTableDal(connectionString);

            dalOneDriveSensitiveData = new ODSensitiveDataTableDal(connectionString);
            dalOneDriveError = new OneDriveErrorDal(connectionString);
            dalOneDriveServerDetails = new OneDriveServerDetailsTableDal(connectionString);

            dalExchangeAlertInfoTable = new ExAlertInfoTableDal(connectionString);
            dalServerDetails = new ServerDetailsTableDal(connectionString);
            dalFileAccessRef = new FileAccessRefTableDal(connectionString);
            dalRiskAnalysis = new RiskAnalysisTableDal(connectionString);
            dalProfileRef = new ProfileRefTableDal(connectionString);

            dalDropboxSensitiveData = new DropboxSensitiveDataTableDal(connectionString);
            dalDropboxError = new DropboxErrorDal(connectionString);
            dalDropboxServerDetails = new DropboxServerDetailsTableDal(connectionString);
        }

        /// <summary>
        /// Creates the database and its objects if needed; this must run before any SaveData call
        /// can find its tables.
        /// </summary>
        public void CreateRepository()
        {
            
            try
            {
                adoDal.CreateDatabase();
            }
            catch (Exception ex)
            {
                
                // Errors from CreateDatabase are usually already wrapped, so the innermost
                // exception taken here is the original database error.
                throw new SysazoCustomException("Error in accessing the database",SysazoCustomException.GetInnermostException(ex));
            }
        }


        /// <summary>
        /// Dispatches on the runtime type of data, and only the Profile path reads or writes
        /// helper. For example, a byte goes to the FSRM status row and a string to the version info
        /// row. A null or unmatched object reaches no branch and returns false without touching the
        /// database. Every matched path either returns true or throws.
        /// </summary>
        public bool SaveData(object data , ref object helper)
        {
            bool result = false;
            
            try
            {
                if (data is Profile)
                    result = SaveProfile((Profile)data, ref helper);
                else if (data is Template)
                    result = SaveTemplate((Template)data);
                else if (data is Tag)
                    result = SaveTag((Tag)data);
                else if (data is Pattern)
                    result = SavePattern((Pattern)data);
                else if (data is Templates)
                    result = SaveTemplates((Templates)data);
                else if (data is Tags)
                    result = SaveTags((Tags)data);
                else if (data is Patterns)
                    result = SavePatterns((Patterns)data);
                else if (data is ErrorsDDC)
                    result = SaveErrors((ErrorsDDC)data);
                else if (data is byte)
                    result = SaveFsrmStatus((byte)data);
                else if (data is string)
                    result = SaveVersionInfo((string)data);

            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Inserts or updates a profile matched by Name. Checksums of profiles that request
        /// classify-now or stop-scan are recorded into the ProfileChecksum passed as localChecksum.
        /// </summary>
        private bool SaveProfile(Profile profile , ref object localChecksum)
        {
            bool result = true;
            try
            {
                // Matches by Name only; if several rows share a name, the first one returned is
                // updated.
                var profileTable = dalProfile.Search().Where(item => item.Name == profile.Name).FirstOrDefault();

                bool isNewProfile = false;
                if (profileTable == null)
                {
                    profileTable = new ProfileTable();
                    isNewProfile = true;
                }
                
                profileTable.Name = profile.Name;
                profileTable.DistributionServer = profile.DistributedClassifier;

                // If formatting throws, the error is dropped and ScheduleInfo keeps its previous
                // value, or its default for a new row.
                if (profile.Schedule != null && profile.Schedule.Length > 0)
                {
                    try
                    {
                        string scheduleString = ProfileScheduleFormat.FormatScheduleStringBeforeDBInsertion(profile.Schedule);
                        profileTable.ScheduleInfo = scheduleString;
                    }
                    catch (Exception)
                    {
                    }
                }
               
                else
                    profileTable.ScheduleInfo = "";

                // A new row takes both flags and the serialized profile as they arrive.
                if (isNewProfile)
                {
                    profileTable.ClassifyNow = profile.ClassifyNow;
                    profileTable.StopScan = profile.StopScan;
                    profileTable.ProfileData = XMLGenerator.CreateXMLString(profile, typeof(Profile));
                    dalProfile.Add(profileTable);
                    if (profile.ClassifyNow == 1)
                    {
                        // localChecksum is expected to be a ProfileChecksum; a null helper simply
                        // skips the recording.
                        if(localChecksum != null)
                            (localChecksum as ProfileChecksum).ClassifyChecksum = profile.Checksum;
                    }
                    if (profile.StopScan == 1)
                    {
                        if (localChecksum != null)
                            (localChecksum as ProfileChecksum).StopScanChecksum = profile.Checksum;

                    }
                }
                else
                {
                    // For an existing row the flags can only be raised, and only when the checksum
                    // changed. For example, an incoming ClassifyNow of 0 never clears a stored 1.
                    if (profileTable.Checksum != profile.Checksum)
                    {
                        if (profile.ClassifyNow == 1)
                        {
                            profileTable.ClassifyNow = profile.ClassifyNow;
                            if (localChecksum != null)
                                (localChecksum as ProfileChecksum).ClassifyChecksum = profile.Checksum;
                        }
                        if (profile.StopScan == 1)
                        {
                            profileTable.StopScan = profile.StopScan;
                            if (localChecksum != null)
                                (localChecksum as ProfileChecksum).StopScanChecksum = profile.Checksum;
                        }
                    }

                    // Stored flags of 1 are copied back onto the profile before serializing. For
                    // example, stored ClassifyNow 1 with incoming 0 gives XML with ClassifyNow 1.
                    // The equality check ensures Value is read only when the nullable column holds
                    // 1.
                    if (profileTable.ClassifyNow == 1)
                        profile.ClassifyNow = profileTable.ClassifyNow.Value;
                    if (profileTable.StopScan == 1)
                        profile.StopScan = profileTable.StopScan.Value;

                    profileTable.ProfileData = XMLGenerator.CreateXMLString(profile, typeof(Profile));
                }

                // Set after the comparison above, which must still see the old stored checksum.
                profileTable.Checksum = profile.Checksum;
                profileTable.ReservedInt1 = profile.OnTheFlyClassification;
                profileTable.ReservedInt2 = profile.FileServerDBInfoChecksum;
                profileTable.ReservedStr1 = profile.FileServerConnectionString;

                // A single Save persists either the added row or the in-place changes.
                dalProfile.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the profile data",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }

        private bool SaveTemplate(Template template)
        {
            bool result = true;
            try
            {
                AddTemplate(template);
                dalTemplate.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the template data",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }

        private void AddTemplate(Template template)
        {
            // Upsert by Name; an existing template is overwritten field by field with the incoming
            // values.
            var templateTable = dalTemplate.Search().Where(item => item.Name == template.Name).FirstOrDefault();
            bool isNewTemplate = false;
            if (templateTable == null)
            {
                templateTable = new TemplateTable();
                isNewTemplate = true;
            }
            templateTable.Name = template.Name;
            templateTable.Description = template.Description;
            templateTable.Type = template.Type;
            // Rebuilt from scratch on each save. For example, tags A and B give "A, B, " including
            // the trailing separator.
            templateTable.AssociatedTags = "";
            foreach (Tag tag in template.Tags.TagList)
            {
                templateTable.AssociatedTags += tag.Name+", ";
            }

            // Existing rows are only modified, not added again; the caller's Save persists both
            // cases.
            if (isNewTemplate)
                dalTemplate.Add(templateTable);
        }

        private bool SaveTag(Tag tag)
        {
            bool result = true;
            try
            {
                AddTag(tag);
                dalTag.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the tag data",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }

        private void AddTag(Tag tag)
        {
            var tagTable = dalTag.Search().Where(item => item.Name == tag.Name).FirstOrDefault();
            bool isNewTag = false;
            if (tagTable == null)
            {
                tagTable = new TagTable();
                isNewTag = true;
            }
            tagTable.Name = tag.Name ;
            tagTable.Description = tag.Description;
            tagTable.Type = tag.Type;
            // Rebuilt the same way as AssociatedTags: patterns P1 and P2 give "P1, P2, ".
            tagTable.Patterns = "";
            foreach (Pattern pattern in tag.Patterns.PatternList)
            {
                tagTable.Patterns = tagTable.Patterns + pattern.Name + ", ";
            }
            if (isNewTag)
                dalTag.Add(tagTable);
        }

        private bool SavePattern(Pattern pattern)
        {
            bool result = true;
            try
            {
                AddPattern(pattern);
                dalPattern.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the patterns data",SysazoCustomException.GetInnermostException(ex));
            }
            return result;
        }

        private void AddPattern(Pattern pattern)
        {
            var patternTable = dalPattern.Search().Where(item => item.Name == pattern.Name).FirstOrDefault();
            bool isNewPattern = false;
            if (patternTable == null)
            {
                patternTable = new PatternTable();
                isNewPattern = true;
            }
            patternTable.Name = pattern.Name;
            patternTable.Description = pattern.Description;
            patternTable.Type = pattern.Type;
            patternTable.SearchType = pattern.SearchType;
            patternTable.SearchContent = pattern.SearchFor;
            // RiskLevel arrives as text, so "3" becomes 3, while non-numeric text throws and is
            // wrapped by the calling Save method.
            patternTable.RiskLevel = int.Parse(pattern.RiskLevel);
            if (isNewPattern)
                dalPattern.Add(patternTable);
        }

        /// <summary>
        /// All templates are staged before one Save, so a failure in any AddTemplate skips the Save
        /// for the whole list.
        /// </summary>
        private bool SaveTemplates(Templates templates)
        {
            bool result = true;
            try
            {
                foreach (Template template in templates.TemplateList)
                {
                        AddTemplate(template);
                }

                dalTemplate.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the templates data",SysazoCustomException.GetInnermostException(ex));
            }
            return result;
        }

        /// <summary>
        /// Same staging as SaveTemplates: tags are added or updated one by one, then saved once.
        /// </summary>
        private bool SaveTags(Tags tags)
        {
            bool result = true;
            try
            {
                foreach (Tag tag in tags.TagList)
                {
                    AddTag(tag);
                }

                dalTag.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the tags data",SysazoCustomException.GetInnermostException(ex));
            }
            return result;
        }

        /// <summary>
        /// Same staging again: a non-numeric RiskLevel in any pattern stops the whole batch before
        /// saving.
        /// </summary>
        private bool SavePatterns(Patterns patterns)
        {
            bool result = true;
            try
            {
                foreach (Pattern pattern in patterns.PatternList)
                {
                    AddPattern(pattern);
                }

                dalPattern.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the patterns data",SysazoCustomException.GetInnermostException(ex));
            }
            return result;
        }

        private bool SaveErrors(ErrorsDDC errors)
        {
            bool result = true;
            try
            {

                // Errors are always inserted as new rows, with no lookup, so sending the same list
                // twice stores duplicates.
                foreach (ErrorDDC error in errors.ErrorList)
                {
                    ErrorTable errorTable = new ErrorTable();
                    errorTable.ClassifierType = error.ClassifierType;
                    errorTable.AgentServer = error.AgentServer;
                    errorTable.FilePath = error.FilePath;
                    errorTable.ErrorMessage = error.ErrorMessage;
                    // ErrorTime is parsed with the current culture; text it cannot read throws and
                    // aborts the whole batch.
                    errorTable.ErrorTime = DateTime.Parse(error.ErrorTime);
                    errorTable.Criticality = error.Criticality;
                    errorTable.FileServer = error.FileServer;
                    errorTable.ProfileId = error.ProfileId;
                    dalError.Add(errorTable);
                }

                dalError.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the errors data",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }


        private bool SaveFsrmStatus(byte status)
        {
            bool result = true;
            try
            {
                // Treated as a single-row table: the first row is updated, or one is created when
                // the table is empty.
                var fsrmStatusTable = dalFsrmStatus.Search().FirstOrDefault();
                if (fsrmStatusTable == null)
                {
                    fsrmStatusTable = new FsrmStatusTable();
                    // Adding before Status is set is fine, because the same object is changed
                    // afterwards and saved with its status.
                    dalFsrmStatus.Add(fsrmStatusTable);
                }

                fsrmStatusTable.Status = status;

                dalFsrmStatus.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the fsrm status",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }


        private bool SaveVersionInfo(string versionInfo)
        {
            bool result = true;
            try
            {
                // Single-row table as well: the version string replaces whatever the first row
                // held.
                var versionInfoTable = dalVersionInfo.Search().FirstOrDefault();
                if (versionInfoTable == null)
                {
                    versionInfoTable = new VersionInfoTable();
                    dalVersionInfo.Add(versionInfoTable);
                }

                versionInfoTable.VersionInfo = versionInfo;

                dalVersionInfo.Save();
            }
            catch (Exception ex)
            {
                result = false;
                throw new SysazoCustomException("Error in saving the Version Info",SysazoCustomException.GetInnermostException(ex));
            }

            return result;
        }
    }
}
