/*
 * Holds a settable list of resource URI locations and offers SplitIOTask, which builds and returns
 * a new, empty chunk list on every call without reading those locations.
 */
using System.Collections.Generic;
using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace ResourceLoadBalancer.Client
{
    public class FileSystemLoadBalancer
    {
        private IList<ResourceURIDataContract> locations;

        public FileSystemLoadBalancer()
        {

        }

        public IList<ResourceURIDataContract> Locations
        {
            get { return locations; }
            set { locations = value; }
        }

        public IList<ChunkDataContract> SplitIOTask()
        {
            IList<ChunkDataContract> chunks = new List<ChunkDataContract>();


            return chunks;
        }
    }
}
