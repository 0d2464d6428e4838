/*
 * xUnit tests for the adapter sources of NetworkSettingsModel. Each test builds its own Target, so
 * no state is shared between them. A test fills the target with adapter bags, loads a model and
 * drives the sources through their properties. It then asserts which sections show, how names are
 * formed, how input is checked, how dirty state moves, how the primary adapter changes, how
 * EtherCAT values are chosen, and what Save writes back to or keeps from the target. Several tests
 * also edit the target's bags after loading to mimic the device changing underneath the model.
 */
using System.Linq;
using System.Threading;
using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Config.NetworkConfig.Models;
using NationalInstruments.Internal.MAX.Interop;
using NationalInstruments.Internal.MAX.ObjectModel;
using Xunit;

namespace NationalInstruments.Config.NetworkConfig.Tests
{
	public class AdapterTests
	{
		[Fact]
		public void Load_MakesSourcesWhoseFieldsFollowTheirMode()
		{
			var target = new Target();
			// EtherCAT fields appear only while the web server runs. The theory below shows an
			// EtherCAT adapter with a stopped server displaying nothing.
			target.Item.SystemWebServerStatus = SystemWebServerStatus.Running;
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			target.Add("eth1", AdapterMode.EtherCAT);
			target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			target.Add("wlan1", AdapterMode.TcpIpAccessPoint, isWireless: true);

			var adapters = target.Load().NetworkAdapters;

			// The sources keep the order in which the bags were added to the target.
			Assert.Equal(new[] { "eth0", "eth1", "wlan0", "wlan1" }, adapters.Select(adapter => adapter.RawAdapterName));
			Assert.True(adapters[0].IsAnySectionVisible && adapters[0].TcpIPv4Address.ShouldDisplay);
			Assert.False(adapters[0].IsWlanSectionVisible);
			// EtherCAT shows its own master fields while reporting no TCP/IP or Wi-Fi section.
			Assert.True(adapters[1].EtherCATMasterID.ShouldDisplay && adapters[1].EtherCATMasterRedundancyModel.ShouldDisplay);
			Assert.False(adapters[1].IsAnySectionVisible);
			Assert.True(adapters[2].IsWlanSectionVisible && adapters[2].WlanNetworks.ShouldDisplay);
			// In access point mode the SSID field shows but the list of networks to join does not.
			Assert.True(adapters[3].IsWlanSectionVisible && adapters[3].WlanCurrentSsid.ShouldDisplay);
			Assert.False(adapters[3].WlanNetworks.ShouldDisplay);
		}

		/// <summary>
		/// Covers two cases: a disabled adapter even with the server running, and EtherCAT with the
		/// server stopped. In both, no master ID is written into the bag, unlike the suggestion
		/// made when EtherCAT is shown.
		/// </summary>
		[Theory]
		[InlineData(AdapterMode.Disabled, SystemWebServerStatus.Running)]
		[InlineData(AdapterMode.EtherCAT, SystemWebServerStatus.Stopped)]
		public void Load_ShowsNoSectionForADisabledAdapterOrEtherCATWithoutTheWebServer(AdapterMode mode, SystemWebServerStatus serverStatus)
		{
			var target = new Target();
			target.Item.SystemWebServerStatus = serverStatus;
			target.Add("eth0", mode);

			var adapter = target.Load().NetworkAdapters.Single();

			Assert.False(adapter.IsAnySectionVisible);
			Assert.False(adapter.EtherCATMasterID.ShouldDisplay);
			Assert.False(adapter.PropertyBag.ContainsProperty(NetworkAttribute.EtherCATMasterID));
		}

		[Fact]
		public void Naming_UsesTheAliasOrTheDefaultCaptionAndMarksThePrimary()
		{
			var target = new Target();
			// The alias replaces the default caption.
			target.Add("eth0", AdapterMode.TcpIpEthernet)[AttributeTag.DriverUserAlias0] = "Lab bench";
			// This alias has the same form as a default caption, and the test expects the name
			// built from type and raw name ("Ethernet Adapter eth1") instead.
			target.Add("eth1", AdapterMode.TcpIpEthernet)[AttributeTag.DriverUserAlias0] = "Ethernet Interface 7";
			target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true)[NetworkAttribute.AdapterIsPrimary] = true;

			var adapters = target.Load().NetworkAdapters;

			Assert.Equal("Lab bench", adapters[0].AdapterName);
			Assert.Equal("Ethernet Adapter eth1", adapters[1].AdapterName);
			// A wireless type gives "Wireless Adapter", and the primary flag adds the " (Primary)"
			// suffix.
			Assert.Equal("Wireless Adapter wlan0 (Primary)", adapters[2].AdapterName);
			Assert.Equal(StringLibrary.ModeCaption, adapters[0].ModeCaption);
			Assert.Equal(StringLibrary.WirelessModeCaption, adapters[2].ModeCaption);
		}

		[Fact]
		public void TcpIpEditing_ChecksAddressesAndFollowsTheModes()
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			var adapter = target.Load().NetworkAdapters.Single();

			// Three edits are made at once: the gateway padding is trimmed, Dynamic makes the
			// address read-only, and Polling reveals the polling interval.
			adapter.TcpIPv4Gateway.Value = " 10.0.0.254 ";
			adapter.TcpIPRequestMode.Value = (uint)TcpIpRequestMode.Dynamic;
			adapter.TcpCurrentPacketDetection.Value = (uint)TcpPacketDetection.Polling;

			Assert.Equal("10.0.0.254", adapter.TcpIPv4Gateway.Value);
			Assert.False(adapter.TcpIPv4Address.IsWritable);
			Assert.True(adapter.TcpPollingInterval.ShouldDisplay);
		}

		[Theory]
		[InlineData("", "0.0.0.0", null)]
		[InlineData("  10.1.2.3\t", "10.1.2.3", null)]
		[InlineData("fe80::1", "10.0.0.2", "ValidationErrorIPAddressFormat")]
		public void IPv4Address_BlankBecomesZeroTextIsTrimmedAndOthersAreRefused(string text, string stored, string error)
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			var address = target.Load().NetworkAdapters.Single().TcpIPv4Address;

			address.Value = text;

			Assert.Equal(stored, address.Value);
			Assert.Equal(error == null ? null : StringLibrary.ValidationErrorIPAddressFormat, address.ErrorMessage);
		}

		[Fact]
		public void TcpIpRules_RequestModeSetsWritabilityPollingGetsAnIntervalAndRangesAreChecked()
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			var adapter = target.Load().NetworkAdapters.Single();
			Assert.True(adapter.TcpIPv4Subnet.IsWritable);

			adapter.TcpIPRequestMode.Value = (uint)TcpIpRequestMode.Dynamic;
			Assert.False(adapter.TcpIPv4Subnet.IsWritable);
			adapter.TcpIPRequestMode.Value = (uint)TcpIpRequestMode.Static;
			Assert.True(adapter.TcpIPv4Subnet.IsWritable);

			// Target.Add sets no current packet detection, so the polling interval and advanced
			// settings start hidden.
			Assert.False(adapter.TcpPollingInterval.ShouldDisplay || adapter.HasAdvancedSettings);
			// Choosing Polling fills the interval with 1 and marks that attribute changed in the
			// bag, so a save would send it.
			adapter.TcpCurrentPacketDetection.Value = (uint)TcpPacketDetection.Polling;
			Assert.True(adapter.HasAdvancedSettings);
			Assert.Equal(1u, adapter.TcpPollingInterval.Value);
			Assert.True(adapter.PropertyBag.IsPropertyChanged(NetworkAttribute.TcpPollingInterval));

			// 10001 is out of range: the value stays 1 and an error message is set.
			adapter.TcpPollingInterval.Value = 10001;
			Assert.Equal(1u, adapter.TcpPollingInterval.Value);
			Assert.NotNull(adapter.TcpPollingInterval.ErrorMessage);
			// The text "1500" is parsed into the uint 1500.
			adapter.TcpMaxTransmissionUnit.Value = "1500";
			Assert.Equal(1500u, adapter.TcpMaxTransmissionUnit.Value);
			// SignaledInterrupt is not among the supported flags (LineInterrupt and Polling), so
			// the request is ignored and Polling stays.
			adapter.TcpCurrentPacketDetection.Value = (uint)TcpPacketDetection.SignaledInterrupt;
			Assert.Equal((uint)TcpPacketDetection.Polling, adapter.TcpCurrentPacketDetection.Value);
		}

		[Fact]
		public void DirtyState_FollowsTheChangedPropertiesAndTellsAnAddressChange()
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			var adapter = target.Load().NetworkAdapters.Single();
			// Counts IsDirtyChanged events. Only the subnet edit moves IsDirty from false to true.
			// The later address edit finds it already true and raises nothing, so the count stays
			// 1.
			var events = 0;
			adapter.IsDirtyChanged += (sender, e) => events++;
			Assert.False(adapter.IsDirty);

			adapter.TcpIPv4Subnet.Value = "255.255.0.0";
			Assert.True(adapter.IsDirty);
			Assert.False(adapter.IsAddressDirty);
			adapter.TcpIPv4Address.Value = "10.0.0.3";
			// IsAddressDirty covers the IPv4 address and not the subnet.
			Assert.True(adapter.IsAddressDirty);
			Assert.Equal(1, events);
		}

		[Fact]
		public void MakePrimary_MovesThePrimaryAndNarrowsTheModes()
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet)[NetworkAttribute.AdapterIsPrimary] = true;
			target.Add("eth1", AdapterMode.TcpIpEthernet);
			var settings = target.Load();
			var first = settings.NetworkAdapters[0];
			var second = settings.NetworkAdapters[1];
			// Only a non-primary adapter offers making itself primary.
			Assert.True(second.IsMakePrimaryButtonVisible && second.CanMakePrimary);
			Assert.False(first.CanMakePrimary);

			// After MakePrimary the test marks the old primary as default and refreshes before
			// checking. The new primary is then limited to TcpIpEthernet and the old one to
			// Disabled.
			settings.MakePrimary(second);
			first.IsDefault = true;
			settings.RefreshItem();

			Assert.Same(second, settings.PrimaryAdapterSource);
			Assert.Equal("Ethernet Adapter eth1 (Primary)", second.AdapterName);
			Assert.Equal(new object[] { (uint)AdapterMode.TcpIpEthernet }, second.AdapterModeProperty.Choices);
			Assert.Equal(new object[] { (uint)AdapterMode.Disabled }, first.AdapterModeProperty.Choices);
			// Losing write access withdraws CanMakePrimary, and the lock hides the button itself.
			settings.CanWrite = false;
			Assert.False(first.CanMakePrimary);
			settings.IsMakePrimaryLocked = true;
			Assert.False(first.IsMakePrimaryButtonVisible);

			// Reverting the primary flag removes the only change on eth1, so it is clean again.
			second.RevertIsPrimary(false);
			Assert.False(second.IsDirty);
		}

		[Fact]
		public void EtherCAT_SuggestsTheLowestUnusedMasterID()
		{
			var target = new Target();
			target.Item.SystemWebServerStatus = SystemWebServerStatus.Running;
			// Master IDs 0, 1 and 3 are taken, so the free eth9 is expected to get 2, the lowest
			// gap. That suggestion counts as an edit, so the adapter loads dirty.
			foreach (var id in new[] { 0u, 1u, 3u })
			{
				target.Add("eth" + id, AdapterMode.EtherCAT)[NetworkAttribute.EtherCATMasterID] = id;
			}
			target.Add("eth9", AdapterMode.EtherCAT);

			var adapter = target.Load().NetworkAdapters.Last();

			Assert.Equal(2u, adapter.EtherCATMasterID.Value);
			Assert.True(adapter.IsDirty);
		}

		[Fact]
		public void EtherCAT_RefusesRedundancyWhileAnotherAdapterHasItAndHandsItOver()
		{
			var target = new Target();
			target.Item.SystemWebServerStatus = SystemWebServerStatus.Running;
			target.Add("eth0", AdapterMode.EtherCAT)[NetworkAttribute.EtherCATMasterRedundancy] = true;
			target.Add("eth1", AdapterMode.EtherCAT)[NetworkAttribute.EtherCATMasterRedundancy] = false;
			var adapters = target.Load().NetworkAdapters;

			// Only one adapter may hold redundancy. While eth0 has it, eth1's request is refused
			// with a message. Once eth0 clears it, eth1 is expected to read true.
			adapters[1].EtherCATMasterRedundancyModel.Value = true;
			Assert.Equal(false, adapters[1].EtherCATMasterRedundancyModel.Value);
			Assert.Equal(StringLibrary.EtherCATRedundancyValidationMessage, adapters[1].EtherCATMasterRedundancyModel.ErrorMessage);

			adapters[0].EtherCATMasterRedundancyModel.Value = false;
			Assert.Equal(true, adapters[1].EtherCATMasterRedundancyModel.Value);
		}

		[Fact]
		public void Save_WritesTheEditsToTheTargetAndReloadsClean()
		{
			var target = new Target();
			// The returned bag is the same object the model writes to on save, so the test can
			// inspect it afterwards.
			var bag = target.Add("eth0", AdapterMode.TcpIpEthernet);
			var settings = target.Load();
			var adapter = settings.NetworkAdapters.Single();
			adapter.TcpIPv4Address.Value = "10.0.0.9";

			settings.Save();

			Assert.Equal("10.0.0.9", bag[NetworkAttribute.TcpIPv4Address0].Value);
			Assert.False(adapter.IsDirty);
			Assert.Empty(target.Warnings);
		}

		[Fact]
		public void Save_IsRefusedWithAWarningWhileTheCountryIsBlank()
		{
			var target = new Target();
			var bag = target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			var settings = target.Load();
			var adapter = settings.NetworkAdapters.Single();
			// -1 is the blank country entry. Writing it with updateChangeInfo marks it as a
			// change, so Save validates it, warns and writes nothing: the bag keeps 840 and the
			// edit stays unsaved.
			adapter.WlanCountry.Bag.SetProperty(NetworkAttribute.WlanCountryCode, -1, updateChangeInfo: true);

			settings.Save();

			Assert.Equal(new[] { StringLibrary.SaveFailedMessageNoCountryCode }, target.Warnings);
			Assert.Equal(840, bag[NetworkAttribute.WlanCountryCode].Value);
			Assert.True(adapter.IsDirty);
		}

		[Fact]
		public void Save_SendsNoCredentialsOfASavedNetwork()
		{
			var target = new Target();
			var bag = target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			var settings = target.Load();
			// The current network Lab is already saved. The test expects the entered passphrase
			// not to reach the bag as a WlanSecurityKey.
			settings.NetworkAdapters.Single().WlanWpaPassphrase.Value = "secret";

			settings.Save();

			Assert.False(bag.ContainsProperty(NetworkAttribute.WlanSecurityKey));
		}

		[Fact]
		public void Save_RefusedByTheTargetKeepsTheEdits()
		{
			var target = new Target();
			var bag = target.Add("eth0", AdapterMode.TcpIpEthernet);
			var settings = target.Load();
			var adapter = settings.NetworkAdapters.Single();
			adapter.TcpIPv4Address.Value = "10.0.0.9";
			// Renaming the item URI after loading makes the target reject the save. SaveCompleted
			// then carries a non-zero code, the bag keeps its old address, and the model keeps the
			// edit.
			bag[AttributeTag.ItemURI] = "target/renamed";
			OperationCompleteEventArgs outcome = null;
			settings.SaveCompleted += (sender, e) => outcome = e;

			settings.Save();

			Assert.NotEqual(0, outcome.FirstErrorOrWarning.Code);
			Assert.Equal("10.0.0.2", bag[NetworkAttribute.TcpIPv4Address0].Value);
			Assert.True(adapter.IsDirty);
			Assert.Equal("10.0.0.9", adapter.TcpIPv4Address.Value);
		}

		[Fact]
		public void Save_OfAWirelessAdapterPollsTheConnectionThenRefreshes()
		{
			var target = new Target();
			target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			var settings = target.Load();
			var adapter = settings.NetworkAdapters.Single();
			// Index 3 is "Cafe" in the order Target.Add uses. Choosing it changes the connection,
			// so Save polls the connection status.
			adapter.WlanNetworks.SelectedNetwork = adapter.WlanNetworks.Networks[3];
			var refreshes = 0;
			settings.RefreshCompleted += (sender, e) => refreshes++;

			settings.Save();

			// Two refreshes are expected: one after the save and one once the poll sees status 1.
			Assert.Equal(2, refreshes);
			Assert.Equal(1u, adapter.WlanCurrentConnectionStatus.Value);
			Assert.Null(adapter.TcpIPv4Address.PlaceHolderText);
			Assert.False(adapter.IsDirty);
		}

		[Fact]
		public void Save_OfAWirelessAdapterPollsAgainWhileTheConnectionIsUnderWay()
		{
			var target = new Target();
			var bag = target.Add("wlan0", AdapterMode.TcpIpWlan, isWireless: true);
			// Starting from 6 keeps the poll running after Save returns. The status is switched to
			// 1 only afterwards, and the handler waits up to five seconds for the refresh that
			// follows on another thread.
			bag[NetworkAttribute.WlanConnectionStatus] = 6u;
			var settings = target.Load();
			settings.NetworkAdapters.Single().WlanNetworks.SelectedNetwork = settings.NetworkAdapters.Single().WlanNetworks.Networks[3];
			var refreshed = new ManualResetEventSlim();
			settings.Save();
			bag[NetworkAttribute.WlanConnectionStatus] = 1u;
			settings.RefreshCompleted += (sender, e) => refreshed.Set();

			Assert.True(refreshed.Wait(5000));
		}

		[Fact]
		public void Dispose_RemovesAndUnhooksAnAdapterThatTheTargetNoLongerHas()
		{
			var target = new Target();
			target.Add("eth0", AdapterMode.TcpIpEthernet);
			target.Add("eth1", AdapterMode.TcpIpEthernet);
			var settings = target.Load();
			var removed = settings.NetworkAdapters[1];
			var events = 0;
			removed.PropertyChanged += (sender, e) => events++;

			// Dropping the bag and refreshing removes eth1's source. The CanWrite change would
			// raise PropertyChanged on any source still hooked up, so zero events shows the
			// removed one was unhooked.
			target.Item.NetworkAdapters.RemoveAt(1);
			settings.RefreshItem();
			settings.CanWrite = false;

			Assert.Equal(new[] { "eth0" }, settings.NetworkAdapters.Select(adapter => adapter.RawAdapterName));
			Assert.Equal(0, events);
		}
	}
}
