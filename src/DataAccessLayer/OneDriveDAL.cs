/*
 * Maps record classes to database tables through Entity Framework, repeating one pattern
 * throughout. A plain entity class supplies the columns. A matching subclass of EfDal<T> takes a
 * connection string and, in OnModelCreating, binds that entity to its table by name. The Exch, SP,
 * OD and Dropbox families each get a sensitive-data table, an error-info table and a
 * server-details table keyed by server name, and one alert table stands alone. Each data-access
 * class adds nothing beyond its table binding, so its other behaviour comes from EfDal<T>.
 * IDal<AnyType> offers a predicate Search that takes a Func rather than an Expression; a LINQ
 * provider cannot translate a Func into SQL, so that filter runs over objects already fetched.
 */
namespace DataAccessLayer
{
	using System;
	using System.Linq;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data.Entity;
	using System.ComponentModel.DataAnnotations;
	using System.Collections.Generic;

	/// <summary>
	/// Exchange Sensitive Data  - ExchSensitiveDataTable initializated
	/// </summary> 
	[Table(Name = "tblExchangeSensitiveData")]
	public class ExchSensitiveDataTable
	{
        /// <summary>
        /// Marks Id as the primary key. Entity Framework treats a single int key as
        /// database-generated by default, so leave it at 0 when adding and the store assigns the
        /// value during save.
        /// </summary>
        [Key]
	    public int Id { get; set; }
        /// <summary>
        /// No column mapping is configured, so Entity Framework uses the property name, leading
        /// underscore included, as the column name. Renaming the property changes the column the
        /// model expects.
        /// </summary>
        public DateTime? _When { get; set; }
        public string MailPath { get; set; }
        public string ClassificationType { get; set; }
        public string PropertyValue { get; set; }
        public string DataOwner { get; set; }
        public DateTime? InsertionTime { get; set; }
        public string ExchangeServer { get; set; }
        public string Confidence { get; set; }
        public string Subject { get; set; }
        public string MailboxName { get; set; }
        /// <summary>
        /// Nullable, so a row may be stored without a profile, and code reading it must handle
        /// null.
        /// </summary>
        public int? ProfileId { get; set; }
        /// <summary>
        /// Held as text rather than as a Guid, so lookups on it compare strings and depend on the
        /// exact format that was written.
        /// </summary>
        public string ItemGUID { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }

        /// <summary>
        /// Unlike the reserved ints in the error tables, these are non-nullable. Entity Framework
        /// treats their columns as required, every insert writes 0 unless they are set, and a NULL
        /// in the database cannot be read back into them.
        /// </summary>
        public int ReservedInt1 { get; set; }
        public int ReservedInt2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
	}

    /// <summary>
    /// Binds ExchSensitiveDataTable to its table; querying and saving come from EfDal&lt;T&gt;.
    /// </summary>
    public class ExchSensitiveDataTableDal : EfDal<ExchSensitiveDataTable>
    {
        /// <summary>
        /// Passes the connection string unchanged to EfDal&lt;T&gt;; this class keeps no copy of
        /// it.
        /// </summary>
        public ExchSensitiveDataTableDal(string connectionString) :
            base(connectionString)
        {
        }

        /// <summary>
        /// Entity Framework builds the model once per context type and caches it, so a mapping
        /// added here applies to every later instance of this class.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The Table attribute on the entity comes from System.Data.Linq.Mapping, which Entity
            // Framework does not read. This ToTable call is therefore what sets the table name;
            // without it the model would fall back to Entity Framework's naming conventions.
            modelBuilder.Entity<ExchSensitiveDataTable>().ToTable("tblExchangeSensitiveData");
        }
    }
    
    /// <summary>
    /// Exchange Error Info- ExchangeErrorTable initializated
    /// </summary>   
    [Table(Name = "tblExchErrorInfo")]
    public class ExchangeErrorTable
    {
        /// <summary>
        /// Same database-generated int key as the sensitive-data tables; leave it unset on insert.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string ClassifierType { get; set; }
        public string AgentServer { get; set; }
        public string MailPath { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Nullable, so an error row may have no time, and sorting or filtering on it has to allow
        /// for nulls.
        /// </summary>
        public DateTime? ErrorTime { get; set; }
        public string Criticality { get; set; }
        public string ExchangeServer { get; set; }
        public int? ProfileId { get; set; }
        public string ItemGUID { get; set; }
        public string Subject { get; set; }
        public string MailboxName { get; set; }
        /// <summary>
        /// These reserved ints are nullable, unlike those in ExchSensitiveDataTable, so unset
        /// values stay NULL instead of becoming 0.
        /// </summary>
        public int? ReservedInt1 { get; set; }
        public int? ReservedInt2 { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Same shape as ExchSensitiveDataTableDal; only the bound entity and table name differ.
    /// </summary>
    public class ExchangeErrorDal : EfDal<ExchangeErrorTable>
    {
        public ExchangeErrorDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The table name also appears in the Table attribute, and the two are independent, so
            // a rename has to change both.
            modelBuilder.Entity<ExchangeErrorTable>().ToTable("tblExchErrorInfo");
        }
    }

    /// <summary>
    /// Exchange Server Details - ExchangeServerDetailsTable initializated
    /// </summary>
    [Table(Name = "ExchangeServerDetails")]
    public class ExchangeServerDetailsTable
    {
        /// <summary>
        /// The server name string is itself the key. It is not generated and must be set before
        /// insert, and two rows with the same name collide on the primary key.
        /// </summary>
        [Key]
        public string ExchangeServer { get; set; }
    }

    /// <summary>
    /// Binds the server-details entity; with a string key, adding an existing name fails when
    /// saved.
    /// </summary>
    public class ExchangeServerDetailsTableDal : EfDal<ExchangeServerDetailsTable>
    {
        public ExchangeServerDetailsTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ExchangeServerDetailsTable>().ToTable("ExchangeServerDetails");
        }
    }

	/// <summary>
	/// SharePoint Sensitive Data  - SPSensitiveDataTable initializated
	/// </summary> 
	[Table(Name = "tblSharePointSensitiveData")]
	public class SPSensitiveDataTable
	{
        /// <summary>
        /// Same generated int key as the other sensitive-data tables.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public DateTime? _When { get; set; }
        public string CentralAdminURL { get; set; }
        public string ClassificationType { get; set; }
        public string PropertyValue { get; set; }
        public string DataOwner { get; set; }
        public DateTime? InsertionTime { get; set; }
        public string Confidence { get; set; }
        public int? ProfileId { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public string AbsolutePath { get; set; }
        public string ListItemName { get; set; }
        /// <summary>
        /// Nullable, so a row can be stored without a list item id while its text fields are still
        /// filled.
        /// </summary>
        public int? ListItemId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ListName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }

        /// <summary>
        /// Non-nullable, like the Exch sensitive-data reserved ints: required columns, with 0
        /// written when unset.
        /// </summary>
        public int ReservedInt1 { get; set; }
        public int ReservedInt2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
	}

    /// <summary>
    /// Binds SPSensitiveDataTable; all other behaviour is inherited from EfDal&lt;T&gt;.
    /// </summary>
    public class SPSensitiveDataTableDal : EfDal<SPSensitiveDataTable>
    {
        public SPSensitiveDataTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Must match the Table attribute above, since only this call reaches Entity Framework.
            modelBuilder.Entity<SPSensitiveDataTable>().ToTable("tblSharePointSensitiveData");
        }
    }
    /// <summary>
    /// SharePoint Error Info- SharePointErrorTable initializated
    /// </summary>   
    [Table(Name = "tblSPErrorInfo")]
    public class SharePointErrorTable
    {
        /// <summary>
        /// Error rows use the same generated int key; ProfileId below is nullable, as in the
        /// sensitive-data table.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public int? ProfileId { get; set; }
        public string CentralAdminURL { get; set; }
        public string ClassifierType { get; set; }
        public string AgentServer { get; set; }
        public string AbsolutePath { get; set; }
        public string ListItemName { get; set; }
        public int? ListItemId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ListName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? ErrorTime { get; set; }
        public string Criticality { get; set; }
        /// <summary>
        /// Nullable reserved ints, matching the other error tables rather than
        /// SPSensitiveDataTable.
        /// </summary>
        public int? ReservedInt1 { get; set; }
        public int? ReservedInt2 { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Binds SharePointErrorTable to tblSPErrorInfo and otherwise relies on EfDal&lt;T&gt;.
    /// </summary>
    public class SharePointErrorDal : EfDal<SharePointErrorTable>
    {
        public SharePointErrorDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SharePointErrorTable>().ToTable("tblSPErrorInfo");
        }
    }

    /// <summary>
    /// SharePoint Server Details - SharePointServerDetailsTable initializated
    /// </summary>
    [Table(Name = "SharePointServerDetails")]
    public class SharePointServerDetailsTable
    {
        /// <summary>
        /// Keyed by server name, so the table holds at most one row per name, and the value must be
        /// supplied before insert.
        /// </summary>
        [Key]
        public string SharePointServer { get; set; }
    }

    /// <summary>
    /// Same binding pattern as the other server-details classes.
    /// </summary>
    public class SharePointServerDetailsTableDal : EfDal<SharePointServerDetailsTable>
    {
        public SharePointServerDetailsTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SharePointServerDetailsTable>().ToTable("SharePointServerDetails");
        }
    }

    /// <summary>
    /// Exchange Alert Info- ExAlertInfoTable initializated
    /// </summary> 
    [Table(Name = "tblExchangeAlertInfoTable")]
    public class ExAlertInfoTable
    {
        /// <summary>
        /// Generated int key as elsewhere. The alert row has no ProfileId or server column, so
        /// nothing in it ties an alert to one source.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public DateTime? _When { get; set; }
        public string EmailBody { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no status; no status values are defined in this class.
        /// </summary>
        public int? Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Like _When, the properties _From, _To and _Action keep their leading underscore in the
        /// column name, so queries written directly against the table must use it too.
        /// </summary>
        public string _From { get; set; }
        public string _To { get; set; }
        public string AlertType { get; set; }
        public string _Action { get; set; }
    }

    /// <summary>
    /// Binds ExAlertInfoTable to tblExchangeAlertInfoTable.
    /// </summary>
    public class ExAlertInfoTableDal : EfDal<ExAlertInfoTable>
    {
        public ExAlertInfoTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ExAlertInfoTable>().ToTable("tblExchangeAlertInfoTable");
        }
    }

    /// <summary>
    /// OneDrive Sensitive Data  - OneDriveSensitiveDataTable initializated
    /// </summary> 
    [Table(Name = "tblOneDriveSensitiveData")]
    public class ODSensitiveDataTable
    {
        /// <summary>
        /// Same generated int key as the other sensitive-data tables.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public DateTime? _When { get; set; }
        public string CentralAdminURL { get; set; }
        public string ClassificationType { get; set; }
        public string PropertyValue { get; set; }
        public string DataOwner { get; set; }
        public DateTime? InsertionTime { get; set; }
        public string Confidence { get; set; }
        public int? ProfileId { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public string AbsolutePath { get; set; }
        public string ListItemName { get; set; }
        public int? ListItemId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ListName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        /// <summary>
        /// Nullable int, so only whole-number values fit and a row may have none.
        /// </summary>
        public int? MonetaryValue { get; set; }
        /// <summary>
        /// A single string column, so any list of names is held as one text value; no separator is
        /// defined here.
        /// </summary>
        public string TemplateNames { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public string ReservedStr3 { get; set; }
        /// <summary>
        /// This table has three non-nullable reserved ints, against two in the other sensitive-data
        /// tables. Each is required and gets 0 on insert unless set.
        /// </summary>
        public int ReservedInt1 { get; set; }
        public int ReservedInt2 { get; set; }
        public int ReservedInt3 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Binds ODSensitiveDataTable to tblOneDriveSensitiveData.
    /// </summary>
    public class ODSensitiveDataTableDal : EfDal<ODSensitiveDataTable>
    {
        public ODSensitiveDataTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ODSensitiveDataTable>().ToTable("tblOneDriveSensitiveData");
        }
    }

    /// <summary>
    /// OneDrive Error Info- OneDriveErrorTable initializated
    /// </summary> 
    [Table(Name = "tblODErrorInfo")]
    public class OneDriveErrorTable
    {
        /// <summary>
        /// Generated int key, as in the other error tables.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public int? ProfileId { get; set; }
        public string CentralAdminURL { get; set; }
        public string ClassifierType { get; set; }
        public string AgentServer { get; set; }
        public string AbsolutePath { get; set; }
        public string ListItemName { get; set; }
        public int? ListItemId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ListName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? ErrorTime { get; set; }
        public string Criticality { get; set; }
        /// <summary>
        /// Nullable reserved ints, so unset values stay NULL here.
        /// </summary>
        public int? ReservedInt1 { get; set; }
        public int? ReservedInt2 { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Binds OneDriveErrorTable to tblODErrorInfo; the rest is inherited.
    /// </summary>
    public class OneDriveErrorDal : EfDal<OneDriveErrorTable>
    {
        public OneDriveErrorDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OneDriveErrorTable>().ToTable("tblODErrorInfo");
        }
    }

    /// <summary>
    /// OneDrive Server Details - OneDriveServerDetailsTable initializated
    /// </summary> 
    [Table(Name = "OneDriveServerDetails")]
    public class OneDriveServerDetailsTable
    {
        /// <summary>
        /// The server name is the key, with no generation, so it must be set before insert, and
        /// duplicates collide.
        /// </summary>
        [Key]
        public string OneDriveServer { get; set; }
    }

    /// <summary>
    /// Same binding pattern as the other server-details classes.
    /// </summary>
    public class OneDriveServerDetailsTableDal : EfDal<OneDriveServerDetailsTable>
    {
        public OneDriveServerDetailsTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OneDriveServerDetailsTable>().ToTable("OneDriveServerDetails");
        }
    }

    /// <summary>
    /// Dropbox Sensitive Data  - DropboxSensitiveDataTable initializated
    /// </summary> 
    [Table(Name = "tblDropBoxSensitiveData")]
    public class DropboxSensitiveDataTable
    {
        /// <summary>
        /// Same generated int key as the other sensitive-data tables.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public DateTime? _When { get; set; }
        public string ServerName { get; set; }
        public string ClassificationType { get; set; }
        public string PropertyValue { get; set; }
        public string DataOwner { get; set; }
        public DateTime? InsertionTime { get; set; }
        public string Confidence { get; set; }
        public int? ProfileId { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// A nullable int id beside the text FileName, so a row may carry only the name.
        /// </summary>
        public int? FileNameId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ObjectType { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public int ReservedInt1 { get; set; }
        /// <summary>
        /// ReservedInt2 is a long here, not an int as in the other sensitive-data tables. It maps
        /// to a 64-bit column, and code copying it into an int must handle values beyond the int
        /// range.
        /// </summary>
        public long ReservedInt2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Binds DropboxSensitiveDataTable to tblDropBoxSensitiveData.
    /// </summary>
    public class DropboxSensitiveDataTableDal : EfDal<DropboxSensitiveDataTable>
    {
        public DropboxSensitiveDataTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DropboxSensitiveDataTable>().ToTable("tblDropBoxSensitiveData");
        }
    }

    /// <summary>
    /// Dropbox Error Info- DropboxErrorTable initializated
    /// </summary> 
    [Table(Name = "tblDropboxErrorInfo")]
    public class DropboxErrorTable
    {
        /// <summary>
        /// Generated int key, as in the other error tables.
        /// </summary>
        [Key]
        public int Id { get; set; }

        public int? ProfileId { get; set; }
        public string ServerName { get; set; }
        public string ClassifierType { get; set; }
        public string AgentServer { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public string FilePath { get; set; }
        public int? FileNameId { get; set; }
        public string SiteCollectionURL { get; set; }
        public string WebURL { get; set; }
        public string ObjectType { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? ErrorTime { get; set; }
        public string Criticality { get; set; }
        /// <summary>
        /// Nullable reserved ints, matching the other error tables.
        /// </summary>
        public int? ReservedInt1 { get; set; }
        public int? ReservedInt2 { get; set; }
        public string ReservedStr1 { get; set; }
        public string ReservedStr2 { get; set; }
        public DateTime? ReservedDateTime { get; set; }
    }

    /// <summary>
    /// Binds DropboxErrorTable to tblDropboxErrorInfo.
    /// </summary>
    public class DropboxErrorDal : EfDal<DropboxErrorTable>
    {
        public DropboxErrorDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DropboxErrorTable>().ToTable("tblDropboxErrorInfo");
        }
    }

    /// <summary>
    /// Dropbox Server Details - DropboxServerDetailsTable initializated
    /// </summary> 
    [Table(Name = "DropboxServerDetails")]
    public class DropboxServerDetailsTable
    {
        /// <summary>
        /// The server name is the key, so it must be set before insert, and each name appears at
        /// most once.
        /// </summary>
        [Key]
        public string DropboxServer { get; set; }
    }

    public class DropboxServerDetailsTableDal : EfDal<DropboxServerDetailsTable>
    {
        public DropboxServerDetailsTableDal(string connectionString) :
            base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Each data-access class maps exactly one entity. Adding a table means a new entity
            // class and a new EfDal<T> subclass following this same pattern.
            modelBuilder.Entity<DropboxServerDetailsTable>().ToTable("DropboxServerDetails");
        }
    }
    
    /// <summary>
    /// A common interface, all DalSave class must implement
    /// </summary>
    public interface IDalSave
    {
        /// <summary>
        /// To create database context repository
        /// </summary>
        void CreateRepository();

        /// <summary>
        /// To generic data type
        /// </summary>
        /// <param name="data">You can pass any data</param>
        /// <param name="helper">extra parameter to create correct context repository</param> 
        /// <returns>Returns true or false</returns>
        bool SaveData(object data, ref object helper);
    }

    /// <summary>
    /// IDal interface
    /// </summary>
    /// <typeparam name="AnyType">Any data type as type paramemter</typeparam>
    public interface IDal<AnyType>
    {
        /// <summary>
        /// Add a data of given type
        /// </summary>
        /// <param name="anyType">Any data</param>
        void Add(AnyType anyType);

        /// <summary>
        /// Save what you have add
        /// </summary>
        void Save();

        /// <summary>
        /// Return the list of data types in the database table
        /// </summary>
        /// <returns>You will get back a list of tables in the database</returns>
        IQueryable<AnyType> Search();

        /// <summary>
        /// To fileter out specific data
        /// </summary>
        /// <param name="predicate">Write a condition to filter out the differance.
        /// 
        /// Example: Repository.Search(p=>p.Id==2)</param>
        /// <returns>Returns a list of data as per the condition</returns>
        IEnumerable<AnyType> Search(Func<AnyType, bool> predicate);

        /// <summary>
        /// To remove a row completely as given data list
        /// </summary>
        /// <param name="anyTypes">A list of data to remove</param>
        void Remove(IEnumerable<AnyType> anyTypes);

    }
}
