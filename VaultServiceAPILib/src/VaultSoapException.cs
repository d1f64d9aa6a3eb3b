using System;
using System.Web.Services.Protocols;

namespace VaultServiceAPILib
{
	/// <summary>
	/// The fault a web method answers with: a status code and its text, or a message alone.
	/// The fault's message starts with the code, as "1001: ...".
	/// </summary>
	public class VaultSoapException : SoapException
	{
		private int _nStatusCode;

		public VaultSoapException(int nStatusCode)
			: base(nStatusCode + ": " + VaultServiceAPISystem.GetErrorString(nStatusCode), SoapException.ClientFaultCode)
		{
			_nStatusCode = nStatusCode;
		}

		public VaultSoapException(string strMessage) : base(strMessage, SoapException.ServerFaultCode)
		{
			_nStatusCode = VaultLib.VaultClientException.Fail;
		}

		public int StatusCode
		{
			get { return _nStatusCode; }
		}
	}
}
