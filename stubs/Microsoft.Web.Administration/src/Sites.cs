// Stand-in for Microsoft.Web.Administration (IIS configuration): sites, their bindings, their
// applications and those applications' virtual directories, wrapping their elements (<site>,
// <binding>, <application>, <virtualDirectory>) in applicationHost.config. Application and virtual
// directory paths compare case-insensitively, as in IIS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;

namespace Microsoft.Web.Administration
{
	public class SiteCollection : IEnumerable<Site>
	{
		private readonly XmlElement m_element;
		internal SiteCollection(XmlElement element) => m_element = element;
		public int Count => Enumerable.Count(this);
		public Site this[int index] => this.ElementAt(index);
		public Site this[string name] => this.FirstOrDefault(s => s.Name == name);

		public IEnumerator<Site> GetEnumerator() => Xml.Children(m_element, "site").Select(e => new Site(e)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Site
	{
		private readonly XmlElement m_element;
		internal Site(XmlElement element) => m_element = element;
		public string Name => m_element.GetAttribute("name");
		public BindingCollection Bindings => new BindingCollection(Xml.Child(m_element, "bindings"));
		public ApplicationCollection Applications => new ApplicationCollection(m_element);
	}

	public class BindingCollection : IEnumerable<Binding>
	{
		private readonly XmlElement m_element;
		internal BindingCollection(XmlElement element) => m_element = element;
		public Binding Add(string bindingInformation, string bindingProtocol) => new Binding(Xml.Add(m_element, "binding", "protocol", bindingProtocol, "bindingInformation", bindingInformation));
		public IEnumerator<Binding> GetEnumerator() => Xml.Children(m_element, "binding").Select(e => new Binding(e)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Binding
	{
		private readonly XmlElement m_element;
		internal Binding(XmlElement element) => m_element = element;
		public string Protocol => m_element.GetAttribute("protocol");
		public string BindingInformation => m_element.GetAttribute("bindingInformation");
		public string Host => BindingInformation.Substring(BindingInformation.LastIndexOf(':') + 1);

		public IPEndPoint EndPoint
		{
			get
			{
				// "address:port:host"; an IPv6 address holds colons of its own (in brackets).
				string info = BindingInformation.Substring(0, BindingInformation.LastIndexOf(':'));
				int colon = info.LastIndexOf(':');
				string address = info.Substring(0, colon).Trim('[', ']');
				int port = int.Parse(info.Substring(colon + 1), CultureInfo.InvariantCulture);
				return new IPEndPoint(address == "*" ? IPAddress.Any : IPAddress.Parse(address), port);
			}
		}
	}

	public class ApplicationCollection : IEnumerable<Application>
	{
		private readonly XmlElement m_site;
		internal ApplicationCollection(XmlElement site) => m_site = site;
		public Application this[string path] => this.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));

		public Application Add(string path, string physicalPath)
		{
			if (this[path] != null)
			{
				throw new ArgumentException("An application with the path '" + path + "' already exists.", nameof(path));
			}
			XmlElement element = Xml.Add(m_site, "application", "path", path);
			Xml.Add(element, "virtualDirectory", "path", "/", "physicalPath", physicalPath);
			return new Application(element);
		}

		public void Remove(Application application) => m_site.RemoveChild(application.Element);
		public IEnumerator<Application> GetEnumerator() => Xml.Children(m_site, "application").Select(e => new Application(e)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Application
	{
		internal readonly XmlElement Element;
		internal Application(XmlElement element) => Element = element;
		public string Path => Element.GetAttribute("path");
		public string ApplicationPoolName { get { return Element.GetAttribute("applicationPool"); } set { Element.SetAttribute("applicationPool", value); } }
		public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
	}

	public class VirtualDirectoryCollection : IEnumerable<VirtualDirectory>
	{
		private readonly XmlElement m_application;
		internal VirtualDirectoryCollection(XmlElement application) => m_application = application;
		public VirtualDirectory this[string path] => this.FirstOrDefault(v => string.Equals(v.Path, path, StringComparison.OrdinalIgnoreCase));
		public IEnumerator<VirtualDirectory> GetEnumerator() => Xml.Children(m_application, "virtualDirectory").Select(e => new VirtualDirectory(e)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class VirtualDirectory
	{
		private readonly XmlElement m_element;
		internal VirtualDirectory(XmlElement element) => m_element = element;
		public string Path => m_element.GetAttribute("path");
		public string PhysicalPath { get { return m_element.GetAttribute("physicalPath"); } set { m_element.SetAttribute("physicalPath", value); } }
	}
}
