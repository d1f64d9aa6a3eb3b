using System;

namespace MantisLib {

/// <summary>
/// The IssueTrackingException class defines the kind of exception thrown by
/// the issue tracking component. It carries an application-specific
/// status code and can have an 'InnerException'.
/// </summary>
        public class IssueTrackingException : ApplicationException
        {
  /// <summary>
  /// The application-specific status code for this exception type.
  /// </summary>
  protected int _nStatusCode;

  /// <summary>
  /// The gettor/settor for the application-specific status code.
  /// </summary>
  /// <value>
  /// The status code defined for this <c>IssueTrackingException</c>.
  /// </value>
  public int StatusCode {
    // Callers read this to pick a response; it can be changed after construction.
    get {
      return _nStatusCode;
    }
    set {
      _nStatusCode = value;
    }
  }

  /// <summary>
  /// A constructor defining an exception with the passed status code.
  /// </summary>
  /// <param name="nStatusCode">An application-specific status code for the exception.</param>
  public IssueTrackingException (int nStatusCode) : base() {
    // Message and inner exception are left to the base defaults.
    _nStatusCode = nStatusCode;
  }

  /// <summary>
  /// A constructor defining an exception with the passed status code,
  /// taking a "Base-Exception" that this "App-Exception" exception
  /// wraps around (the InnerException).
  /// </summary>
  /// <param name="nStatusCode">An application-specific status code for the exception.</param>
  public IssueTrackingException (int nStatusCode, Exception e) : base (String.Empty, e) {
    // The message is an empty string, so only the status code and the inner exception carry
    // information.
    _nStatusCode = nStatusCode;
  }

  /// <summary>
  /// A constructor defining an exception with the passed status code,
  /// and the message string.
  /// </summary>
  /// <param name="strMessage">A message associated with the exception.</param>
  /// <param name="nStatusCode">An application-specific status code for the exception.</param>
  public IssueTrackingException (string strMessage, int nStatusCode) : base (strMessage) {
    // No inner exception is recorded with this constructor.
    _nStatusCode = nStatusCode;
  }

  /// <summary>
  /// A constructor defining an exception wrapping a base exception with
  /// the passed status code, and the message string.
  /// </summary>
  /// <param name="strMessage">A message associated with the exception.</param>
  /// <param name="nStatusCode">An application-specific status code for the exception.</param>
  public IssueTrackingException (string strMessage, int nStatusCode, Exception e) : base (strMessage, e) {
    // Both the message and the wrapped exception are passed to the base class.
    _nStatusCode = nStatusCode;
  }
        }

}
