/*
 * Thin helpers that give XNode operations DOM-style names such as FirstChild, AppendChild and
 * InnerText. Several of them log a Unity error and return null or an empty string when a node is
 * not the expected kind. LoadXML logs a load failure and rethrows it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using UnityEngine;

public static class XmlUtils {
	public static XDocument LoadXML(string xmlString) {
		try {
			// The reader is disposed when the block ends, after XDocument.Load has read the whole
			// document.
			using (var stringReader = MetroCallbacks.CreateXmlTextReader(xmlString)) {
				var doc = XDocument.Load(stringReader);
				return doc;
			}
		} catch (System.Exception ex) {
			Debug.LogError(ex.Message);
			// A bare throw rethrows the exception and keeps its original stack trace.
			throw;
		}
	}

	public static XNode FirstChild(XNode xml) {
		// Elements() skips text and comment nodes. First throws when there is no child element,
		// whereas LastChild returns null.
		if (xml is XContainer)
			return ((XContainer)xml).Elements().First();

		Debug.LogError("Node type not container");
		return null;
	}

	public static XNode LastChild(XNode xml) {
		if (xml is XContainer) {
			// LastNode can be a text or comment node, not only an element, and is null for an
			// empty container.
			var elm = ((XContainer)xml).LastNode;
			return elm;
		}

		Debug.LogError("Node type not container");
		return null;
	}

	public static XNode RemoveChild(XNode fromNode, XNode removedNode) {
		// A mismatched parent is only logged, and the node is still detached from whatever parent
		// it has. Remove throws if the node has no parent.
		if (removedNode.Parent != fromNode)
			Debug.LogError("RemoveChild error");
		removedNode.Remove();
		return removedNode;
	}

	public static string Name(XNode node) {
		// Uses LocalName, so any namespace is dropped from the result.
		if (node is XElement)
			return ((XElement)node).Name.LocalName;

		Debug.LogError("XmlUtils.Name unknown:" + node);
		return string.Empty;
	}

	public static List<XElement> ChildNodesList(XNode node) {
		if (node is XElement) {
			return ((XElement)node).Elements().ToList();
		}

		Debug.LogError("Case not handled");
		return null;
	}

	public static string InnerText(XNode node) {
		var xelement = node as XElement;
		if (xelement != null) {
			var text = new StringBuilder();
			// Joins text nodes at every depth in document order, so <a>x<b>y</b>z</a> gives "xyz".
			// CDATA nodes have a different NodeType and are left out.
			foreach (var descendantNode in xelement.DescendantNodes().Where(x => { return x.NodeType == XmlNodeType.Text; })) {
				text.Append(((XText)descendantNode).Value);
			}
			return text.ToString();
		}

		Debug.LogError("InnerText, XElement expected");
		return string.Empty;
	}

	public static XDeclaration CreateXmlDeclaration(string version, string encoding, string standalone) {
		return new XDeclaration(version, encoding, standalone);
	}

	public static XNode AppendChild(XNode parent, XNode newChild) {
		// A parent that is not a container is ignored without logging, and the child is returned
		// either way.
		if (parent is XContainer) {
			((XContainer)parent).Add(newChild);
		}
		return newChild;
	}

	public static XDocumentType CreateDocumentType(string name, string publicId, string systemId, string internalSubset) {
		return new XDocumentType(name, publicId, systemId, internalSubset);
	}

	public static XNode CreateNode(XmlNodeType type, string name, string namespaceURI) {
		// Only elements with a null namespace are created. Any other type, or an empty-string
		// namespace, logs and returns null.
		if (type == XmlNodeType.Element && namespaceURI == null)
		    return new XElement(name);

		Debug.LogError("CreateNode unhandled");
		return null;
	}

	public static XElement CreateElement(string name) {
		return new XElement(name);
	}

	static void DebugInnerXml(XNode n) {
		XmlReader reader = n.CreateReader();
		reader.MoveToContent();
		Debug.Log(reader.ReadInnerXml());
	}
}
