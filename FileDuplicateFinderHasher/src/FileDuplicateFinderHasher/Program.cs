/*
 * Entry point that reads a data source type and a queue name from the command line. It drains that
 * queue with the matching hasher, then removes the queue's configuration.
 */
using ResourceLoadBalancer.WebServices.Clients.Helpers;
using ResourceLoadBalancer.WebServices.Contracts.Data;
using ResourceLoadBalancer.Client;

namespace FileDuplicateFinderHasher
{
    class Program
    {
        static void Main(string[] args)
        {
            string datasourceType = "";
            string queueName = "";
            FileSystemHasher fileSystemHasher;
            SharePointHasher sharePointHasher;

            // With fewer than two arguments the type stays empty and neither branch runs, so the
            // program exits without contacting the service.
            if (args.Length > 1 && args[0] != null)
            {
                datasourceType = args[0];
                queueName = args[1];
            }
            
            if (datasourceType == "FileSystem")
            {
                fileSystemHasher = new FileSystemHasher();
                fileSystemHasher.ProcessResourceQueue(queueName);
                fileSystemHasher.DeconfigureQueuing(queueName);
            }
            else if (datasourceType == "SharePoint")
            {                
                sharePointHasher = new SharePointHasher();
                sharePointHasher.ProcessResourceQueue(queueName);
                sharePointHasher.DeconfigureQueuing(queueName);
            }
        }
    }
}
