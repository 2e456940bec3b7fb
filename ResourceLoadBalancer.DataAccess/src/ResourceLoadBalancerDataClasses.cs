/*
 * Maps three database tables onto LINQ to SQL entity classes and exposes them through one
 * DataContext: resources keyed by a hash, the URIs that point at each resource, and access
 * records. The column and association attributes on the entities define the schema that the
 * context's attribute mapping source reads. Each entity raises PropertyChanging before a field
 * write and PropertyChanged after it, so the context's change tracker can keep originals and later
 * write updates. Relationships stay consistent from both ends: a parent's EntitySet callbacks set
 * the child's reference property, and that setter adds or removes the child in the parent's set
 * and copies the parent key into the child's foreign-key field. A Resource owns many ResourceURI
 * and ResourceAccess rows, and a ResourceURI owns many ResourceAccess rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ResourceLoadBalancer.DataAccess
{
    /// <summary>
    /// Entry point for queries and updates: each table property returns the context's Table for one
    /// entity type, and queries on it are translated to SQL against the mapped table.
    /// </summary>
    public class ResourceLoadBalancerDataContext : DataContext
    {
        /// <summary>
        /// Takes a connection string and uses the shared attribute mapping source, so the schema
        /// comes from the attributes on the entity classes.
        /// </summary>
        public ResourceLoadBalancerDataContext(string connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Wraps an existing ADO.NET connection and also uses the attribute mapping source.
        /// </summary>
        public ResourceLoadBalancerDataContext(System.Data.IDbConnection connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Lets the caller supply a different mapping source, which replaces the attribute-based
        /// schema for this context.
        /// </summary>
        public ResourceLoadBalancerDataContext(string connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public ResourceLoadBalancerDataContext(System.Data.IDbConnection connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public Table<Resource> Resources
        {
            get
            {
                return this.GetTable<Resource>();
            }
        }

        public Table<ResourceURI> ResourceURIs
        {
            get
            {
                return this.GetTable<ResourceURI>();
            }
        }

        public Table<ResourceAccess> ResourceAccesses
        {
            get
            {
                return this.GetTable<ResourceAccess>();
            }
        }

        /// <summary>
        /// One static instance, shared by every context built with the first two constructors.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();
    }

    /// <summary>
    /// One row of the Resources table, identified by its Hash; the child URI and access rows join
    /// to it through their ResourceHash columns.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "Resources")]
    public class Resource : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public Resource()
        {
            // Registers callbacks that the set runs on each add and remove, so a URI placed in
            // this collection gets its Resource reference (and with it its ResourceHash) pointed
            // at this object.
            this._ResourceURIs = new EntitySet<ResourceURI>(new Action<ResourceURI>(this.attach_ResourceURIs), new Action<ResourceURI>(this.detach_ResourceURIs));
            // Same wiring for the access records that belong to this resource.
            this._ResourceAccesses = new EntitySet<ResourceAccess>(new Action<ResourceAccess>(this.attach_ResourceAccesses), new Action<ResourceAccess>(this.detach_ResourceAccesses));
        }

        /// <summary>
        /// Primary-key value, at most 32 characters by the mapped column type.
        /// </summary>
        private string _Hash;

        private long _SizeInBytes;

        private EntitySet<ResourceURI> _ResourceURIs;

        private EntitySet<ResourceAccess> _ResourceAccesses;

        /// <summary>
        /// Children copy this value into their ResourceHash only at the moment they are linked, so
        /// changing it afterwards leaves already-linked children holding the old key; set it before
        /// adding children. The equality check keeps a reassignment of the same value from raising
        /// notifications or marking the entity changed.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "hash", Storage = "_Hash", DbType = "VARCHAR(32)", CanBeNull = false, IsPrimaryKey = true)]
        public string Hash
        {
            get
            {
                return this._Hash;
            }
            set
            {
                if ((this._Hash != value))
                {
                    this.SendPropertyChanging();
                    this._Hash = value;
                    this.SendPropertyChanged("Hash");
                }
            }
        }

        /// <summary>
        /// Follows the same compare, notify, write, notify pattern as Hash.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "sizeInBytes", Storage = "_SizeInBytes", DbType = "BIGINT")]
        public long SizeInBytes
        {
            get
            {
                return this._SizeInBytes;
            }
            set
            {
                if ((this._SizeInBytes != value))
                {
                    this.SendPropertyChanging();
                    this._SizeInBytes = value;
                    this.SendPropertyChanged("SizeInBytes");
                }
            }
        }

        /// <summary>
        /// Joins Hash to ResourceURI.ResourceHash. The setter calls Assign, which replaces the
        /// set's contents instead of the set object, so the attach and detach callbacks wired in
        /// the constructor keep running for the items moved in or out.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Resource_ResourceURI", Storage = "_ResourceURIs", ThisKey = "Hash", OtherKey = "ResourceHash")]
        public EntitySet<ResourceURI> ResourceURIs
        {
            get
            {
                return this._ResourceURIs;
            }
            set
            {
                this._ResourceURIs.Assign(value);
            }
        }

        /// <summary>
        /// Joins Hash to ResourceAccess.ResourceHash and uses the same Assign behavior as
        /// ResourceURIs.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Resource_ResourceAccess", Storage = "_ResourceAccesses", ThisKey = "Hash", OtherKey = "ResourceHash")]
        public EntitySet<ResourceAccess> ResourceAccesses
        {
            get
            {
                return this._ResourceAccesses;
            }
            set
            {
                this._ResourceAccesses.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before a field is written, so a listener still sees the old value; the shared
        /// argument object names no property and saves an allocation on every change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
                this.PropertyChanging(this, emptyChangingEventArgs);
        }

        /// <summary>
        /// Raised after the field is written and carries the property name, for example
        /// "SizeInBytes".
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs when a URI is added to ResourceURIs. Marks this resource as changing, then sets the
        /// child's reference, which fills the child's ResourceHash with this Hash. The child setter
        /// then calls Add on this set again, so the round trip relies on the EntitySet not adding
        /// an item it already holds.
        /// </summary>
        private void attach_ResourceURIs(ResourceURI entity)
        {
            this.SendPropertyChanging();
            entity.Resource = this;
        }

        /// <summary>
        /// Runs when a URI is removed. Clearing the child's reference also sets its ResourceHash to
        /// null.
        /// </summary>
        private void detach_ResourceURIs(ResourceURI entity)
        {
            this.SendPropertyChanging();
            entity.Resource = null;
        }

        /// <summary>
        /// Same as attach_ResourceURIs, for access records.
        /// </summary>
        private void attach_ResourceAccesses(ResourceAccess entity)
        {
            this.SendPropertyChanging();
            entity.Resource = this;
        }

        /// <summary>
        /// Same as detach_ResourceURIs; the removed access record's ResourceHash becomes null.
        /// </summary>
        private void detach_ResourceAccesses(ResourceAccess entity)
        {
            this.SendPropertyChanging();
            entity.Resource = null;
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }

    /// <summary>
    /// One row of the ResourcesURIs table: a location by which a resource can be reached. Its Id
    /// comes from the database. It is a child of Resource through ResourceHash and a parent of
    /// access records through Id.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "ResourcesURIs")]
    public class ResourceURI : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public ResourceURI()
        {
            // The parent reference starts empty, and HasLoadedOrAssignedValue stays false until
            // the reference is assigned or loaded.
            this._ResourceAccesses = new EntitySet<ResourceAccess>(new Action<ResourceAccess>(this.attach_ResourceAccesses), new Action<ResourceAccess>(this.detach_ResourceAccesses));
            this._Resource = default(EntityRef<Resource>);
        }

        private long _Id;

        private string _ResourceHash;

        private string _Uri;

        private string _HostName;

        private string _URIHash;

        private string _Owner;

        private System.DateTime _LastModifiedDate;

        private System.DateTime _CreatedDate;

        private System.DateTime _InventoryDate;

        private EntitySet<ResourceAccess> _ResourceAccesses;

        private EntityRef<Resource> _Resource;

        /// <summary>
        /// The database generates this value on insert, and AutoSync.OnInsert reads it back into
        /// _Id after the insert. Before that it reads 0, and an access record linked before the
        /// insert copies that 0 at link time.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "id", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "BIGINT NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Foreign key to Resource.Hash. Writing it here does not change the Resource reference.
        /// The Resource setter writes the backing field directly and raises its own "Resource"
        /// notification instead of this one.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "resourceHash", Storage = "_ResourceHash", CanBeNull = false)]
        public string ResourceHash
        {
            get
            {
                return this._ResourceHash;
            }
            set
            {
                if ((this._ResourceHash != value))
                {
                    this.SendPropertyChanging();
                    this._ResourceHash = value;
                    this.SendPropertyChanged("ResourceHash");
                }
            }
        }

        /// <summary>
        /// The property is named URI but maps to the column "Uri", and its change notification uses
        /// the property name. No DbType is given, so the column type comes from the string mapping
        /// default.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Uri", Storage = "_Uri", CanBeNull = false)]
        public string URI
        {
            get
            {
                return this._Uri;
            }
            set
            {
                if ((this._Uri != value))
                {
                    this.SendPropertyChanging();
                    this._Uri = value;
                    this.SendPropertyChanged("URI");
                }
            }
        }

        /// <summary>
        /// Host part kept as its own column, up to 256 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "hostName", Storage = "_HostName", DbType = "VARCHAR(256)", CanBeNull = false)]
        public string HostName
        {
            get
            {
                return this._HostName;
            }
            set
            {
                if ((this._HostName != value))
                {
                    this.SendPropertyChanging();
                    this._HostName = value;
                    this.SendPropertyChanged("HostName");
                }
            }
        }

        /// <summary>
        /// Up to 32 characters, the same width as the Resource hash key.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "uriHash", Storage = "_URIHash", DbType = "VARCHAR(32)", CanBeNull = false)]
        public string URIHash
        {
            get
            {
                return this._URIHash;
            }
            set
            {
                if ((this._URIHash != value))
                {
                    this.SendPropertyChanging();
                    this._URIHash = value;
                    this.SendPropertyChanged("URIHash");
                }
            }
        }

        /// <summary>
        /// Up to 128 characters, and required.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "owner", Storage = "_Owner", DbType = "VARCHAR(128)", CanBeNull = false)]
        public string Owner
        {
            get
            {
                return this._Owner;
            }
            set
            {
                if ((this._Owner != value))
                {
                    this.SendPropertyChanging();
                    this._Owner = value;
                    this.SendPropertyChanged("Owner");
                }
            }
        }

        /// <summary>
        /// SMALLDATETIME keeps only minute precision and has a much narrower range than DateTime,
        /// so default(DateTime) cannot be stored in it; set all three date properties before
        /// inserting.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "lastModifiedDate", Storage = "_LastModifiedDate", DbType = "SMALLDATETIME")]
        public System.DateTime LastModifiedDate
        {
            get
            {
                return this._LastModifiedDate;
            }
            set
            {
                if ((this._LastModifiedDate != value))
                {
                    this.SendPropertyChanging();
                    this._LastModifiedDate = value;
                    this.SendPropertyChanged("LastModifiedDate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "createdDate", Storage = "_CreatedDate", DbType = "SMALLDATETIME")]
        public System.DateTime CreatedDate
        {
            get
            {
                return this._CreatedDate;
            }
            set
            {
                if ((this._CreatedDate != value))
                {
                    this.SendPropertyChanging();
                    this._CreatedDate = value;
                    this.SendPropertyChanged("CreatedDate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "inventoryDate", Storage = "_InventoryDate", DbType = "SMALLDATETIME")]
        public System.DateTime InventoryDate
        {
            get
            {
                return this._InventoryDate;
            }
            set
            {
                if ((this._InventoryDate != value))
                {
                    this.SendPropertyChanging();
                    this._InventoryDate = value;
                    this.SendPropertyChanged("InventoryDate");
                }
            }
        }

        /// <summary>
        /// Joins Id to ResourceAccess.ResourceURIId, with the same Assign and callback behavior as
        /// the collections on Resource.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ResourceURI_ResourceAccess", Storage = "_ResourceAccesses", ThisKey = "Id", OtherKey = "ResourceURIId")]
        public EntitySet<ResourceAccess> ResourceAccesses
        {
            get
            {
                return this._ResourceAccesses;
            }
            set
            {
                this._ResourceAccesses.Assign(value);
            }
        }

        /// <summary>
        /// Moving a URI from resource r1 to r2 goes through these steps: clear the reference,
        /// remove this from r1's set, store r2, add this to r2's set, then copy r2.Hash into
        /// ResourceHash. The reference is cleared before Remove so that the detach callback's own
        /// assignment of null finds null already stored and stops. The second condition lets a
        /// first assignment run even when the value is null, which records the reference as
        /// assigned. Assigning null clears ResourceHash.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Resource_ResourceURI", Storage = "_Resource", ThisKey = "ResourceHash", OtherKey = "Hash", IsForeignKey = true)]
        public Resource Resource
        {
            get
            {
                return this._Resource.Entity;
            }
            set
            {
                Resource previousValue = this._Resource.Entity;
                if (((previousValue != value) 
                    || (this._Resource.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Resource.Entity = null;
                        previousValue.ResourceURIs.Remove(this);
                    }
                    this._Resource.Entity = value;
                    if ((value != null))
                    {
                        value.ResourceURIs.Add(this);
                        this._ResourceHash = value.Hash;
                    }
                    else
                    {
                        this._ResourceHash = default(string);
                    }
                    this.SendPropertyChanged("Resource");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
                this.PropertyChanging(this, emptyChangingEventArgs);
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs when an access record is added to this URI's set; assigning the child's ResourceURI
        /// copies this Id into its ResourceURIId.
        /// </summary>
        private void attach_ResourceAccesses(ResourceAccess entity)
        {
            this.SendPropertyChanging();
            entity.ResourceURI = this;
        }

        /// <summary>
        /// Runs on removal; the child's ResourceURIId falls back to 0.
        /// </summary>
        private void detach_ResourceAccesses(ResourceAccess entity)
        {
            this.SendPropertyChanging();
            entity.ResourceURI = null;
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }

    /// <summary>
    /// One row of the ResourcesAccesses table: a single access with its time and chunk size. It is
    /// linked to a resource through ResourceHash and to the URI used through ResourceURIId.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "ResourcesAccesses")]
    public class ResourceAccess : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public ResourceAccess()
        {
            // Both references start unassigned, so ResourceURIId can be set directly until
            // ResourceURI is assigned or loaded.
            this._Resource = default(EntityRef<Resource>);
            this._ResourceURI = default(EntityRef<ResourceURI>);
        }

        private long _Id;

        private string _ResourceHash;

        private System.DateTime _AccessTime;

        private long _ResourceURIId;

        private long _ChunkSize;

        private EntityRef<Resource> _Resource;

        private EntityRef<ResourceURI> _ResourceURI;

        /// <summary>
        /// Database-generated on insert and read back afterwards, like ResourceURI.Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "id", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "BIGINT NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Foreign key to Resource.Hash, filled by the Resource setter when a resource is linked.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "resourceHash", Storage = "_ResourceHash", DbType = "VARCHAR(32)", CanBeNull = false)]
        public string ResourceHash
        {
            get
            {
                return this._ResourceHash;
            }
            set
            {
                if ((this._ResourceHash != value))
                {
                    this.SendPropertyChanging();
                    this._ResourceHash = value;
                    this.SendPropertyChanged("ResourceHash");
                }
            }
        }

        /// <summary>
        /// Unlike the URI dates, this is a full DATETIME column, so sub-minute times are kept.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "accessTime", Storage = "_AccessTime", DbType = "DATETIME")]
        public System.DateTime AccessTime
        {
            get
            {
                return this._AccessTime;
            }
            set
            {
                if ((this._AccessTime != value))
                {
                    this.SendPropertyChanging();
                    this._AccessTime = value;
                    this.SendPropertyChanged("AccessTime");
                }
            }
        }

        /// <summary>
        /// The column takes the property's name because no Name is given. Once the ResourceURI
        /// reference has been loaded or assigned, changing this key throws
        /// ForeignKeyReferenceAlreadyHasValueException, because the key would then disagree with
        /// the referenced object; assign ResourceURI instead. Setting the same value again is a
        /// no-op and does not throw.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ResourceURIId")]
        public long ResourceURIId
        {
            get
            {
                return this._ResourceURIId;
            }
            set
            {
                if ((this._ResourceURIId != value))
                {
                    if (this._ResourceURI.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ResourceURIId = value;
                    this.SendPropertyChanged("ResourceURIId");
                }
            }
        }

        /// <summary>
        /// Stored as BIGINT and uses the plain change-notification pattern.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "chunkSize", Storage = "_ChunkSize", DbType = "BIGINT")]
        public long ChunkSize
        {
            get
            {
                return this._ChunkSize;
            }
            set
            {
                if ((this._ChunkSize != value))
                {
                    this.SendPropertyChanging();
                    this._ChunkSize = value;
                    this.SendPropertyChanged("ChunkSize");
                }
            }
        }

        /// <summary>
        /// Works like ResourceURI.Resource: it unlinks from the old resource with the reference
        /// cleared first, links to the new one, and copies its Hash into ResourceHash, or null when
        /// the value is null.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Resource_ResourceAccess", Storage = "_Resource", ThisKey = "ResourceHash", OtherKey = "Hash", IsForeignKey = true)]
        public Resource Resource
        {
            get
            {
                return this._Resource.Entity;
            }
            set
            {
                Resource previousValue = this._Resource.Entity;
                if (((previousValue != value) 
                    || (this._Resource.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._Resource.Entity = null;
                        previousValue.ResourceAccesses.Remove(this);
                    }
                    this._Resource.Entity = value;
                    if ((value != null))
                    {
                        value.ResourceAccesses.Add(this);
                        this._ResourceHash = value.Hash;
                    }
                    else
                    {
                        this._ResourceHash = default(string);
                    }
                    this.SendPropertyChanged("Resource");
                }
            }
        }

        /// <summary>
        /// Same steps for the URI link, but it copies value.Id into ResourceURIId, which is 0 if
        /// that URI has not been inserted yet. Assigning null sets the key to 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ResourceURI_ResourceAccess", Storage = "_ResourceURI", ThisKey = "ResourceURIId", OtherKey = "Id", IsForeignKey = true)]
        public ResourceURI ResourceURI
        {
            get
            {
                return this._ResourceURI.Entity;
            }
            set
            {
                ResourceURI previousValue = this._ResourceURI.Entity;
                if (((previousValue != value) 
                    || (this._ResourceURI.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._ResourceURI.Entity = null;
                        previousValue.ResourceAccesses.Remove(this);
                    }
                    this._ResourceURI.Entity = value;
                    if ((value != null))
                    {
                        value.ResourceAccesses.Add(this);
                        this._ResourceURIId = value.Id;
                    }
                    else
                    {
                        this._ResourceURIId = default(long);
                    }
                    this.SendPropertyChanged("ResourceURI");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before each write with shared, unnamed arguments, as in the other entities.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
                this.PropertyChanging(this, emptyChangingEventArgs);
        }

        /// <summary>
        /// Raised after each write with the property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
