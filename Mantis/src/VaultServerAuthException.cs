namespace Mantis
{
    using System;
    /// <summary>
    /// Custom exception for a failure during authentication with the Vault server
    /// </summary>
    public class VaultServerAuthException : ApplicationException
    {
        public VaultServerAuthException(string strMsg) : base(strMsg)
        { }
        
        /// <summary>
        /// Keeps the underlying failure as InnerException, preserving its original cause and stack
        /// trace.
        /// </summary>
        public VaultServerAuthException(string strMsg, Exception e)
            : base(strMsg, e)
        { }   
    }  
}
