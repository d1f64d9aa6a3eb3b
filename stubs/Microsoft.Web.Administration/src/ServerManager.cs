// Stand-in for Microsoft.Web.Administration (IIS configuration): the server manager. It loads the
// file named by IIS_APPLICATIONHOST_CONFIG (default applicationHost.config in the current
// directory), shaped like IIS's applicationHost.config, and writes it back on CommitChanges. Every
// other object wraps its element in the loaded document, so a change is saved only by a commit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.Web.Administration
{
	public class ServerManager : IDisposable
	{
		private readonly string m_path;
		private readonly XmlDocument m_doc = new XmlDocument();

		public ServerManager()
		{
			string path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG");
			m_path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "applicationHost.config" : path);
			m_doc.LoadXml(File.Exists(m_path) ? File.ReadAllText(m_path) : "<configuration />");
			XmlElement host = Xml.Child(m_doc.DocumentElement, "system.applicationHost");
			ApplicationPools = new ApplicationPoolCollection(Xml.Child(host, "applicationPools"));
			Sites = new SiteCollection(Xml.Child(host, "sites"));
		}

		public SiteCollection Sites { get; }
		public ApplicationPoolCollection ApplicationPools { get; }

		public void CommitChanges()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(m_path));
			m_doc.Save(m_path);
		}

		public void Dispose() { }
	}

	internal static class Xml
	{
		public static IEnumerable<XmlElement> Children(XmlElement parent, string name) => parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name);
		public static XmlElement Child(XmlElement parent, string name) => Children(parent, name).FirstOrDefault() ?? Add(parent, name);

		public static XmlElement Add(XmlElement parent, string name, params string[] attributes)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			for (int i = 0; i < attributes.Length; i += 2)
			{
				element.SetAttribute(attributes[i], attributes[i + 1]);
			}
			return (XmlElement)parent.AppendChild(element);
		}
	}
}
