/*
 * Declares a scanner class whose constructor does nothing and which has no other members.
 */
namespace ResourceLoadBalancer.Client
{
    public class SQLServerScanner
    {
        public SQLServerScanner()
        {

        }
    }
}
