namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// Shows the user a warning; the host's settings page implements it.
	/// </summary>
	public interface IWarningDisplay
	{
		/// <summary>
		/// Shows a warning message.
		/// </summary>
		/// <param name="message">The message.</param>
		void DisplayWarningMessage(string message);
	}
}
