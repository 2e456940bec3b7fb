/*
 * Carries a resource's hash string and 64-bit byte count between callers and the service. When the
 * layer below needs them, it maps both values onto a new data-access Resource entity.
 */
using System.Runtime.Serialization;

namespace ResourceLoadBalancer.WebServices.Contracts.Data
{
    [DataContract]
    public class ResourceDataContract
    {
        #region member variables

        private string hash;
        private long sizeInBytes;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ResourceDataContract()
        {
            // The empty hash and zero size apply only to instances built in code, because
            // DataContractSerializer does not run this constructor when deserializing.
            hash = "";
            sizeInBytes = 0;
        }

        #endregion

        #region public member properties

        [DataMember]
        public string Hash
        {
            get { return this.hash; }
            set { this.hash = value; }
        }

        [DataMember]
        public long SizeInBytes
        {
            get { return this.sizeInBytes; }
            set { this.sizeInBytes = value; }
        }

        #endregion

        #region public members

        /// <summary>
        /// Returns a fresh entity on each call, holding copies of the two values.
        /// </summary>
        public DataAccess.Resource ConvertDataContractToEntity()
        {
            DataAccess.Resource returnEntity = new DataAccess.Resource();
            returnEntity.Hash = this.Hash;
            returnEntity.SizeInBytes = this.SizeInBytes;

            return returnEntity;
        }

        #endregion        
    }
}
