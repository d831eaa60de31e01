/*
 * Turns an XML document rooted at Skipper into a SkipperXmlObject. The result holds the
 * General/Date text, one SkipperNews per NewsList/news element and one SkipperUpgrade per
 * UpgradeList/upgradeTask element. The two list sections are optional, but the date and every
 * attribute read are required. A missing one makes the parse throw, and the single catch turns
 * that into null, so callers get either a complete object or null.
 */
using System;
using System.Security;
using System.Xml;
using System.Collections.Generic;

namespace GALTAVEX
{
    /// <summary>
    /// ParseByXMLDocument fills date, news and link; it does not set id.
    /// </summary>
    public class SkipperNews
    {
        public int id { get; set; }
        public string date { get; set; }
        public string news { get; set; }
        public string link { get; set; }

        public SkipperNews()
        { }
    }

    /// <summary>
    /// One upgrade entry taken from the feed.
    /// </summary>
    public class SkipperUpgrade
    {
        public string date { get; set; }
        public string system { get; set; }
        public string partNo { get; set; }
        public string description { get; set; }
        public string version { get; set; }
        public string link { get; set; }
        public string changes { get; set; }
        public string downloadDir { get; set; }

        public SkipperUpgrade()
        { }
    }

    public class SkipperXmlObject
    {
        public string date { get; set; }
        public List<SkipperNews> NewsList { get; set; }   // News list that founded in current XML file
        public List<SkipperUpgrade> UpgradeList { get; set; } // Upgrade list that founded in current XML file

        /// <summary>
        /// Both lists start empty, so a document without NewsList or UpgradeList still yields empty
        /// lists rather than null ones.
        /// </summary>
        public SkipperXmlObject()
        {
            NewsList = new List<SkipperNews>();
            UpgradeList = new List<SkipperUpgrade>();
        }
    }

    public static class SkipperInfoXmlParser
    {
        /// <summary>
        /// Any exception discards the partly built object and returns null. This includes a null
        /// doc and an absent attribute, where GetNamedItem returns null and .Value throws.
        /// </summary>
        public static SkipperXmlObject ParseByXMLDocument(XmlDocument doc)
        {
            SkipperXmlObject obj = new SkipperXmlObject();

            try
            {
                XmlNode generalNode = doc.SelectSingleNode("/Skipper/General");
                obj.date = generalNode.SelectSingleNode("Date").InnerText;

                XmlNode newsNode = doc.SelectSingleNode("/Skipper/NewsList");
                if (newsNode != null)
                {
                    XmlNodeList innerNodeList = newsNode.SelectNodes("news");

                    if (innerNodeList != null)
                    {
                        foreach (XmlNode child in innerNodeList)
                        {
                            SkipperNews s = new SkipperNews();

                            s.date = child.Attributes.GetNamedItem("Date").Value;
                            s.news = child.Attributes.GetNamedItem("Message").Value;
                            s.link = child.Attributes.GetNamedItem("Link").Value;
                            obj.NewsList.Add(s);
                        }
                    }
                }

                XmlNode upgradeNode = doc.SelectSingleNode("/Skipper/UpgradeList");
                if (upgradeNode != null)
                {
                    // Child elements with any other name are ignored. Each upgradeTask must carry
                    // all eight attributes read below.
                    XmlNodeList upgradeNodeList = upgradeNode.SelectNodes("upgradeTask");

                    if (upgradeNodeList != null)
                    {
                        foreach(XmlNode child in upgradeNodeList)
                        {
                            SkipperUpgrade upgrade = new SkipperUpgrade();
                            upgrade.date = child.Attributes.GetNamedItem("Date").Value;
                            upgrade.system = child.Attributes.GetNamedItem("System").Value;
                            upgrade.partNo = child.Attributes.GetNamedItem("PartNo").Value;
                            upgrade.description = child.Attributes.GetNamedItem("Description").Value;
                            upgrade.version = child.Attributes.GetNamedItem("Version").Value;
                            upgrade.link = child.Attributes.GetNamedItem("Link").Value;
                            upgrade.changes = child.Attributes.GetNamedItem("Changes").Value;
                            upgrade.downloadDir = child.Attributes.GetNamedItem("DownloadDir").Value;
                            obj.UpgradeList.Add(upgrade);
                        }
                    }
                }

            }
            catch
            {
                return null;
            }
            return obj;
        }
    }
}
