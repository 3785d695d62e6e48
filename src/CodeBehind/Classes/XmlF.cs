/*
 * Offers XPath-based helpers that make a target XmlDocument match a template. ReplaceNode compares
 * a node by its outer XML and swaps in an imported copy from the template. It builds missing
 * ancestors with CreateNode, which places each new element after the nearest preceding template
 * sibling also found in the target, and copies a preceding comment. GetXPath turns a template node
 * into a path keyed by its name, key or path attribute, which CreateNode and
 * GetPreviousSiblingElement use to find matching nodes in the target. The remaining helpers read
 * and write attributes and appSettings values and detect protected sections.
 */
using System;
using System.Xml;

namespace MaPSetup.CodeBehind.Classes
{
    public static class XmlF
    {
        public static XmlNode CreateNode(XmlDocument cil, string node_path, XmlNamespaceManager nsmgr, XmlDocument vzor,
            XmlNamespaceManager nsmgr_vzor)
        {
            XmlNode cilnode = null;
            XmlNode vzornode = null;
            XmlNode node = cil;
            string xpath = "";
            bool doSearch = true; // prvni pruchod kdy se vyhledava ekvivalentni uzel podle vzoru
            // The leading "/" yields an empty first piece, which the loop skips.
            string[] nodes = node_path.Split('/');

            // projde jednotlive uzly v node_path
            for (int iNd = 0; iNd < nodes.Length; iNd++)
            {
                if (string.IsNullOrEmpty(nodes[iNd]))
                    continue;

                xpath += "/" + nodes[iNd];

                // Checks whether the path built so far, for example "/configuration/appSettings",
                // already exists in the target.
                if (nsmgr == null) cilnode = cil.SelectSingleNode(xpath);
                else cilnode = cil.SelectSingleNode(xpath, nsmgr);

                if (cilnode == null)
                {
                    string elemname = nodes[iNd];
                    // smaze filtry
                    int n = elemname.IndexOf('[');
                    if (n > 0) elemname = elemname.Substring(0, n);
                    // smaze namespace
                    n = elemname.IndexOf(':');
                    // Drops the prefix, so "ab:assemblyBinding" becomes "assemblyBinding", created
                    // with no namespace.
                    if (n > 0) elemname = elemname.Substring(elemname.IndexOf(':') + 1);

                    XmlElement elem = cil.CreateElement(elemname);

                    string vzorkomentar = null;
                    XmlNode prednode = null;
                    if (doSearch && vzor != null)
                    {
                        // The template is searched only for the first missing step. Deeper steps
                        // are children of the element just created, so they are simply appended.
                        doSearch = false;
                        if (nsmgr_vzor == null) vzornode = vzor.SelectSingleNode(xpath);
                        else vzornode = vzor.SelectSingleNode(xpath, nsmgr_vzor);

                        string prednode_path = null;
                        if (vzornode != null && vzornode.PreviousSibling != null)
                        {
                            // najde predchudce, ktery existuje i v cili, a zjisti jeho umisteni
                            var vzorprednode = GetPreviousSiblingElement(vzornode, cil);
                            if (vzorprednode != null) prednode_path = GetXPath(vzorprednode);

                            //jeste se overi komentar u precedence
                            if (vzornode.PreviousSibling.NodeType == XmlNodeType.Comment &&
                                vzornode.PreviousSibling != vzorprednode)
                                vzorkomentar = vzornode.PreviousSibling.Value;
                        }

                        if (!string.IsNullOrEmpty(prednode_path))
                        {
                            if (nsmgr == null)
                                prednode = cil.SelectSingleNode(prednode_path);
                            else
                                prednode = cil.SelectSingleNode(prednode_path, nsmgr);
                        }
                    }

                    // Inserts after the matched anchor to keep the template's order, and otherwise
                    // appends at the end of the parent.
                    if (prednode != null) //vzor
                        cilnode = prednode.ParentNode.InsertAfter(elem, prednode);
                    else
                        cilnode = node.AppendChild(elem);

                    // Comments containing '<', such as commented-out XML, are not copied.
                    if (!string.IsNullOrEmpty(vzorkomentar) && !vzorkomentar.Contains("<"))
                    {
                        // pridani komentare pokud neobsahuje < (xml)
                        XmlComment cilkomentar = cil.CreateComment(vzorkomentar);
                        elem.ParentNode.InsertBefore(cilkomentar, elem);
                    }
                } // if node==null

                node = cilnode; // posun seznam uzlu na dalsi uroven
            } //for uzly z XPath

            return cilnode;
        } // CreateNode

        /// <summary>
        /// Steps backward through the template node's siblings and returns the first whose GetXPath
        /// path also selects a node in the target, or null if none does.
        /// </summary>
        private static XmlNode GetPreviousSiblingElement(XmlNode vzornode, XmlDocument cil)
        {
            XmlNode vzorprednode = null;
            while (vzornode != null && vzornode.PreviousSibling != null)
            {
                string vzorprednode_path = GetXPath(vzornode.PreviousSibling);
                XmlNode cilprednode = cil.SelectSingleNode(vzorprednode_path);
                if (cilprednode != null)
                {
                    vzorprednode = vzornode.PreviousSibling;
                    break;
                }
                vzornode = vzornode.PreviousSibling;
            }

            return vzorprednode;
        } //GetPreviousSiblingElement

        /// <summary>
        /// Returns true when the target changed. If neither document has the node, it returns
        /// false. If only the target has it, the first match is removed. Otherwise the target node,
        /// created first if missing, is replaced when its outer XML text differs, so attribute
        /// order or spacing alone counts as a change.
        /// </summary>
        public static bool ReplaceNode(XmlDocument vzor, XmlNamespaceManager nsmgr_vzor, XmlDocument cil,
            XmlNamespaceManager nsmgr_cil, string node_path)
        {
            var vzornode = vzor.SelectSingleNode(node_path, nsmgr_vzor);
            var cilnode = cil.SelectSingleNode(node_path, nsmgr_cil);
            if (vzornode == null)
            {
                if (cilnode == null) return false;
                
                cilnode.ParentNode.RemoveChild(cilnode);
                return true;
            }

            if (cilnode == null)
                cilnode = CreateNode(cil, node_path, nsmgr_cil, vzor, nsmgr_vzor);

            string vzornodetext = vzornode.OuterXml;
            string nodetext = cilnode.OuterXml;
            if (vzornodetext.CompareTo(nodetext) != 0)
            {
                // ImportNode makes a deep copy owned by the target document, which is required
                // before it can be inserted there.
                cilnode.ParentNode.ReplaceChild(cil.ImportNode(vzornode, true), cilnode);
                return true;
            }

            return false;
        } // XmlReplaceNode

        /// <summary>
        /// Copies one attribute value from the template node. It returns false when the template
        /// lacks the node or the attribute, and never removes attributes. A missing target node is
        /// copied whole through ReplaceNode, and true is returned even if that changed nothing.
        /// </summary>
        public static bool ReplaceAttribute(XmlDocument vzor, XmlNamespaceManager nsmgr_vzor, XmlDocument cil,
            XmlNamespaceManager nsmgr_cil, string node_path, string attribute)
        {
            var vzornode = vzor.SelectSingleNode(node_path, nsmgr_vzor);
            var cilnode = cil.SelectSingleNode(node_path, nsmgr_cil);
            if (vzornode == null)
                return false;

            if (cilnode == null)
            {
                ReplaceNode(vzor, nsmgr_vzor, cil, nsmgr_cil, node_path);
                return true;
            }

            string vzorvalue = GetAttribute(vzornode, attribute);
            string value = GetAttribute(cilnode, attribute);
            // A missing target attribute compares as "", so it is added whenever the template
            // value is non-empty.
            if (vzorvalue != null && Encryptor.NullToEmptyElseToString(vzorvalue).CompareTo(Encryptor.NullToEmptyElseToString(value)) != 0)
            {
                SetAttribute(cilnode, attribute, vzorvalue);
                return true;
            }

            return false;
        } //XmlReplaceAttribute

        /// <summary>
        /// Returns null for nodes without an attribute collection, such as comments, and for absent
        /// attributes.
        /// </summary>
        public static string GetAttribute(XmlNode node, string attribute)
        {
            if (node.Attributes == null)
            {
                return null;
            }

            XmlAttribute atribute = node.Attributes[attribute];
            if (atribute == null)
                return null;

            return atribute.Value;
        } //XmlGetAttribute

        /// <summary>
        /// Adds the attribute when absent. The node needs an attribute collection, as elements
        /// have.
        /// </summary>
        public static void SetAttribute(XmlNode node, string attribute, string value)
        {
            XmlAttribute atribute = node.Attributes[attribute];
            if (atribute == null)
            {
                atribute = node.OwnerDocument.CreateAttribute(attribute);
                node.Attributes.Append(atribute);
            }

            atribute.Value = value;
        } //XmlSetAttribute

        /// <summary>
        /// Sets an add element's value, creating /configuration, appSettings and the element as
        /// needed with no template, each appended at the end. The key attribute is set explicitly
        /// because CreateNode drops the predicate.
        /// </summary>
        public static void SetAppSetings(XmlDocument doc, string key, string value)
        {
            string node_path = "/configuration/appSettings/add[@key=\"" + key + "\"]";
            XmlNode node = doc.SelectSingleNode(node_path);
            if (node == null)
            {
                node = CreateNode(doc, node_path, null, null, null);
                SetAttribute(node, "key", key);
            }

            SetAttribute(node, "value", value);
        } //XmlSetAppSetings

        /// <summary>
        /// Returns null when the key or its value attribute is missing.
        /// </summary>
        public static string GetAppSetings(XmlDocument doc, string key)
        {
            string result = null;
            string node_path = @"/configuration/appSettings/add[@key=""" + key + @"""]";
            XmlNode node = doc.SelectSingleNode(node_path);
            if (node != null)
            {
                result = GetAttribute(node, "value");
            }

            return result;
        } //XmlGetAppSetings

        /// <summary>
        /// Treats a section as protected when it has a non-empty configProtectionProvider
        /// attribute.
        /// </summary>
        public static bool IsCrypted(XmlDocument doc, string node_path)
        {
            bool result = false;
            XmlNode node = doc.SelectSingleNode(node_path);
            if (node != null)
            {
                result = !string.IsNullOrEmpty(GetAttribute(node, "configProtectionProvider"));
            }

            return result;
        } //IsCrypted

        public static string GetXPath(XmlNode node)
        {
            if (node.NodeType == XmlNodeType.Attribute)
            {
                return GetXPath(((XmlAttribute) node).OwnerElement) + "/@" + node.Name;
            }
            else 
            {
                // The document and parentless nodes contribute "", so the root element becomes
                // "/configuration".
                if ((node.ParentNode == null) || (node.NodeType == XmlNodeType.Document)) { return ""; }

                string q = string.Empty;
                if (node.NodeType == XmlNodeType.Comment)
                {
                    // Selects the first comment under the same parent whose text contains this
                    // one's.
                    q = "comment()[contains(., " + Literal(node.Value) + ")]";
                }
                else if (node.NodeType == XmlNodeType.Element)
                {
                    string filter = GetAttribute(node, "name");
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter = "[@name=" + Literal(filter) + "]";
                    }
                    else
                    {
                        filter = GetAttribute(node, "key");
                        if (!string.IsNullOrEmpty(filter))
                        {
                            filter = "[@key=" + Literal(filter) + "]";
                        }
                        else
                        {
                            filter = GetAttribute(node, "path");
                            if (!string.IsNullOrEmpty(filter))
                            {
                                filter = "[@path=" + Literal(filter) + "]";
                            }
                        }
                    }
                    q = node.Name;
                    if (!string.IsNullOrEmpty(filter))
                    {
                        q += filter;
                    }
                }

                return GetXPath(node.ParentNode) + "/" + q;
            }
        } //GetXPath

        /// <summary>
        /// An XPath string literal of text: in quotes it does not hold, or joined with concat()
        /// when it holds both kinds.
        /// </summary>
        private static string Literal(string text)
        {
            if (!text.Contains("\"")) return "\"" + text + "\"";
            if (!text.Contains("'")) return "'" + text + "'";
            // Text holding both quote kinds is split at each double quote: a"b'c becomes
            // concat("a", '"', "b'c").
            return "concat(\"" + text.Replace("\"", "\", '\"', \"") + "\")";
        } //Literal
    } // XmlF
} // namespace
