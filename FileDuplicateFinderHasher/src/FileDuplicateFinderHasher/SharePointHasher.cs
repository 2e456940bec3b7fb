/*
 * Drains a SharePoint queue from the load balancer service. Each listed document is downloaded and
 * its bytes are hashed, and the resulting hash and location records go to the base class for
 * batched submission. Unlike the file system hasher, it does not check whether the service is
 * available first, and hostName comes from the base constructor.
 */
using System;

using Microsoft.SharePoint;

using ResourceLoadBalancer.Client;
using ResourceLoadBalancer.WebServices.Contracts.Data;

namespace FileDuplicateFinderHasher
{
    public class SharePointHasher : FileHasher
    {
        private static int BATCH_SIZE = 100;

        private static string SHAREPOINT_QUEUE_TYPE = "SharePoint";

        public SharePointHasher()
        { 
        }

        /// <summary>
        /// Passes the SharePoint queue type so the base overload tells the service which kind of
        /// queue to remove.
        /// </summary>
        public void DeconfigureQueuing(string queueName)
        {
            this.queueName = queueName;

            DeconfigureQueuing(SHAREPOINT_QUEUE_TYPE, queueName);
        }

        public void ProcessResourceQueue(string queueName)
        {
            this.queueName = queueName;

            // The loop ends when the service returns an entry with a null DocumentURL. This fetch
            // takes no host or queue arguments, so queueName is only stored in the field.
            SharePointURIDataContract sharePointResourceURI = serviceClient.GetQueuedSharePointResourceURI();
            while (sharePointResourceURI.DocumentURL != null)
            {
                HashResource(sharePointResourceURI);

                Console.WriteLine(sharePointResourceURI.DocumentURL);

                sharePointResourceURI = serviceClient.GetQueuedSharePointResourceURI();

                if (Resources.Count == BATCH_SIZE)
                {
                    SubmitResources(BATCH_SIZE);
                }

                if (ResourcesURI.Count == BATCH_SIZE)
                {
                    SubmitResourceURIs(BATCH_SIZE);
                }
            }

            SubmitResources(BATCH_SIZE);
            SubmitResourceURIs(BATCH_SIZE);
        }

        public void HashResource(SharePointURIDataContract sharePointResourceURI)
        {
            MD5Utility md5Utility = new MD5Utility();
            ResourceURIDataContract resourceURI = new ResourceURIDataContract();
            
            // Entries missing any of the three URLs are skipped without a message and add no
            // records.
            if (sharePointResourceURI.SiteCollectionURL != null && sharePointResourceURI.WebURL != null && sharePointResourceURI.DocumentURL != null)
            {
                // Opening the site, web and file happens outside the try, so a failure here
                // propagates out of ProcessResourceQueue. Once they are opened, both objects are
                // disposed in finally whatever the hashing does.
                SPSite siteCollection = new SPSite(sharePointResourceURI.SiteCollectionURL);
                SPWeb web = siteCollection.OpenWeb(sharePointResourceURI.WebURL);
                SPFile file = web.GetFile(sharePointResourceURI.DocumentURL);
                
                string url = sharePointResourceURI.DocumentURL;

                try
                {
                    ResourceDataContract resource = md5Utility.CalculateMD5Hash(file.OpenBinary());

                    resourceURI.ResourceHash = resource.Hash;
                    resourceURI.URI = url;
                    resourceURI.HostName = hostName;
                    // URIHash is the MD5 of the file's Url property, while URI keeps the queued
                    // DocumentURL text.
                    resourceURI.URIHash = md5Utility.CalculateMD5Hash(file.Url);
                    resourceURI.Owner = file.ModifiedBy.LoginName;
                    resourceURI.LastModifiedDate = file.TimeLastModified;
                    resourceURI.CreatedDate = file.TimeCreated;
                    resourceURI.InventoryDate = DateTime.Now;

                    // ResourceHash was copied from resource.Hash, so both tests agree and the
                    // lists get both records or neither. The failure text appears only if hashing
                    // the downloaded bytes threw.
                    if (resource.Hash != "Unable to access file") Resources.Add(resource);
                    if (resourceURI.ResourceHash != "Unable to access file") ResourcesURI.Add(resourceURI);
                }
                catch (Exception e)
                {
                    Console.WriteLine("An exception was encountered for the URL: " + url);
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    siteCollection.Dispose();
                    web.Dispose();
                }
            }
        }
    }
}
