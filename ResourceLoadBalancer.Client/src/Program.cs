/*
 * Console entry point: it takes queue type, scan path and queue name from the first three
 * arguments, waits for a line of input, then runs the file-system or SharePoint scan. Any other
 * queue type does nothing.
 */
using System;

namespace ResourceLoadBalancer.Client
{
    class Program
    {
        static void Main(string[] args)
        {
            FileSystemScanner fsScanner = new FileSystemScanner();
            SharePointScanner spScanner = new SharePointScanner();

            string queueType = args[0];
            string scanPath = args[1];
            string queueName = args[2];

            Console.ReadLine();

            if (queueType == "FileSystem")
            {
                fsScanner.ConfigureQueuing(queueName);
                fsScanner.ScanResources(scanPath);
            }
            else if (queueType == "SharePoint")
            {
                spScanner.ScanResources(scanPath);
            }
        }
    }
}
