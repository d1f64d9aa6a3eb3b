// Stand-in for Microsoft.Web.Administration (IIS configuration): application pools and the
// identity they run as, wrapping their elements (<add>, <processModel>) in applicationHost.config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.Web.Administration
{
	public enum ProcessModelIdentityType
	{
		LocalSystem = 0,
		LocalService = 1,
		NetworkService = 2,
		SpecificUser = 3,
		ApplicationPoolIdentity = 4
	}

	public class ApplicationPoolCollection : IEnumerable<ApplicationPool>
	{
		private readonly XmlElement m_element;
		internal ApplicationPoolCollection(XmlElement element) => m_element = element;
		public ApplicationPool this[string name] => this.FirstOrDefault(p => p.Name == name);

		public ApplicationPool Add(string name)
		{
			XmlElement element = Xml.Add(m_element, "add", "name", name, "managedRuntimeVersion", "v4.0");
			Xml.Add(element, "processModel", "identityType", ProcessModelIdentityType.ApplicationPoolIdentity.ToString());
			return new ApplicationPool(element);
		}

		public void Remove(ApplicationPool pool) => m_element.RemoveChild(pool.Element);
		public IEnumerator<ApplicationPool> GetEnumerator() => Xml.Children(m_element, "add").Select(e => new ApplicationPool(e)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ApplicationPool
	{
		internal readonly XmlElement Element;
		internal ApplicationPool(XmlElement element) => Element = element;
		public string Name => Element.GetAttribute("name");
		public string ManagedRuntimeVersion { get { return Element.GetAttribute("managedRuntimeVersion"); } set { Element.SetAttribute("managedRuntimeVersion", value); } }
		public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(Xml.Child(Element, "processModel"));
	}

	public class ApplicationPoolProcessModel
	{
		private readonly XmlElement m_element;
		internal ApplicationPoolProcessModel(XmlElement element) => m_element = element;

		public ProcessModelIdentityType IdentityType
		{
			get { return Enum.TryParse(m_element.GetAttribute("identityType"), out ProcessModelIdentityType type) ? type : ProcessModelIdentityType.ApplicationPoolIdentity; }
			set { m_element.SetAttribute("identityType", value.ToString()); }
		}

		public string UserName { get { return m_element.GetAttribute("userName"); } set { m_element.SetAttribute("userName", value); } }
		/// <summary>
		/// The password is written to the attribute as given in this stub, whereas IIS's
		/// configuration system stores the process model's password encrypted in
		/// applicationHost.config.
		/// </summary>
		public string Password { get { return m_element.GetAttribute("password"); } set { m_element.SetAttribute("password", value); } }
	}
}
