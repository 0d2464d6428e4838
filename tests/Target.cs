/*
 * Test fixture that stands in for the host. Its Item holds the adapter bags, which tests fill with
 * Add and may change directly between calls. Load builds a new NetworkSettingsModel over the same
 * Item each time, with this object as warning sink. Warnings therefore collect in one list for the
 * fixture's whole life. Add returns the bag it inserts so a test can add or override attributes
 * before or after loading.
 */
using System.Collections.Generic;
using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Config.NetworkConfig.Models;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Tests
{
	/// <summary>
	/// Builds a target's item and loads it as the host does, keeping the warnings shown.
	/// </summary>
	class Target : IWarningDisplay
	{
		/// <summary>
		/// Shared by every model Load returns; tests also remove bags from it to simulate an
		/// adapter vanishing.
		/// </summary>
		public readonly NetworkItem Item = new NetworkItem();
		public readonly List<string> Warnings = new List<string>();

		/// <summary>
		/// Records each warning instead of showing it, so tests can compare the exact messages in
		/// order.
		/// </summary>
		public void DisplayWarningMessage(string message) => Warnings.Add(message);

		/// <summary>
		/// Nothing is cached: each call reads the current bags afresh.
		/// </summary>
		public NetworkSettingsModel Load() => new NetworkSettingsModel(Item, this);

		/// <summary>
		/// Adds an adapter with a static IPv4 address. A wireless one is connected to the saved
		/// network Lab, sees seven networks and keeps three.
		/// </summary>
		public PropertyBag Add(string name, AdapterMode mode, bool isWireless = false)
		{
			// The URI is "target/" plus the name, and a test alters it to make a save fail.
			// Supported modes are Disabled plus two per type. Packet detection lists LineInterrupt
			// and Polling but sets no current method.
			var bag = new PropertyBag
			{
				[AttributeTag.ItemURI] = "target/" + name,
				[AttributeTag.DriverItemName0] = name,
				[NetworkAttribute.AdapterType] = (uint)(isWireless ? AdapterType.Wlan : AdapterType.Ethernet),
				[NetworkAttribute.AdapterMode] = (uint)mode,
				[NetworkAttribute.SupportedAdapterModes] = (uint)(AdapterMode.Disabled | (isWireless ? AdapterMode.TcpIpWlan | AdapterMode.TcpIpAccessPoint : AdapterMode.TcpIpEthernet | AdapterMode.EtherCAT)),
				[NetworkAttribute.TcpIPRequestMode] = (uint)TcpIpRequestMode.Static,
				[NetworkAttribute.TcpSupportedIPRequestModes] = (uint)(TcpIpRequestMode.Dynamic | TcpIpRequestMode.Static),
				[NetworkAttribute.TcpIPv4Address0] = "10.0.0.2",
				[NetworkAttribute.TcpIPv4Subnet] = "255.0.0.0",
				[NetworkAttribute.TcpIPv4Gateway] = "10.0.0.1",
				[NetworkAttribute.TcpIPv4DnsServer] = "10.0.0.1",
				[NetworkAttribute.TcpSupportedPacketDetection] = (uint)(TcpPacketDetection.LineInterrupt | TcpPacketDetection.Polling),
			};
			// Wireless adapters also get a country code, a connection status of 1 (the value a
			// save's poll waits for) and the security types allowed when creating an access point
			// or ad hoc network.
			if (isWireless)
			{
				bag[NetworkAttribute.WlanCountryCode] = 840;
				bag[NetworkAttribute.WlanConnectionStatus] = 1u;
				bag[NetworkAttribute.WlanSupportedEapTypes] = (uint)(WlanEapType.Peap | WlanEapType.EapTls);
				bag[NetworkAttribute.WlanSupportedCreateConnectionTypes] = (uint)(WlanConnectionType.Infrastructure | WlanConnectionType.AdHoc);
				bag[NetworkAttribute.WlanSupportedCreateAccessPointSecurityTypes] = (uint)(WlanSecurityType.Open | WlanSecurityType.Wpa2Psk);
				bag[NetworkAttribute.WlanSupportedCreateAdHocSecurityTypes] = (uint)(WlanSecurityType.Open | WlanSecurityType.Wep);
				// The current network equals saved entry 0, so the loaded adapter starts connected
				// to a saved network.
				bag[NetworkAttribute.WlanCurrentSsid] = "Lab";
				bag[NetworkAttribute.WlanCurrentConnectionType] = (uint)WlanConnectionType.Infrastructure;
				bag[NetworkAttribute.WlanCurrentSecurityType] = (uint)WlanSecurityType.Wpa2Psk;
				// The SSID order fixes the indices tests rely on, for example available network 3
				// being "Cafe". The saved list is the first three of the same names.
				AddNetworks(bag, NetworkAttribute.WlanAvailableCount, NetworkAttribute.WlanAvailableSsid0, NetworkAttribute.WlanAvailableConnectionType0,
					NetworkAttribute.WlanAvailableSecurityType0, "Lab", "Guest", "Home", "Cafe", "Old", "Shop", "Corp");
				AddNetworks(bag, NetworkAttribute.WlanSavedNetworksCount, NetworkAttribute.WlanSavedNetworksSsid0, NetworkAttribute.WlanSavedNetworksConnectionType0,
					NetworkAttribute.WlanSavedNetworksSecurityType0, "Lab", "Guest", "Home");
			}
			Item.NetworkAdapters.Add(bag);
			return bag;
		}

		/// <summary>
		/// Gives each SSID one security type, so a network reads the same in the available and
		/// saved lists. An SSID not listed here makes AddNetworks throw KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<string, WlanSecurityType> Security = new Dictionary<string, WlanSecurityType>
		{
			["Lab"] = WlanSecurityType.Wpa2Psk, ["Guest"] = WlanSecurityType.Open, ["Home"] = WlanSecurityType.Wpa2Psk,
			["Cafe"] = WlanSecurityType.Open, ["Old"] = WlanSecurityType.Wep, ["Shop"] = WlanSecurityType.WpaPsk, ["Corp"] = WlanSecurityType.Wpa2Eap,
		};

		/// <summary>
		/// Writes an indexed list: the count first, then entry n at each first tag plus n. For the
		/// saved list ("Lab", "Guest", "Home") the count is 3 and entry 2 is "Home" with Wpa2Psk.
		/// Every entry gets the Infrastructure connection type.
		/// </summary>
		static void AddNetworks(PropertyBag bag, AttributeTag count, AttributeTag ssid0, AttributeTag connectionType0, AttributeTag securityType0, params string[] ssids)
		{
			bag[count] = (uint)ssids.Length;
			for (var index = 0; index < ssids.Length; index++)
			{
				bag[ssid0 + index] = ssids[index];
				bag[connectionType0 + index] = (uint)WlanConnectionType.Infrastructure;
				bag[securityType0 + index] = (uint)Security[ssids[index]];
			}
		}
	}
}
