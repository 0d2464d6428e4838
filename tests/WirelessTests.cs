/*
 * xUnit tests for the Wi-Fi parts of an adapter source. Each one loads a single wlan0 through
 * Target, which sees seven networks, keeps three saved and is connected to "Lab". The tests select
 * networks, run the commands of the status lines and change fields. They then check which fields
 * show, the status texts, the security choices, dirty state, and how the saved list is laid out in
 * the bag.
 */
using System.Linq;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Config.NetworkConfig.Models;
using NationalInstruments.Internal.SystemApi;
using Xunit;

namespace NationalInstruments.Config.NetworkConfig.Tests
{
	public class WirelessTests
	{
		/// <summary>
		/// Builds a fresh target per call, so tests that load twice get two independent adapters.
		/// </summary>
		static NetworkAdapterSource Load(AdapterMode mode)
		{
			var target = new Target();
			target.Add("wlan0", mode, isWireless: true);
			return target.Load().NetworkAdapters.Single();
		}

		/// <summary>
		/// Picks the first option with that SSID; First throws if none matches.
		/// </summary>
		static void Select(NetworkAdapterSource adapter, string ssid)
		{
			adapter.WlanNetworks.SelectedNetwork = adapter.WlanNetworks.Networks.First(option => option.Network.SSID == ssid);
		}

		[Fact]
		public void WifiClient_ListsTheNetworksAndSelectingOneMakesItCurrent()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);
			var networks = adapter.WlanNetworks;

			// The seven available networks keep their bag order, and one manual option with an
			// empty SSID always ends the list.
			Assert.Equal(new[] { "Lab", "Guest", "Home", "Cafe", "Old", "Shop", "Corp", "" }, networks.Networks.Select(option => option.Network.SSID));
			Assert.Same(WirelessNetworkOption.ManualConnectionOption, networks.Networks.Last());
			Assert.True(networks.IsSelectedNetworkConnected);
			Assert.Equal("Lab", adapter.WlanCurrentConnectionStatus.ConnectedSsid);

			// Selecting a network writes its SSID as current and asks for a save. Going back to
			// Lab clears the dirty state, since the values match what was loaded again.
			Select(adapter, "Cafe");
			Assert.Equal("Cafe", adapter.WlanCurrentSsid.Value);
			Assert.Equal(StringLibrary.ConnectionStatusSaveSettings, adapter.WlanNetworkStatus.StatusText);
			Assert.True(adapter.IsDirty);

			Select(adapter, "Lab");
			Assert.False(adapter.IsDirty);
		}

		[Fact]
		public void SelectingANetwork_SetsTheStatusLinesAndCommands()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);
			// For the saved, connected Lab, the security line offers Remove and Edit and no
			// connection status shows.
			Assert.True(adapter.WlanSecurityStatus.ShouldDisplay);
			Assert.Equal(StringLibrary.StatusCommandRemove, adapter.WlanSecurityStatus.CommandCaption1);
			Assert.Equal(StringLibrary.StatusCommandEdit, adapter.WlanSecurityStatus.CommandCaption2);
			Assert.False(adapter.WlanNetworkStatus.ShouldDisplay);

			// "Old" is a Wep network that is not saved, so credentials are requested.
			Select(adapter, "Old");
			Assert.Equal(StringLibrary.ConnectionStatusEnterCred, adapter.WlanNetworkStatus.StatusText);
			Assert.False(adapter.WlanSecurityStatus.ShouldDisplay);

			// "Guest" is open and saved: no key is needed, and its own saved status line appears.
			Select(adapter, "Guest");
			Assert.Equal(StringLibrary.ConnectionStatusSaveSettings, adapter.WlanNetworkStatus.StatusText);
			Assert.True(adapter.WlanOpenNetworkSavedStatus.ShouldDisplay);

			// The manual option empties the SSID, defaults security to Open and shows both fields
			// for typing.
			adapter.WlanNetworks.SelectedNetwork = WirelessNetworkOption.ManualConnectionOption;
			Assert.Equal(StringLibrary.ConnectionStatusEnterInfo, adapter.WlanNetworkStatus.StatusText);
			Assert.True(adapter.WlanCurrentSsid.ShouldDisplay && adapter.WlanCurrentSecurityType.ShouldDisplay);
			Assert.Equal("", adapter.WlanCurrentSsid.Value);
			Assert.Equal((uint)WlanSecurityType.Open, adapter.WlanCurrentSecurityType.Value);
		}

		[Fact]
		public void SecurityType_ShowsItsKeyFieldsAndEapTlsTheCertificate()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);
			Assert.False(adapter.WlanWpaPassphrase.ShouldDisplay);

			// The key fields follow the security type: Wep shows the WEP key, WpaPsk the
			// passphrase, and Wpa2Eap the user, password and EAP type. The client certificate
			// appears only when the EAP type is EapTls.
			Select(adapter, "Old");
			Assert.True(adapter.WlanWepKey.ShouldDisplay);
			Assert.False(adapter.WlanWpaPassphrase.ShouldDisplay);

			Select(adapter, "Shop");
			Assert.True(adapter.WlanWpaPassphrase.ShouldDisplay);
			Assert.False(adapter.WlanWepKey.ShouldDisplay);

			Select(adapter, "Corp");
			Assert.True(adapter.WlanUsername.ShouldDisplay && adapter.WlanPassword.ShouldDisplay && adapter.WlanCurrentEapType.ShouldDisplay);
			Assert.False(adapter.WlanClientCertificate.ShouldDisplay);
			adapter.WlanCurrentEapType.Value = (uint)WlanEapType.EapTls;
			Assert.True(adapter.WlanClientCertificate.ShouldDisplay);
		}

		[Fact]
		public void RemovingASavedNetwork_CompactsTheSavedList()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);
			Select(adapter, "Guest");

			// Removing Guest (saved entry 1) compacts the list: "Home" moves from index 2 to 1
			// with its security type, index 2 is deleted and the count drops to 2.
			adapter.WlanOpenNetworkSavedStatus.Command1();

			var bag = adapter.PropertyBag;
			Assert.Equal(2u, bag[NetworkAttribute.WlanSavedNetworksCount].Value);
			Assert.Equal("Lab", bag[NetworkAttribute.WlanSavedNetworksSsid0].Value);
			Assert.Equal("Home", bag[NetworkAttribute.WlanSavedNetworksSsid0 + 1].Value);
			Assert.Equal((uint)WlanSecurityType.Wpa2Psk, bag[NetworkAttribute.WlanSavedNetworksSecurityType0 + 1].Value);
			Assert.False(bag.ContainsProperty(NetworkAttribute.WlanSavedNetworksSsid0 + 2));
			Assert.False(adapter.WlanOpenNetworkSavedStatus.ShouldDisplay);
		}

		[Fact]
		public void ConnectedSavedNetwork_RemoveDisconnectsAndEditAsksForTheKeyAgain()
		{
			var removed = Load(AdapterMode.TcpIpWlan);
			// Removing the connected Lab also clears the selection and SSID and reports a
			// disconnect.
			removed.WlanSecurityStatus.Command1();

			Assert.Null(removed.WlanNetworks.SelectedNetwork);
			Assert.Equal("", removed.WlanCurrentSsid.Value);
			Assert.True(removed.WlanNetworkStatus.ShouldDisplay);
			Assert.Equal(StringLibrary.ConnectionStatusDisconnect, removed.WlanNetworkStatus.StatusText);
			Assert.Equal(2u, removed.PropertyBag[NetworkAttribute.WlanSavedNetworksCount].Value);

			var edited = Load(AdapterMode.TcpIpWlan);
			// Edit keeps Lab connected but no longer saved, and asks for its details again,
			// passphrase included.
			edited.WlanSecurityStatus.Command2();

			Assert.True(edited.WlanNetworks.IsSelectedNetworkConnected);
			Assert.False(edited.WlanNetworks.IsSelectedNetworkSaved);
			Assert.Equal(StringLibrary.ConnectionStatusEnterInfo, edited.WlanNetworkStatus.StatusText);
			Assert.True(edited.WlanWpaPassphrase.ShouldDisplay);
		}

		[Fact]
		public void RefreshNetworks_RereadsTheAvailableNetworksKeepingTheSelection()
		{
			var target = new Target();
			var bag = target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			var adapter = target.Load().NetworkAdapters.Single();
			Select(adapter, "Cafe");
			// The bag changes after loading: the count grows to 8, entry 3 is renamed "New" and a
			// "Cafe" is added at index 7. The refresh yields eight networks plus the manual
			// option, and the selection moves to the entry now holding "Cafe".
			bag[NetworkAttribute.WlanAvailableCount] = 8u;
			bag[NetworkAttribute.WlanAvailableSsid0 + 3] = "New";
			bag[NetworkAttribute.WlanAvailableSsid0 + 7] = "Cafe";
			bag[NetworkAttribute.WlanAvailableConnectionType0 + 7] = (uint)WlanConnectionType.Infrastructure;
			bag[NetworkAttribute.WlanAvailableSecurityType0 + 7] = (uint)WlanSecurityType.Open;

			adapter.WlanNetworks.RefreshNetworks();

			Assert.Equal(9, adapter.WlanNetworks.Networks.Count);
			Assert.Equal("New", adapter.WlanNetworks.Networks[3].Network.SSID);
			Assert.Same(adapter.WlanNetworks.Networks[7], adapter.WlanNetworks.SelectedNetwork);
		}

		[Fact]
		public void AccessPoint_ShowsTheSavedCreatedNetworkAndEditOpensItsFields()
		{
			// In access point mode the saved created network is shown read-only. Its security
			// choices come from WlanSupportedCreateAccessPointSecurityTypes (Open and Wpa2Psk).
			var adapter = Load(AdapterMode.TcpIpAccessPoint);
			Assert.True(adapter.WlanCreateNetworkSecurityStatus.ShouldDisplay);
			Assert.False(adapter.WlanCurrentSsid.IsWritable || adapter.WlanCurrentChannel.ShouldDisplay);
			Assert.Equal(new object[] { (uint)WlanSecurityType.Open, (uint)WlanSecurityType.Wpa2Psk }, adapter.WlanCurrentSecurityType.Choices);

			// Command1 opens the created network for editing, which makes SSID, channel and
			// passphrase editable and marks the adapter dirty.
			adapter.WlanCreateNetworkSecurityStatus.Command1();

			Assert.Equal("Lab", adapter.WlanCurrentSsid.Value);
			Assert.True(adapter.WlanCurrentSsid.IsWritable && adapter.WlanCurrentChannel.ShouldDisplay && adapter.WlanWpaPassphrase.ShouldDisplay);
			Assert.False(adapter.WlanCreateNetworkSecurityStatus.ShouldDisplay);
			Assert.True(adapter.IsDirty);
			// Ad hoc draws its choices from the ad hoc set instead, Open and Wep.
			adapter.WlanCurrentConnectionType.Value = (uint)WlanConnectionType.AdHoc;
			Assert.Equal(new object[] { (uint)WlanSecurityType.Open, (uint)WlanSecurityType.Wep }, adapter.WlanCurrentSecurityType.Choices);
		}

		[Fact]
		public void SwitchingAClientToAccessPoint_StartsAFreshNetwork()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);

			// Switching a client to access point mode starts a blank network on channel 1, with
			// neither the saved status line nor the network list.
			adapter.AdapterModeProperty.Value = (uint)AdapterMode.TcpIpAccessPoint;

			Assert.Equal("", adapter.WlanCurrentSsid.Value);
			Assert.Equal(1u, adapter.WlanCurrentChannel.Value);
			Assert.True(adapter.WlanCurrentSsid.IsWritable && adapter.WlanCurrentChannel.ShouldDisplay);
			Assert.False(adapter.WlanCreateNetworkSecurityStatus.ShouldDisplay || adapter.WlanNetworks.ShouldDisplay);
		}

		[Fact]
		public void Countries_AreSortedByNameWithTheBlankEntryLast()
		{
			var adapter = Load(AdapterMode.TcpIpWlan);
			// The captions are sorted except the last, which is the blank entry with value -1.
			// WlanCountry.Choices omits that entry, so it holds one fewer option.
			var captions = adapter.WlanSortedCountries.Select(option => option.Caption).ToList();

			Assert.Equal(captions.Take(captions.Count - 1).OrderBy(caption => caption), captions.Take(captions.Count - 1));
			Assert.Equal(-1, adapter.WlanSortedCountries.Last().Value);
			Assert.Equal("", captions.Last());
			Assert.Equal(captions.Count - 1, adapter.WlanCountry.Choices.Count);
			Assert.Equal(840, adapter.WlanSortedCountries.Single(option => option.Caption == "United States").Value);
			Assert.True(adapter.WlanCountry.IsWritable);
		}

		/// <summary>
		/// The lock condition is given once as a bool and once as a uint, and either one makes the
		/// country read-only.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData((uint)WlanCountryCodeLockCondition.Always)]
		public void Country_IsReadOnlyWhenLocked(object lockCondition)
		{
			var target = new Target();
			target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true)[NetworkAttribute.WlanCountryCodeLockCondition] = new PropertyValue(lockCondition);

			Assert.False(target.Load().NetworkAdapters.Single().WlanCountry.IsWritable);
		}
	}
}
