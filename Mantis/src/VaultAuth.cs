using System;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using VaultLib;

namespace Mantis
{
 
	/// <summary>
	/// Used in SOAP calls from the VaultService library
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dorlaren.com/schemas/dragnet", IsNullable=false)]
	public class VaultAuth : SoapHeader
	{
		private const int TokenPos = 36;
		/// <summary>
		/// String for the token
		/// </summary>
		private string _strToken;

        /// <summary>
        /// The Session ID returned from the initial Vault Login
        /// </summary>
        public string VaultSessionID;
		
		/// <summary>
		/// default constructor
		/// </summary>
		public VaultAuth():base() {
		} // end default constructor

		/// <summary>
		/// Pre-populate the authentication object with given token value
		/// </summary>
		/// <param name="str">String to set the token</param>
		public VaultAuth(string str) {
			_strToken = str;
		} // end Pre-Populate constructor

		/// <summary>
		/// Gets or Sets the string value of the authentication token
		/// </summary>
		public string Token {
			get { return _strToken; }
			set { _strToken = value; }

		} // end Token property

		/// <summary>
		/// Gets the Database Guid from the token
		/// </summary>
		/// <param name="guid">Out parameter to fill with database guid</param>
		/// <returns>true if able to determine database guid from the auth token; otherwise false</returns>
		public bool GetGuid( ref Guid guid )
		{
			bool rtn = false;
			if (_strToken != null && _strToken.Length > 0)
			{
				guid = new Guid(_strToken.Substring(0, TokenPos));
				rtn = true;
			} // end if

			return rtn;
		} // end method GetGuid

		/// <summary>
		/// Checks the authentication token to see if everything is consistent
		/// </summary>
		/// <returns>true if the check passes, false if not</returns>
		public bool CheckAuthTokenHash() {
			bool ret = false;

			// Check that what's in the token is legit
			if(_strToken != null && _strToken.Length > 0) {
				string strGuid = this._strToken.Substring(0, TokenPos);
				string strHash = this._strToken.Substring(TokenPos);

				// Hash the Guid with the server's key
				byte[] bytes = VaultToken.ComputeHash(strGuid);
				string b64hash = Convert.ToBase64String(bytes);

				if(b64hash == strHash) {
					ret = true;
				} // end if
			} else {
				throw new VaultServerAuthException("Invalid Authorization Token");
			} // end else
 			return ret;
		} // end method CheckAuthTokenHash

		/// <summary>
		/// Checks the authentication token to see if everything is consistent
		/// </summary>
		/// <param name="strToken">Authorization Token to check validity</param>
		/// <returns>true if token is valid, false if not</returns>
		public static bool CheckAuthTokenHash(string strToken) {
			VaultAuth ao = new VaultAuth(strToken);
			try {
				return ao.CheckAuthTokenHash();
			} catch(VaultServerAuthException aex) {
				throw aex;
			} // end try
		} // end method CheckAuthTokenHash
	} // end VaultAuth class
} // end Mantis namespace
