/*
 * Stores Cloud objects in a Hashtable keyed by string; reading a key never set returns null, and
 * setting a key adds or replaces it.
 */
using System;
using System.Collections;

namespace MantisLib
{
	/// <summary>
	/// Collection of Cloud's
	/// </summary>
    [Serializable]
	public class CloudColl
	{
		private Hashtable _clouds = new Hashtable();
		public string QueryGuid;

		public CloudColl()
		{
		}

		public Cloud this[string cloud]
		{
			get { return (Cloud)_clouds[cloud]; }
			set { _clouds[cloud] = value; }
		}
	}
}
