/*
 * Builds an in-memory target with one Ethernet and one Wi-Fi adapter, each described by a property
 * bag of attributes. It then wraps the target in a NetworkSettingsModel, passing this program as
 * the sink for the model's warnings. It prints how the model presents each adapter, edits the
 * Ethernet address and saves. Finally it reads the target's own bags back to show what the save
 * wrote. The adapters are added before the model is built, and the model's adapter list is drawn
 * from them.
 */
using System;
using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Config.NetworkConfig.Models;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Example
{
	/// <summary>
	/// Does the host's part: a target of two adapters, the settings page's model made for it, one edit saved.
	/// </summary>
	class Program : IWarningDisplay
	{
		/// <summary>
		/// Writes a warning of the settings page to the console.
		/// </summary>
		public void DisplayWarningMessage(string message)
		{
			// The settings model calls this through IWarningDisplay when it must tell the user
			// something, for example when a save is refused because the country is blank.
			Console.WriteLine("Warning: " + message);
		}

		/// <summary>
		/// Runs in a fixed order: fill the target, build the model, show it, edit, save, then read
		/// the raw bags to confirm the write.
		/// </summary>
		static void Main()
		{
			// The adapters of a NetworkItem live in its NetworkAdapters list, one PropertyBag per
			// adapter, keyed by attribute tags.
			var target = new NetworkItem();
			// The supported modes are flags OR-ed into one uint, and the adapter's mode choices
			// come from them. AdapterIsPrimary makes the model append " (Primary)" to this
			// adapter's name.
			target.NetworkAdapters.Add(new PropertyBag
			{
				[AttributeTag.ItemURI] = "target/eth0",
				[AttributeTag.DriverItemName0] = "eth0",
				[NetworkAttribute.AdapterType] = (uint)AdapterType.Ethernet,
				[NetworkAttribute.AdapterMode] = (uint)AdapterMode.TcpIpEthernet,
				[NetworkAttribute.SupportedAdapterModes] = (uint)(AdapterMode.Disabled | AdapterMode.TcpIpEthernet | AdapterMode.EtherCAT),
				[NetworkAttribute.AdapterIsPrimary] = true,
				[NetworkAttribute.TcpIPRequestMode] = (uint)TcpIpRequestMode.Static,
				[NetworkAttribute.TcpSupportedIPRequestModes] = (uint)(TcpIpRequestMode.Dynamic | TcpIpRequestMode.Static),
				[NetworkAttribute.TcpIPv4Address0] = "10.0.0.2",
				[NetworkAttribute.TcpIPv4Subnet] = "255.255.255.0",
			});
			// The alias becomes the adapter's shown name. List attributes are indexed: a count tag
			// gives the number of entries and entry n sits at its first tag plus n. So "Guest" is
			// available network 1, and "Lab" is both available network 0 and the one saved
			// network.
			target.NetworkAdapters.Add(new PropertyBag
			{
				[AttributeTag.ItemURI] = "target/wlan0",
				[AttributeTag.DriverItemName0] = "wlan0",
				[AttributeTag.DriverUserAlias0] = "Lab Wi-Fi",
				[NetworkAttribute.AdapterType] = (uint)AdapterType.Wlan,
				[NetworkAttribute.AdapterMode] = (uint)AdapterMode.TcpIpWlan,
				[NetworkAttribute.SupportedAdapterModes] = (uint)(AdapterMode.Disabled | AdapterMode.TcpIpWlan | AdapterMode.TcpIpAccessPoint),
				[NetworkAttribute.WlanCountryCode] = 840,
				[NetworkAttribute.WlanCurrentSsid] = "Lab",
				[NetworkAttribute.WlanCurrentConnectionType] = (uint)WlanConnectionType.Infrastructure,
				[NetworkAttribute.WlanCurrentSecurityType] = (uint)WlanSecurityType.Wpa2Psk,
				[NetworkAttribute.WlanAvailableCount] = 2u,
				[NetworkAttribute.WlanAvailableSsid0] = "Lab",
				[NetworkAttribute.WlanAvailableConnectionType0] = (uint)WlanConnectionType.Infrastructure,
				[NetworkAttribute.WlanAvailableSecurityType0] = (uint)WlanSecurityType.Wpa2Psk,
				[NetworkAttribute.WlanAvailableSsid0 + 1] = "Guest",
				[NetworkAttribute.WlanAvailableConnectionType0 + 1] = (uint)WlanConnectionType.Infrastructure,
				[NetworkAttribute.WlanAvailableSecurityType0 + 1] = (uint)WlanSecurityType.Open,
				[NetworkAttribute.WlanSavedNetworksCount] = 1u,
				[NetworkAttribute.WlanSavedNetworksSsid0] = "Lab",
				[NetworkAttribute.WlanSavedNetworksConnectionType0] = (uint)WlanConnectionType.Infrastructure,
				[NetworkAttribute.WlanSavedNetworksSecurityType0] = (uint)WlanSecurityType.Wpa2Psk,
			});

			// Loading reads every bag in target.NetworkAdapters into one adapter source each, kept
			// in the same order.
			var settings = new NetworkSettingsModel(target, new Program());
			foreach (var adapter in settings.NetworkAdapters)
			{
				// For eth0 in TcpIpEthernet mode the TCP/IP section is expected to show and the
				// Wi-Fi section not, per the adapter tests.
				Console.WriteLine("{0}: {1} {2}; TCP/IP or Wi-Fi section: {3}, Wi-Fi section: {4}, advanced settings: {5}",
					adapter.AdapterName, adapter.ModeCaption, (AdapterMode)adapter.AdapterModeProperty.Value,
					adapter.IsAnySectionVisible, adapter.IsWlanSectionVisible, adapter.HasAdvancedSettings);
			}

			// Index 0 is eth0 because the sources follow the order in which the bags were added.
			var ethernet = settings.NetworkAdapters[0];
			ethernet.TcpIPv4Address.Value = " 10.0.0.20 ";
			Console.WriteLine("{0}: IPv4 address set to '{1}', unsaved changes: {2}", ethernet.AdapterName, ethernet.TcpIPv4Address.Value, ethernet.IsDirty);
			// Save writes the edited attributes into the target's bags and reloads, which clears
			// IsDirty.
			settings.Save();
			Console.WriteLine("Saved; unsaved changes: {0}", ethernet.IsDirty);
			foreach (var adapter in target.NetworkAdapters)
			{
				// The default covers attributes an adapter lacks: eth0 has no Wi-Fi SSID, and
				// wlan0 has no IPv4 address.
				Console.WriteLine("The target's {0}: IPv4 address {1}, Wi-Fi network '{2}'", adapter[AttributeTag.DriverItemName0].Value,
					adapter.GetPropertyOrDefault(NetworkAttribute.TcpIPv4Address0, string.Empty).Value, adapter.GetPropertyOrDefault(NetworkAttribute.WlanCurrentSsid, string.Empty).Value);
			}
		}
	}
}
