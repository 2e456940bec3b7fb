/*
 * Holds a reference to a resource URI record together with an integer offset and size. All three
 * are exposed as data members so they travel in service messages, and the type does nothing beyond
 * storing these values.
 */
using System.Runtime.Serialization;

namespace ResourceLoadBalancer.WebServices.Contracts.Data
{
    [DataContract]
    public class ChunkDataContract
    {
        #region member variables

        private ResourceURIDataContract location;
        private int offset;
        private int size;

        #endregion

        #region constructor

        /// <summary>
        /// Stores the arguments as given, with no range or null checks.
        /// </summary>
        public ChunkDataContract(ResourceURIDataContract location, int offset, int size)
        {
            this.location = location;
            this.size = size;
            this.offset = offset;
        }

        #endregion

        #region member properties

        [DataMember]
        public ResourceURIDataContract Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        [DataMember]
        public int Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        [DataMember]
        public int Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        #endregion
    }
}
