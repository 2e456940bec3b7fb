/*
 * Walks every web of a SharePoint site collection and queues each item of each visible document
 * library with the service, making one call per item rather than batching. Each record carries the
 * item's encoded absolute URL, the site collection URL given by the caller and the web's
 * server-relative URL. DownloadFile is a separate helper that fetches a URL's bytes using the
 * process's network credentials.
 */
using System;
using ResourceLoadBalancer.WebServices.Contracts.Data;

using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Net;

namespace ResourceLoadBalancer.Client
{
    public class SharePointScanner : FileScanner
    {
        private static string SHAREPOINT_QUEUE_TYPE         = "SharePoint";

        private IList<SPFile> filesInfo = null;

        public SharePointScanner()
            : base()
        {
            filesInfo = new List<SPFile>();
        }

        public IList<SPFile> FilesInfo
        {
            get { return filesInfo; }
            set { filesInfo = value; }
        }

        public void ConfigureQueuing(string queueName)
        {
            ConfigureQueuing(SHAREPOINT_QUEUE_TYPE, queueName);
        }

        public void GetFiles(string url)
        {
            SPSite site = new SPSite(url);
            SPWebCollection websCollection = site.AllWebs;

            SharePointURIDataContract resourceURI = new SharePointURIDataContract();

            foreach (SPWeb web in websCollection)
            {
                Console.WriteLine("Web:" + web.Url);

                foreach (SPList list in web.Lists)
                {
                    Console.WriteLine("List:" + list.Title);

                    // The try covers one list at a time, so a failure inside one library skips its
                    // remaining items while scanning moves on to the next list.
                    try
                    {
                        // Only visible document libraries are scanned; other list types and hidden
                        // libraries are passed over.
                        if (list.BaseType == SPBaseType.DocumentLibrary && !list.Hidden)
                        {
                            foreach (SPListItem item in list.Items)
                            {
                                Console.WriteLine("Item adding to scan:" + item.Url);

                                resourceURI.DocumentURL = item["EncodedAbsUrl"].ToString();
                                resourceURI.SiteCollectionURL = url;
                                resourceURI.WebURL = web.ServerRelativeUrl;

                                QueueResourceURI(resourceURI);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        public void QueueResourceURI(SharePointURIDataContract resourceURI)
        {
            // Each item goes straight to the service with nothing held back, and any exception
            // here propagates to the per-list catch in GetFiles.
            serviceClient.QueueSharePointResourceURI(resourceURI);
        }

        public void ScanResources(string path)
        {
            GetFiles(path);
        }

        public byte[] DownloadFile(string url)
        {
            Byte[] content = null;

            WebClient webClient = new WebClient();
            // Authenticates as the account the process runs under.
            webClient.Credentials = CredentialCache.DefaultNetworkCredentials;

            try
            {
            	Console.WriteLine("Downloading: " + url);
            	content = webClient.DownloadData(url);
            }
            catch(Exception ex)
            {
            	Console.WriteLine("An exception was encountered for the URL: " + url);
            	Console.WriteLine(ex.Message);
            }

            // Null when the download failed, after the URL and error message were written to the
            // console.
            return content;
        }
    }
}
