// Stand-in for the outside library NationalInstruments.Internal.MAX.Interop: only the members that the plug-in calls.
namespace NationalInstruments.Internal.MAX.Interop
{
	/// <summary>
	/// The state of the target's system web server.
	/// </summary>
	public enum SystemWebServerStatus
	{
		/// <summary>The server is stopped.</summary>
		Stopped,

		/// <summary>The server is running.</summary>
		Running,
	}

	/// <summary>
	/// The outcome of an operation.
	/// </summary>
	public class ErrorOrWarning
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorOrWarning"/> class.
		/// </summary>
		/// <param name="code">0 for success.</param>
		/// <param name="message">What went wrong.</param>
		public ErrorOrWarning(int code, string message)
		{
			Code = code;
			Message = message;
		}

		/// <summary>
		/// Gets the code, 0 for success.
		/// </summary>
		public int Code { get; }

		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message { get; }
	}
}
