using System;
using NationalInstruments.Config.Constants;

namespace NationalInstruments.Config.NetworkConfig.Interop
{
	/// <summary>
	/// The tags of the network properties of an adapter, 0x1000 apart so that an indexed
	/// property's tags follow its index 0 tag.
	/// </summary>
	public static class NetworkAttribute
	{
		/// <summary>The adapter's type, an <see cref="Interop.AdapterType"/>.</summary>
		public const AttributeTag AdapterType = (AttributeTag)0x100000;

		/// <summary>The adapter's mode, an <see cref="Interop.AdapterMode"/>.</summary>
		public const AttributeTag AdapterMode = (AttributeTag)0x101000;

		/// <summary>The mask of the modes the adapter supports.</summary>
		public const AttributeTag SupportedAdapterModes = (AttributeTag)0x102000;

		/// <summary>Whether the adapter is the primary one.</summary>
		public const AttributeTag AdapterIsPrimary = (AttributeTag)0x103000;

		/// <summary>The MAC address.</summary>
		public const AttributeTag MACAddress = (AttributeTag)0x104000;

		/// <summary>The IP request mode, a <see cref="TcpIpRequestMode"/>.</summary>
		public const AttributeTag TcpIPRequestMode = (AttributeTag)0x105000;

		/// <summary>The mask of the supported IP request modes.</summary>
		public const AttributeTag TcpSupportedIPRequestModes = (AttributeTag)0x106000;

		/// <summary>The IPv4 address, index 0.</summary>
		public const AttributeTag TcpIPv4Address0 = (AttributeTag)0x107000;

		/// <summary>The number of IPv4 addresses.</summary>
		public const AttributeTag TcpIPv4AddressCount = (AttributeTag)0x108000;

		/// <summary>The IPv4 subnet mask.</summary>
		public const AttributeTag TcpIPv4Subnet = (AttributeTag)0x109000;

		/// <summary>The IPv4 gateway.</summary>
		public const AttributeTag TcpIPv4Gateway = (AttributeTag)0x10A000;

		/// <summary>The IPv4 DNS server.</summary>
		public const AttributeTag TcpIPv4DnsServer = (AttributeTag)0x10B000;

		/// <summary>The IPv6 address.</summary>
		public const AttributeTag TcpIPv6Address = (AttributeTag)0x10C000;

		/// <summary>The IPv6 gateway.</summary>
		public const AttributeTag TcpIPv6Gateway = (AttributeTag)0x10D000;

		/// <summary>The IPv6 DNS server.</summary>
		public const AttributeTag TcpIPv6DnsServer = (AttributeTag)0x10E000;

		/// <summary>The address last set statically.</summary>
		public const AttributeTag TcpRequestPreviousIP = (AttributeTag)0x10F000;

		/// <summary>The preferred link speed.</summary>
		public const AttributeTag TcpPreferredLinkSpeed = (AttributeTag)0x110000;

		/// <summary>The link speed in use.</summary>
		public const AttributeTag TcpCurrentLinkSpeed = (AttributeTag)0x111000;

		/// <summary>The mask of the supported link speeds.</summary>
		public const AttributeTag TcpSupportedLinkSpeeds = (AttributeTag)0x112000;

		/// <summary>Whether the adapter uses auto-crossover.</summary>
		public const AttributeTag TcpIsAutoCrossover = (AttributeTag)0x113000;

		/// <summary>The maximum transmission unit.</summary>
		public const AttributeTag TcpMaxTransmissionUnit = (AttributeTag)0x114000;

		/// <summary>The packet detection, a <see cref="TcpPacketDetection"/>.</summary>
		public const AttributeTag TcpCurrentPacketDetection = (AttributeTag)0x115000;

		/// <summary>The mask of the supported packet detections.</summary>
		public const AttributeTag TcpSupportedPacketDetection = (AttributeTag)0x116000;

		/// <summary>The polling interval of polling packet detection.</summary>
		public const AttributeTag TcpPollingInterval = (AttributeTag)0x117000;

		/// <summary>The EtherCAT master ID.</summary>
		public const AttributeTag EtherCATMasterID = (AttributeTag)0x118000;

		/// <summary>Whether EtherCAT master redundancy is enabled.</summary>
		public const AttributeTag EtherCATMasterRedundancy = (AttributeTag)0x119000;

		/// <summary>The plug-in's own: the index of the selected entry of the networks list, or -1.</summary>
		public const AttributeTag WirelessNetworkSelection = (AttributeTag)0x11A000;

		/// <summary>The connection status: 0 not connected, 1 connected, others under way.</summary>
		public const AttributeTag WlanConnectionStatus = (AttributeTag)0x11B000;

		/// <summary>The SSID of the current network.</summary>
		public const AttributeTag WlanCurrentSsid = (AttributeTag)0x11C000;

		/// <summary>The connection type of the current network, a <see cref="WlanConnectionType"/>.</summary>
		public const AttributeTag WlanCurrentConnectionType = (AttributeTag)0x11D000;

		/// <summary>The security type of the current network, a <see cref="WlanSecurityType"/>.</summary>
		public const AttributeTag WlanCurrentSecurityType = (AttributeTag)0x11E000;

		/// <summary>The EAP type of the current network, a <see cref="WlanEapType"/>.</summary>
		public const AttributeTag WlanCurrentEapType = (AttributeTag)0x11F000;

		/// <summary>The key, passphrase or password of the current network.</summary>
		public const AttributeTag WlanSecurityKey = (AttributeTag)0x120000;

		/// <summary>The user name of the current network.</summary>
		public const AttributeTag WlanSecurityIdentity = (AttributeTag)0x121000;

		/// <summary>The name of the client certificate on the target.</summary>
		public const AttributeTag WlanClientCertificate = (AttributeTag)0x122000;

		/// <summary>The mask of the supported connection types.</summary>
		public const AttributeTag WlanSupportedConnectionTypes = (AttributeTag)0x123000;

		/// <summary>The mask of the connection types of a created network.</summary>
		public const AttributeTag WlanSupportedCreateConnectionTypes = (AttributeTag)0x124000;

		/// <summary>The mask of the security types of a created ad hoc network.</summary>
		public const AttributeTag WlanSupportedCreateAdHocSecurityTypes = (AttributeTag)0x125000;

		/// <summary>The mask of the security types of a created access point.</summary>
		public const AttributeTag WlanSupportedCreateAccessPointSecurityTypes = (AttributeTag)0x126000;

		/// <summary>The mask of the supported EAP types.</summary>
		public const AttributeTag WlanSupportedEapTypes = (AttributeTag)0x127000;

		/// <summary>The preferred channel.</summary>
		public const AttributeTag WlanPreferredChannelNumber = (AttributeTag)0x128000;

		/// <summary>The country code, ISO 3166-1 numeric, an int.</summary>
		public const AttributeTag WlanCountryCode = (AttributeTag)0x129000;

		/// <summary>Whether the country is locked: a bool or a <see cref="Interop.WlanCountryCodeLockCondition"/>.</summary>
		public const AttributeTag WlanCountryCodeLockCondition = (AttributeTag)0x12A000;

		/// <summary>The QoS priority class.</summary>
		public const AttributeTag WlanQoSPriorityClass = (AttributeTag)0x12B000;

		/// <summary>The mask of the supported QoS priority classes.</summary>
		public const AttributeTag WlanSupportedQoSPriorityClasses = (AttributeTag)0x12C000;

		/// <summary>The number of available networks.</summary>
		public const AttributeTag WlanAvailableCount = (AttributeTag)0x12D000;

		/// <summary>The SSID of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableSsid0 = (AttributeTag)0x12E000;

		/// <summary>The connection type of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableConnectionType0 = (AttributeTag)0x12F000;

		/// <summary>The security type of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableSecurityType0 = (AttributeTag)0x130000;

		/// <summary>The channel of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableActualChannelNumber0 = (AttributeTag)0x131000;

		/// <summary>The link quality of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableLinkQuality0 = (AttributeTag)0x132000;

		/// <summary>The link speed of an available network, index 0.</summary>
		public const AttributeTag WlanAvailableLinkSpeed0 = (AttributeTag)0x133000;

		/// <summary>The number of saved networks.</summary>
		public const AttributeTag WlanSavedNetworksCount = (AttributeTag)0x134000;

		/// <summary>The SSID of a saved network, index 0.</summary>
		public const AttributeTag WlanSavedNetworksSsid0 = (AttributeTag)0x135000;

		/// <summary>The connection type of a saved network, index 0.</summary>
		public const AttributeTag WlanSavedNetworksConnectionType0 = (AttributeTag)0x136000;

		/// <summary>The security type of a saved network, index 0.</summary>
		public const AttributeTag WlanSavedNetworksSecurityType0 = (AttributeTag)0x137000;
	}

	/// <summary>
	/// The type of an adapter.
	/// </summary>
	[Flags]
	public enum AdapterType : uint
	{
		/// <summary>Wired.</summary>
		Ethernet = 1,

		/// <summary>Wireless.</summary>
		Wlan = 2,
	}

	/// <summary>
	/// The mode of an adapter.
	/// </summary>
	[Flags]
	public enum AdapterMode : uint
	{
		/// <summary>Disabled.</summary>
		Disabled = 1,

		/// <summary>TCP/IP over Ethernet, the only mode of a primary adapter.</summary>
		TcpIpEthernet = 2,

		/// <summary>Deterministic Ethernet.</summary>
		Deterministic = 4,

		/// <summary>EtherCAT master.</summary>
		EtherCAT = 8,

		/// <summary>TCP/IP as a Wi-Fi client.</summary>
		TcpIpWlan = 16,

		/// <summary>TCP/IP as a Wi-Fi access point that creates its network.</summary>
		TcpIpAccessPoint = 32,
	}

	/// <summary>
	/// How an adapter gets its IP address.
	/// </summary>
	[Flags]
	public enum TcpIpRequestMode : uint
	{
		/// <summary>From a DHCP server.</summary>
		Dynamic = 1,

		/// <summary>Set by the user.</summary>
		Static = 2,
	}

	/// <summary>
	/// How an adapter detects packets.
	/// </summary>
	[Flags]
	public enum TcpPacketDetection : uint
	{
		/// <summary>By line interrupt.</summary>
		LineInterrupt = 1,

		/// <summary>By signaled interrupt.</summary>
		SignaledInterrupt = 2,

		/// <summary>By polling at an interval.</summary>
		Polling = 4,
	}

	/// <summary>
	/// The connection type of a wireless network.
	/// </summary>
	[Flags]
	public enum WlanConnectionType : uint
	{
		/// <summary>Through an access point.</summary>
		Infrastructure = 1,

		/// <summary>Between peers.</summary>
		AdHoc = 2,
	}

	/// <summary>
	/// The security type of a wireless network; 0 is none.
	/// </summary>
	[Flags]
	public enum WlanSecurityType : uint
	{
		/// <summary>Open.</summary>
		Open = 1,

		/// <summary>WEP.</summary>
		Wep = 2,

		/// <summary>WPA with a pre-shared key.</summary>
		WpaPsk = 4,

		/// <summary>WPA2 with a pre-shared key.</summary>
		Wpa2Psk = 8,

		/// <summary>WPA with EAP.</summary>
		WpaEap = 16,

		/// <summary>WPA2 with EAP.</summary>
		Wpa2Eap = 32,
	}

	/// <summary>
	/// The EAP type of a wireless network.
	/// </summary>
	[Flags]
	public enum WlanEapType : uint
	{
		/// <summary>PEAP.</summary>
		Peap = 1,

		/// <summary>EAP-TLS, with a client certificate.</summary>
		EapTls = 2,
	}

	/// <summary>
	/// When the country of a wireless adapter is locked.
	/// </summary>
	[Flags]
	public enum WlanCountryCodeLockCondition : uint
	{
		/// <summary>Never.</summary>
		Never = 1,

		/// <summary>Always.</summary>
		Always = 2,
	}
}
