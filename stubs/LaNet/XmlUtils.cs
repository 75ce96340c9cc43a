// Stands in for the maker's LaNet library (namespace LaNet.XmlUtils), which no registry serves:
// written from its callers in this tree. One message format for client and server:
//   <message>
//     <clientID/> <category/> <command/> <call_reff/> (Base64) <new_call_reff/> (Base64)
//     <row/> <cross_id/> <call_st_nr/>                          (written by xmlBaseMess)
//     <InfoElement> ... </InfoElement>, <Settings> ... </Settings>, ...   (AddNode)
//   </message>
// SetupBaseDoc(ctg) gives <message><category>ctg</category></message>; its nodes follow by AddNode.
using System.Linq;
using System.Xml;

namespace LaNet.XmlUtils
{
    /// <summary>Builds an outgoing message.</summary>
    public class xmlBuilder
    {
        public XmlDocument message { get; private set; }

        public xmlBuilder()
        {
            message = SetupBaseDoc(null);
        }

        public void xmlBaseMess(string clientID, string category, string command, byte[] call_ref, byte[] new_call_ref, int row, string cross_id, int call_st_nr)
        {
            message = SetupBaseDoc(category);
            XmlElement root = message.DocumentElement;
            root.PrependChild(Element(message, "clientID", clientID));
            root.AppendChild(Element(message, "command", command));
            root.AppendChild(Element(message, "call_reff", call_ref == null ? null : System.Convert.ToBase64String(call_ref)));
            root.AppendChild(Element(message, "new_call_reff", new_call_ref == null ? null : System.Convert.ToBase64String(new_call_ref)));
            root.AppendChild(Element(message, "row", row.ToString()));
            root.AppendChild(Element(message, "cross_id", cross_id));
            root.AppendChild(Element(message, "call_st_nr", call_st_nr.ToString()));
        }

        /// <summary>
        /// Adds child (with text value) under the first element named parent, made under the root when
        /// missing. attr, when given, goes on the child: an index as attribute Number, a type name as
        /// attribute type; parentAttr picks the parent the same way.
        /// </summary>
        public void AddNode(string parent, string parentAttr, string child, string attr, string value)
        {
            AddNode(message, parent, AttrName(parentAttr), parentAttr, null, child, AttrName(attr), attr, value);
        }

        public static XmlDocument SetupBaseDoc(string category)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("message"));
            if (category != null) doc.DocumentElement.AppendChild(Element(doc, "category", category));
            return doc;
        }

        /// <summary>
        /// Adds child[@childAttr=childAttrValue] with text value under the first
        /// parent[@parentAttr=parentAttrValue]; a missing parent is made under the first element named
        /// holder, or under the root when holder is null or absent.
        /// </summary>
        public static void AddNode(XmlDocument doc, string parent, string parentAttr, string parentAttrValue, string holder,
            string child, string childAttr, string childAttrValue, string value)
        {
            XmlElement p = (XmlElement)doc.SelectSingleNode("//" + Step(parent, parentAttr, parentAttrValue));
            if (p == null)
            {
                p = doc.CreateElement(parent);
                if (parentAttr != null) p.SetAttribute(parentAttr, parentAttrValue);
                XmlNode h = holder == null ? null : doc.SelectSingleNode("//" + holder);
                (h ?? doc.DocumentElement).AppendChild(p);
            }
            XmlElement c = Element(doc, child, value);
            if (childAttr != null) c.SetAttribute(childAttr, childAttrValue);
            p.AppendChild(c);
        }

        private static string AttrName(string attr)
        {
            if (attr == null) return null;
            return attr.Length > 0 && attr.All(char.IsDigit) ? "Number" : "type";
        }

        private static XmlElement Element(XmlDocument doc, string name, string text)
        {
            XmlElement e = doc.CreateElement(name);
            if (text != null) e.InnerText = text;
            return e;
        }

        internal static string Step(string name, string attr, string attrValue)
        {
            return attr == null ? name : name + "[@" + attr + "='" + attrValue + "']";
        }
    }

    /// <summary>A received message with its base fields read out (null when absent).</summary>
    public class xmlParser
    {
        public XmlDocument clientMessage { get; private set; }
        public string clientID { get; private set; }
        public string category { get; private set; }
        public string command { get; private set; }
        public string call_reff { get; private set; }
        public string cross_id { get; private set; }

        public string UserID { get; private set; }
        public string UserName { get; private set; }
        public string MyExt { get; private set; }
        public string Exts { get; private set; }
        public string Groups { get; private set; }
        public string AllowedExts { get; private set; }
        public string AllowedGroups { get; private set; }

        public xmlParser(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            clientMessage = doc;
            clientID = Base("clientID");
            category = Base("category");
            command = Base("command");
            call_reff = Base("call_reff");
            cross_id = Base("cross_id");
        }

        private string Base(string name)
        {
            return clientMessage.DocumentElement.SelectSingleNode(name)?.InnerText;
        }

        /// <summary>
        /// Reads the user part of an EXT message: Settings/UserID, UserName, MyExt, and the lists
        /// Settings/Exts, Groups, AllowedExts, AllowedGroups (their children's texts joined by ':';
        /// "" when absent).
        /// </summary>
        public void ParseSettings()
        {
            UserID = FindNode("Settings", null, null, "UserID", null, null);
            UserName = FindNode("Settings", null, null, "UserName", null, null);
            MyExt = FindNode("Settings", null, null, "MyExt", null, null);
            Exts = List("Exts");
            Groups = List("Groups");
            AllowedExts = List("AllowedExts");
            AllowedGroups = List("AllowedGroups");
        }

        private string List(string name)
        {
            XmlNode n = clientMessage.SelectSingleNode("//Settings/" + name);
            if (n == null) return string.Empty;
            XmlNodeList items = n.SelectNodes("*");
            return items.Count == 0 ? n.InnerText : string.Join(":", items.Cast<XmlNode>().Select(i => i.InnerText));
        }

        public string FindNode(string node, string nodeAttr, string nodeAttrValue, string child, string childAttr, string childAttrValue)
        {
            return FindNode(clientMessage, node, nodeAttr, nodeAttrValue, child, childAttr, childAttrValue);
        }

        /// <summary>
        /// Inner text of the first node[@nodeAttr=value]/child[@childAttr=value] anywhere in doc (of the
        /// node itself when child is null); null when absent.
        /// </summary>
        public static string FindNode(XmlDocument doc, string node, string nodeAttr, string nodeAttrValue, string child, string childAttr, string childAttrValue)
        {
            if (doc == null || node == null) return null;
            string path = "//" + xmlBuilder.Step(node, nodeAttr, nodeAttrValue);
            if (child != null) path += "/" + xmlBuilder.Step(child, childAttr, childAttrValue);
            return doc.SelectSingleNode(path)?.InnerText;
        }
    }
}
