/*
 * Mirrors a resource URI record as a serializable contract of nine fields: an id, the URI and its
 * hash, a resource hash, host name, owner and three timestamps. Instances come from the full
 * constructor, from a data-access ResourceURI entity through the copy constructor, or empty.
 * ConvertDataContractToEntity and ConvertEntityToDataContract map the same nine fields in opposite
 * directions, so a round trip through both keeps every value.
 */
using System;
using System.Runtime.Serialization;

namespace ResourceLoadBalancer.WebServices.Contracts.Data
{
    [DataContract]
    public class ResourceURIDataContract
    {
        #region member variables

        /// <summary>
        /// Each field is read and written only through its property, and the properties carry the
        /// DataMember attributes, so the wire format follows the property names.
        /// </summary>
        private long id;
        private string uri;
        private string resourceHash;
        private string hostName;
        private string uriHash;
        private string owner;
        /// <summary>
        /// These three dates stay at DateTime.MinValue when the parameterless constructor is used
        /// and nothing assigns them.
        /// </summary>
        private DateTime lastModifiedDate;
        private DateTime createdDate;
        private DateTime inventoryDate;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ResourceURIDataContract(long id, string uri, string resourceHash, string hostName, string uriHash, string owner,
            DateTime lastModifiedDate, DateTime createdDate, DateTime inventoryDate)
        {
            this.id = id;
            this.uri = uri;
            this.resourceHash = resourceHash;
            this.hostName = hostName;
            this.uriHash = uriHash;
            this.owner = owner;
            this.lastModifiedDate = lastModifiedDate;
            this.createdDate = createdDate;
            this.inventoryDate = inventoryDate;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ResourceURIDataContract(DataAccess.ResourceURI resourceURI)
        {
            // Reuses the public mapping method, so the copy constructor and later refreshes fill
            // the fields identically.
            ConvertEntityToDataContract(resourceURI);
        }

        /// <summary>
        /// Leaves id at 0, the five strings null and the three dates at DateTime.MinValue until
        /// properties or ConvertEntityToDataContract set them.
        /// </summary>
        public ResourceURIDataContract()
        {          
        }

        #endregion

        #region public member properties

        [DataMember]
        public long Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [DataMember]
        public string URI
        {
            get { return this.uri; }
            set { this.uri = value; }
        }

        [DataMember]
        public string ResourceHash
        {
            get { return this.resourceHash; }
            set { this.resourceHash = value; }
        }

        [DataMember]
        public string HostName
        {
            get { return this.hostName; }
            set { this.hostName = value; }
        }

        [DataMember]
        public string URIHash
        {
            get { return this.uriHash; }
            set { this.uriHash = value; }
        }

        [DataMember]
        public string Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        [DataMember]
        public DateTime LastModifiedDate
        {
            get { return this.lastModifiedDate; }
            set { this.lastModifiedDate = value; }
        }

        [DataMember]
        public DateTime CreatedDate
        {
            get { return this.createdDate; }
            set { this.createdDate = value; }
        }

        [DataMember]
        public DateTime InventoryDate
        {
            get { return this.inventoryDate; }
            set { this.inventoryDate = value; }
        }

        #endregion

        #region public members

        /// <summary>
        /// Builds a new entity on each call and copies all nine properties; adding a field means
        /// updating this method, ConvertEntityToDataContract and the full constructor together.
        /// </summary>
        public DataAccess.ResourceURI ConvertDataContractToEntity()
        {
            DataAccess.ResourceURI returnEntity = new DataAccess.ResourceURI();
            returnEntity.Id = this.Id;
            returnEntity.URI = this.URI;
            returnEntity.ResourceHash = this.ResourceHash;
            returnEntity.HostName = this.HostName;
            returnEntity.URIHash = this.URIHash;
            returnEntity.Owner = this.Owner;
            returnEntity.LastModifiedDate = this.LastModifiedDate;
            returnEntity.CreatedDate = this.CreatedDate;
            returnEntity.InventoryDate = this.InventoryDate;

            return returnEntity;
        }

        /// <summary>
        /// Overwrites all nine properties from the entity in place; the assignment order differs
        /// from ConvertDataContractToEntity but does not matter, because each setter only stores
        /// its value.
        /// </summary>
        public void ConvertEntityToDataContract(DataAccess.ResourceURI entity)
        {
            this.Id = entity.Id;
            this.ResourceHash = entity.ResourceHash;
            this.URI = entity.URI;
            this.HostName = entity.HostName;
            this.URIHash = entity.URIHash;
            this.Owner = entity.Owner;
            this.LastModifiedDate = entity.LastModifiedDate;
            this.CreatedDate = entity.CreatedDate;
            this.InventoryDate = entity.InventoryDate;
        }

        #endregion
    }
}
