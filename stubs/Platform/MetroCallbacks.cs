// Stand-in for the platform's XML reader (MetroCallbacks of the Windows Store build): hands on to
// System.Xml.
using System.IO;
using System.Xml;

public static class MetroCallbacks
{
	public static XmlReader CreateXmlTextReader(string xml)
	{
		return new XmlTextReader(new StringReader(xml));
	}
}
