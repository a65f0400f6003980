namespace WinApiAccess
{
using System;

/// <summary>
///   Indicates failure of an API call.
/// </summary>
public class WinException: SystemException
{
	// NOTE: Cannot decorate with SerializableAttribute because this class
	// has no implementation of GetObjectData() and DeserializationConstructor.

	#region Table of contents
	#region I. Properties
	/// <summary>
	///   <inheritdoc cref="System.ComponentModel.Win32Exception.NativeErrorCode" />
	/// </summary>
	/// <seealso cref="System.ComponentModel.Win32Exception.NativeErrorCode" />
	/// <seealso cref="ErrorHandling.GetLastError"/>
	public int Error {get; private set;}
	#endregion

	#region II. Construction/destruction
	/// <exception cref="System.ArgumentException">
	///   The given value is zero (<c>0</c>, or <c>S_OK</c>/<c>NOERROR</c>).
	/// </exception>
	/// <undocumented />
	public WinException(int error)
	{
		// Every constructor repeats this check because the base constructor has already run and
		// cannot do it. A zero code would report success as a failure.
		if (error == 0)
			throw new System.ArgumentException();
		Error = error;
	}
	/// <undocumented />
	/// <exception cref="System.ArgumentException">
	///   The specified error code is zero (<c>0</c>, or <c>S_OK</c>/<c>NOERROR</c>).
	/// </exception>
	/// <undocumented />
	public WinException(int error, string message)
	: base(message)
	{
		if (error == 0)
			throw new System.ArgumentException();

		Error = error;
	}
	/// <undocumented />
	/// <exception cref="System.ArgumentException">
	///   The specified error code is zero (<c>0</c>, or <c>S_OK</c>/<c>NOERROR</c>).
	/// </exception>
	/// <undocumented />
	public WinException(int error, string message, Exception innerException)
	: base(message, innerException)
	{
		if (error == 0)
			throw new System.ArgumentException();

		Error = error;
	}
	/// <summary>
	///   Obtains the last error information for the calling thread.
	/// </summary>
	/// <returns>
	///   <c>null</c> if the error code is zero (<c>0</c>, or <c>S_OK</c>/<c>NOERROR</c>).
	/// </returns>
	public static WinException GetLastError()
	{
		// Read the code before any other call, since a later system call on this thread may
		// overwrite the last-error value.
		int error = (int)ErrorHandling.GetLastError();

		// Zero means success, and every constructor rejects it, so return null instead of building
		// an exception.
		if (error == 0) return null;

		string message = ErrorHandling.GetErrorMessage(error);
			
		// When the system has no message text for this code, keep the default exception message
		// instead of passing null.
		return (message != null) ? new WinException(error, message)
		                         : new WinException(error);
	}
	#endregion;
	#endregion;
}
}
