/*
 * Entity Framework access to the same tables: a generic DbContext exposes add, query, remove and
 * save for one entity type. Each entity class mirrors one table's columns. A small context
 * subclass per entity pins its table name in OnModelCreating. Add and Remove only stage changes in
 * the context, and nothing reaches the database until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel;

namespace DataAccessLayer
{
    /// <summary>
    /// One context instance serves a single entity type through Set&lt;AnyType&gt;(). Changes
    /// staged on an instance are written only by that same instance's Save.
    /// </summary>
    public class EfDal<AnyType> : DbContext, IDal<AnyType> where AnyType : class
    {
        /// <summary>
        /// The string goes to the DbContext constructor, which accepts either a connection string
        /// or a configured connection name.
        /// </summary>
        public EfDal(string connectionString) :
            base(connectionString)
        {
        }

        /// <summary>
        /// Marks the entity as Added in the context; no row is written yet. An identity Id is
        /// filled in only after Save succeeds.
        /// </summary>
        public void Add(AnyType anyType)
        {
            Set<AnyType>().Add(anyType);
        }

        /// <summary>
        /// Writes every pending Add and Remove made through this context in one SaveChanges call.
        /// </summary>
        public void Save()
        {
            SaveChanges();
        }

        /// <summary>
        /// Returns the set as a deferred query. Filters composed on it are translated to SQL, and
        /// each enumeration queries the database again.
        /// </summary>
        public IQueryable<AnyType> Search()
        {
            return Set<AnyType>();
        }

        public IEnumerable<AnyType> Search(Func<AnyType, bool> predicate)
        {
            // Because the predicate is a Func rather than an expression, this binds to the
            // in-memory LINQ Where. Every row of the table is loaded and then filtered in the
            // application, and the filter runs lazily when the result is enumerated.
            return Set<AnyType>().Where(predicate);
        }
        public void Remove(IEnumerable<AnyType> anyTypes)
        {
            // Marks each given entity as Deleted; the rows are removed only by a later Save. The
            // entities must be known to this context, for example by having come from its own
            // Search.
            Set<AnyType>().RemoveRange(anyTypes);
        }
    }

    /// <summary>
    /// The Table attribute here comes from the LINQ to SQL mapping namespace, so the table name
    /// Entity Framework uses is the one set in ProfileDal.OnModelCreating. The properties follow
    /// the tblProfileInfo columns, with nullable value types where the column allows NULL.
    /// </summary>
    [Table(Name = "tblProfileInfo")]
    public class ProfileTable
    {
        /// <summary>
        /// Id is the key and, as an int key, EF by convention expects the database to generate it,
        /// matching the IDENTITY column.
        /// </summary>
        [Key]
        public System.Int32 Id { get; set; }

        public System.String Name { get; set; }

        public System.String ProfileData { get; set; }

        public System.String DistributionServer { get; set; }

        public System.String ScheduleInfo { get; set; }

        public System.Nullable<System.Int64> Checksum { get; set; }

        public System.Nullable<System.Byte> ClassifyNow { get; set; }

        public System.Nullable<System.DateTime> LastScanStartTime { get; set; }

        public System.Nullable<System.DateTime> LastScanEndTime { get; set; }

        public System.Nullable<System.Byte> LastScanStatus { get; set; }

        public System.Nullable<System.DateTime> AgentLastActiveTime { get; set; }

        public System.String LastScanError { get; set; }

        public System.Nullable<System.Byte> StopScan { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.Nullable<System.Int32> ReservedInt2 { get; set; }

        public System.String ReservedStr1 { get; set; }

        public System.String ReservedStr2 { get; set; }

        public System.Nullable<System.DateTime> ReservedDate1 { get; set; }
    }

    /// <summary>
    /// Context for profile rows; the override below is what points EF at tblProfileInfo.
    /// </summary>
    public class ProfileDal : EfDal<ProfileTable>
    {
        public ProfileDal(string connectionString) :
            base(connectionString)
        {
        }

        /// <summary>
        /// Without this mapping EF would use its default, pluralized class-name table. The override
        /// deliberately does not call the base method.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ProfileTable>().ToTable("tblProfileInfo");
        }
    }

    [Table(Name = "tblTemplateInfo")]
    public class TemplateTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String Name { get; set; }

        public System.String Description { get; set; }

        public System.String Type { get; set; }

        public System.String AssociatedTags { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.String ReservedStr1 { get; set; }

        public System.String ReservedStr2 { get; set; }
    }

    /// <summary>
    /// Template context; the same per-entity mapping pattern as ProfileDal, applied to
    /// tblTemplateInfo.
    /// </summary>
    public class TemplateDal : EfDal<TemplateTable>
    {
        public TemplateDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TemplateTable>().ToTable("tblTemplateInfo");
        }
    }

    [Table(Name = "tblTagInfo")]
    public class TagTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String Name { get; set; }

        public System.String Description { get; set; }

        public System.String Type { get; set; }

        public System.String Patterns { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.String ReservedStr1 { get; set; }

        public System.String ReservedStr2 { get; set; }
    }

    /// <summary>
    /// Tag context mapped to tblTagInfo; Patterns is carried as a plain string.
    /// </summary>
    public class TagDal : EfDal<TagTable>
    {
        public TagDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TagTable>().ToTable("tblTagInfo");
        }
    }

    [Table(Name = "tblPatternInfo")]
    public class PatternTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String Name { get; set; }

        public System.String Description { get; set; }

        public System.String Type { get; set; }

        public System.String SearchType { get; set; }

        public System.String SearchContent { get; set; }

        public System.Nullable<System.Int32> RiskLevel { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.String ReservedStr1 { get; set; }

        public System.String ReservedStr2 { get; set; }
    }

    /// <summary>
    /// Pattern context mapped to tblPatternInfo; RiskLevel is nullable, matching its NULL column.
    /// </summary>
    public class PatternDal : EfDal<PatternTable>
    {
        public PatternDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PatternTable>().ToTable("tblPatternInfo");
        }
    }

    /// <summary>
    /// Error rows use a key on Id and mostly nullable fields, with FileServer and ProfileId tying
    /// each error to its source.
    /// </summary>
    [Table(Name = "tblErrorInfo")]
    public class ErrorTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String ClassifierType { get; set; }

        public System.String AgentServer { get; set; }

        public System.String FilePath { get; set; }

        public System.String ErrorMessage { get; set; }

        public System.Nullable<System.DateTime> ErrorTime { get; set; }

        public System.String Criticality { get; set; }

        public System.String FileServer { get; set; }

        public System.Nullable<System.Int32> ProfileId { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.Nullable<System.Int32> ReservedInt2 { get; set; }

        public System.String ReservedStr1 { get; set; }

        public System.String ReservedStr2 { get; set; }

    }

    public class ErrorDal : EfDal<ErrorTable>
    {
        public ErrorDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ErrorTable>().ToTable("tblErrorInfo");
        }
    }

    [Table(Name = "tblFsrmStatus")]
    public class FsrmStatusTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.Nullable<System.Byte> Status { get; set; }
    }

    /// <summary>
    /// Status is a nullable byte, matching the tinyint column of tblFsrmStatus.
    /// </summary>
    public class FsrmStatusDal : EfDal<FsrmStatusTable>
    {
        public FsrmStatusDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FsrmStatusTable>().ToTable("tblFsrmStatus");
        }
    }

    [Table(Name = "tblLicStatus")]
    public class LicenseStatusTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String LicensingInfo { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.String ReservedStr1 { get; set; }
    }

    /// <summary>
    /// Maps the licensing entity to tblLicStatus through the same override pattern.
    /// </summary>
    public class LicensingStatusDal : EfDal<LicenseStatusTable>
    {
        public LicensingStatusDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LicenseStatusTable>().ToTable("tblLicStatus");
        }
    }

    [Table(Name = "tblVersionInfo")]
    public class VersionInfoTable
    {
        [Key]
        public System.Int32 Id { get; set; }

        public System.String VersionInfo { get; set; }

        public System.Nullable<System.Int32> ReservedInt1 { get; set; }

        public System.String ReservedStr1 { get; set; }
    }

    /// <summary>
    /// Version context mapped to tblVersionInfo; VersionInfo holds the text value.
    /// </summary>
    public class VersionInfoDal : EfDal<VersionInfoTable>
    {
        public VersionInfoDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VersionInfoTable>().ToTable("tblVersionInfo");
        }
    }

    /// <summary>
    /// Keyed by the string ClassificationId, as in the FileAccessRef table created earlier. Two
    /// entities with the same id are the same row to EF.
    /// </summary>
    [Table(Name = "FileAccessRef")]
    public class FileAccessRefTable
    {
        [Key]
        public System.String ClassificationId { get; set; }

        public System.Nullable<System.DateTime> LastAccessedTime { get; set; }

        public System.String Reserved1 { get; set; }

        public System.String Reserved2 { get; set; }
    }

    public class FileAccessRefTableDal : EfDal<FileAccessRefTable>
    {
        public FileAccessRefTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FileAccessRefTable>().ToTable("FileAccessRef");
        }
    }

    [Table(Name = "RiskAnalysis")]
    public class RiskAnalysisTable
    {
        public System.Nullable<System.DateTime> _When { get; set; }
        public System.String FilePath { get; set; }
        public System.String ClassificationType { get; set; }
        public System.String PropertyValue { get; set; }
        public System.String DataOwner { get; set; }
        public System.Nullable<System.DateTime> InsertionTime { get; set; }
        public System.String FileServer { get; set; }
        public System.String Confidence { get; set; }
        public System.String ReservedStr1 { get; set; }
        public System.String ReservedStr2 { get; set; }
        /// <summary>
        /// Unlike most integer fields here, ReservedInt1, ReservedInt2 and Reserved2 are
        /// non-nullable, so EF treats them as required values.
        /// </summary>
        public System.Int32 ReservedInt1 { get; set; }
        public System.Int32 ReservedInt2 { get; set; }
        public System.Nullable<System.DateTime> ReservedDateTime { get; set; }
        /// <summary>
        /// The key is Reserved1 rather than a column named Id. EF tracks, updates and deletes rows
        /// by this string, so rows that share a Reserved1 value are treated as one entity.
        /// </summary>
        [Key]
        public System.String Reserved1 { get; set; }
        public System.Int32 Reserved2 { get; set; }

    }

    public class RiskAnalysisTableDal : EfDal<RiskAnalysisTable>
    {
        public RiskAnalysisTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<RiskAnalysisTable>().ToTable("RiskAnalysis");
        }
    }

    /// <summary>
    /// The only column is the key FileServer, so each server name appears at most once per context.
    /// </summary>
    [Table(Name = "ServerDetails")]
    public class ServerDetailsTable
    {
        [Key]
        public System.String FileServer { get; set; }
    }
    public class ServerDetailsTableDal : EfDal<ServerDetailsTable>
    {
        public ServerDetailsTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ServerDetailsTable>().ToTable("ServerDetails");
        }
    }

    [Table(Name = "ProfileRef")]
    public class ProfileRefTable
    {
        [Key]
        public System.String ClassificationId { get; set; }

        public System.Nullable<System.Int32> ProfileId { get; set; }

        public System.String Reserved1 { get; set; }

        public System.String Reserved2 { get; set; }
    }

    /// <summary>
    /// Keyed by ClassificationId, with an optional ProfileId, mirroring the ProfileRef table
    /// created earlier; the override maps it to ProfileRef.
    /// </summary>
    public class ProfileRefTableDal : EfDal<ProfileRefTable>
    {
        public ProfileRefTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ProfileRefTable>().ToTable("ProfileRef");
        }
    }
}
