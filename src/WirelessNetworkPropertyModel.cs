using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// The networks list of a wireless adapter. The selection is kept in the adapter's bag under
	/// <see cref="NetworkAttribute.WirelessNetworkSelection"/>, so that the adapter handles a new selection.
	/// </summary>
	public class WirelessNetworkPropertyModel : SysApiPropertyModel
	{
		readonly NetworkAdapterSource _source;
		List<WirelessNetworkOption> _networks = new List<WirelessNetworkOption>();

		/// <summary>
		/// Initializes a new instance of the <see cref="WirelessNetworkPropertyModel"/> class.
		/// </summary>
		/// <param name="bag">The adapter's bag.</param>
		/// <param name="source">The adapter.</param>
		public WirelessNetworkPropertyModel(PropertyBag bag, NetworkAdapterSource source)
			: base(bag, NetworkAttribute.WirelessNetworkSelection)
		{
			_source = source;
			ConnectedNetwork = new NetworkID(new PropertyBag());
		}

		/// <summary>
		/// Gets the available networks, then the entry for a network typed in by hand.
		/// </summary>
		public IList<WirelessNetworkOption> Networks => _networks;

		/// <summary>
		/// Gets or sets the selected entry, or null. A network other than the connected one
		/// becomes the adapter's current network as a change.
		/// </summary>
		public WirelessNetworkOption SelectedNetwork
		{
			get
			{
				var index = (int)Bag.GetPropertyOrDefault(Tag, -1);
				return index >= 0 && index < _networks.Count ? _networks[index] : null;
			}
			set
			{
				if (value != null)
				{
					var isChange = !value.Network.Equals(ConnectedNetwork);
					Bag.SetProperty(NetworkAttribute.WlanCurrentSsid, value.Network.SSID, isChange);
					Bag.SetProperty(NetworkAttribute.WlanCurrentConnectionType, (uint)value.Network.ConnectionType, isChange);
					Bag.SetProperty(NetworkAttribute.WlanCurrentSecurityType, (uint)value.Network.SecurityType, isChange);
				}
				Bag.SetProperty(Tag, _networks.IndexOf(value), updateChangeInfo: false);
			}
		}

		/// <summary>
		/// Gets the network that the target is connected to, empty when none.
		/// </summary>
		public NetworkID ConnectedNetwork { get; private set; }

		/// <summary>
		/// Gets the adapter mode in which the target is connected.
		/// </summary>
		public AdapterMode ConnectedNetworkAdapterMode { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the selected network is the connected one.
		/// </summary>
		public bool IsSelectedNetworkConnected => SelectedNetwork?.Network.Equals(ConnectedNetwork) == true;

		/// <summary>
		/// Gets a value indicating whether the selected network is in the adapter's saved networks.
		/// </summary>
		public bool IsSelectedNetworkSaved
		{
			get
			{
				var selected = SelectedNetwork;
				var count = (uint)Bag.GetPropertyOrDefault(NetworkAttribute.WlanSavedNetworksCount, 0u);
				return selected != null && Enumerable.Range(0, (int)count).Any(index => new NetworkID(Bag, index, NetworkIDSource.Saved).Equals(selected.Network));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user removed the connected network, disconnecting on save.
		/// </summary>
		public bool IsConnectedNetworkRemoved { get; private set; }

		/// <summary>
		/// Caches the target's connected network and mode, and rebuilds the networks list.
		/// </summary>
		/// <param name="bag">The target's bag of the adapter.</param>
		/// <param name="updateSelection">True to select the connected network.</param>
		public void CacheConnectedNetwork(IReadOnlyPropertyBag bag, bool updateSelection)
		{
			ConnectedNetwork = new NetworkID(bag);
			ConnectedNetworkAdapterMode = (AdapterMode)bag.GetPropertyOrDefault(NetworkAttribute.AdapterMode, 0u).Value;
			BuildNetworks();
			if (updateSelection)
			{
				RestoreConnectedNetworkSelection();
			}
		}

		/// <summary>
		/// Selects the connected network, or nothing when it is not listed.
		/// </summary>
		public void RestoreConnectedNetworkSelection()
		{
			IsConnectedNetworkRemoved = false;
			SelectedNetwork = ConnectedNetwork.IsEmpty ? null : _networks.FirstOrDefault(option => option.Network.Equals(ConnectedNetwork));
		}

		/// <summary>
		/// Removes the selected network from the saved networks.
		/// </summary>
		public void RemoveSelectedSavedNetwork()
		{
			_source.RemoveSavedNetwork(SelectedNetwork.Network);
		}

		/// <summary>
		/// Removes the selected network from the saved networks and disconnects from it.
		/// </summary>
		public void RemoveAndClearSelectedSavedNetwork()
		{
			RemoveSelectedSavedNetwork();
			Bag.SetProperty(NetworkAttribute.WlanCurrentSsid, string.Empty, updateChangeInfo: true);
			IsConnectedNetworkRemoved = true;
			SelectedNetwork = null;
		}

		/// <summary>
		/// Scans for networks, keeping the same network selected.
		/// </summary>
		public void RefreshNetworks()
		{
			var selected = SelectedNetwork;
			_source.UpdateAvailableWirelessNetworks(() =>
			{
				BuildNetworks();
				Bag.SetProperty(Tag, selected == null ? -1 : _networks.FindIndex(option => option.Network.Equals(selected.Network)), updateChangeInfo: false);
			});
		}

		void BuildNetworks()
		{
			var count = (uint)Bag.GetPropertyOrDefault(NetworkAttribute.WlanAvailableCount, 0u);
			_networks = Enumerable.Range(0, (int)count).Select(index => new WirelessNetworkOption(new NetworkID(Bag, index, NetworkIDSource.Available))).ToList();
			_networks.Add(WirelessNetworkOption.ManualConnectionOption);
		}
	}
}
