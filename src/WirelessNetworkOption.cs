using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// An entry of an adapter's networks list.
	/// </summary>
	public class WirelessNetworkOption
	{
		/// <summary>
		/// The entry for a network that the user types in by hand. It counts as secure, so that the
		/// security type that the user picks decides which key field shows.
		/// </summary>
		public static readonly WirelessNetworkOption ManualConnectionOption = new WirelessNetworkOption(new NetworkID(new PropertyBag())) { IsSecure = true };

		/// <summary>
		/// Initializes a new instance of the <see cref="WirelessNetworkOption"/> class.
		/// </summary>
		/// <param name="network">The network.</param>
		public WirelessNetworkOption(NetworkID network)
		{
			Network = network;
			IsSecure = network.SecurityType != 0 && network.SecurityType != WlanSecurityType.Open;
		}

		/// <summary>
		/// Gets the network.
		/// </summary>
		public NetworkID Network { get; }

		/// <summary>
		/// Gets a value indicating whether the network needs credentials.
		/// </summary>
		public bool IsSecure { get; private set; }
	}
}
