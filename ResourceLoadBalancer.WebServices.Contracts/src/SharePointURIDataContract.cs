/*
 * Holds three URL strings and converts them to and from a small XML document. The document has a
 * 1.0 declaration, a SharePointResourceURI root and one child element per URL, in site collection,
 * web, document order.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace ResourceLoadBalancer.WebServices.Contracts.Data
{
    [DataContract]
    public class SharePointURIDataContract
    {
        [DataMember]
        public string SiteCollectionURL { get; set; }

        [DataMember]
        public string WebURL { get; set; }

        [DataMember]
        public string DocumentURL { get; set; }

        public XmlDocument ConvertToXmlDocument()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // Passing null for encoding and standalone omits both attributes, giving a declaration
            // of just version 1.0.
            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", null, null);
            xmlDocument.AppendChild(xmlDeclaration);

            XmlElement sharePointURI = xmlDocument.CreateElement("SharePointResourceURI");
            xmlDocument.AppendChild(sharePointURI);

            XmlElement siteCollectionHref = xmlDocument.CreateElement("SiteCollectionURL");
            siteCollectionHref.InnerText = this.SiteCollectionURL;
            sharePointURI.AppendChild(siteCollectionHref);

            XmlElement webHref = xmlDocument.CreateElement("WebURL");
            webHref.InnerText = this.WebURL;
            sharePointURI.AppendChild(webHref);

            XmlElement documentHref = xmlDocument.CreateElement("DocumentURL");
            documentHref.InnerText = this.DocumentURL;
            sharePointURI.AppendChild(documentHref);

            return xmlDocument;
        }

        public void ConvertFromXmlDocument(XmlDocument document)
        {
            // Each value comes from the first element with that tag anywhere in the document, not
            // only under the root, so output of ConvertToXmlDocument reads back unchanged; if a
            // tag is absent, the indexer yields null and reading InnerText throws.
            this.SiteCollectionURL = document.GetElementsByTagName("SiteCollectionURL")[0].InnerText;
            this.WebURL = document.GetElementsByTagName("WebURL")[0].InnerText;
            this.DocumentURL = document.GetElementsByTagName("DocumentURL")[0].InnerText;
        }
    }
}
