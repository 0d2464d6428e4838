using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// The list of an adapter's bag that a network is read from.
	/// </summary>
	public enum NetworkIDSource
	{
		/// <summary>The networks whose credentials the target keeps.</summary>
		Saved,

		/// <summary>The networks that the target's last scan found.</summary>
		Available,
	}

	/// <summary>
	/// Identifies one wireless network by its SSID, connection type and security type.
	/// </summary>
	public class NetworkID
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkID"/> class with the bag's current network.
		/// </summary>
		/// <param name="bag">The adapter's bag.</param>
		public NetworkID(IReadOnlyPropertyBag bag)
			: this(bag, NetworkAttribute.WlanCurrentSsid, NetworkAttribute.WlanCurrentConnectionType, NetworkAttribute.WlanCurrentSecurityType)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkID"/> class with an entry of the bag's saved or available networks.
		/// </summary>
		/// <param name="bag">The adapter's bag.</param>
		/// <param name="index">The index of the entry.</param>
		/// <param name="source">The list of the entry.</param>
		public NetworkID(IReadOnlyPropertyBag bag, int index, NetworkIDSource source)
			: this(bag,
				(source == NetworkIDSource.Saved ? NetworkAttribute.WlanSavedNetworksSsid0 : NetworkAttribute.WlanAvailableSsid0) + index,
				(source == NetworkIDSource.Saved ? NetworkAttribute.WlanSavedNetworksConnectionType0 : NetworkAttribute.WlanAvailableConnectionType0) + index,
				(source == NetworkIDSource.Saved ? NetworkAttribute.WlanSavedNetworksSecurityType0 : NetworkAttribute.WlanAvailableSecurityType0) + index)
		{
		}

		NetworkID(IReadOnlyPropertyBag bag, AttributeTag ssidTag, AttributeTag connectionTypeTag, AttributeTag securityTypeTag)
		{
			SSID = (string)bag.GetPropertyOrDefault(ssidTag, string.Empty);
			ConnectionType = (WlanConnectionType)bag.GetPropertyOrDefault(connectionTypeTag, 0u).Value;
			SecurityType = (WlanSecurityType)bag.GetPropertyOrDefault(securityTypeTag, 0u).Value;
		}

		/// <summary>
		/// Gets the SSID.
		/// </summary>
		public string SSID { get; }

		/// <summary>
		/// Gets the connection type.
		/// </summary>
		public WlanConnectionType ConnectionType { get; }

		/// <summary>
		/// Gets the security type.
		/// </summary>
		public WlanSecurityType SecurityType { get; }

		/// <summary>
		/// Gets a value indicating whether no network is named.
		/// </summary>
		public bool IsEmpty => string.IsNullOrEmpty(SSID);

		/// <summary>
		/// Checks whether another network has the same SSID, connection type and security type.
		/// </summary>
		public override bool Equals(object obj) =>
			obj is NetworkID other && other.SSID == SSID && other.ConnectionType == ConnectionType && other.SecurityType == SecurityType;

		/// <summary>
		/// Gets the hash code of the network.
		/// </summary>
		public override int GetHashCode() => SSID.GetHashCode() ^ (int)ConnectionType ^ ((int)SecurityType << 8);
	}
}
