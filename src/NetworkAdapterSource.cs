using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.MAX.Interop;
using NationalInstruments.Internal.MAX.ObjectModel;
using System.Windows.Media.Imaging;
using NationalInstruments.Internal.SystemApi;
using System.Reflection;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// A wrapper around the PropertyBag which helps send the network attributes to System Configuration.
	/// </summary>
	public class NetworkAdapterSource : Disposable, INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Event triggered when dirty status of the adapter has changed.
		/// </summary>
		public event EventHandler<IsDirtyChangedEventArgs> IsDirtyChanged;

		/// <summary>
		/// Event triggered when property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Fields

		internal const string ZeroAddress = "0.0.0.0";
		static readonly List<int> _countryCodes;
		static readonly ChoiceOptionList _wlanSortedCountries;

		readonly NetworkSettingsModel _owner;
		PropertyBag _bag;
		bool _isDefault;
		AdapterMode _currentMode;
		bool _isDirty;

		uint _originalAdapterModes;
		bool _isEditingCreatedNetwork;
		bool _etherCATRedundancyValidationError;
		bool _revertAfterSaveNeeded;

		ChoicePropertyModel _adapterModeModel;
		SingleValuePropertyModel _macAddress;

		ChoicePropertyModel _tcpIPRequestMode;
		SingleValuePropertyModel _tcpIPv4Address;
		SingleValuePropertyModel _tcpIPv4Subnet;
		SingleValuePropertyModel _tcpIPv4Gateway;
		SingleValuePropertyModel _tcpIPv4DnsServer;
		SingleValuePropertyModel _tcpIPv6Address;
		SingleValuePropertyModel _tcpIPv6Gateway;
		SingleValuePropertyModel _tcpIPv6DnsServer;

		NumericRangePropertyModel _etherCATMasterID;
		ChoicePropertyModel _etherCATMasterRedundancyModel;

		SingleValuePropertyModel _tcpRequestPreviousIP;
		ChoicePropertyModel _tcpPreferredLinkSpeed;
		ChoicePropertyModel _tcpCurrentLinkSpeed;
		SingleValuePropertyModel _tcpIsAutoCrossover;
		NumericRangePropertyModel _tcpMaxTransmissionUnit;
		ChoicePropertyModel _tcpCurrentPacketDetection;
		NumericRangePropertyModel _tcpPollingInterval;

		StatusPropertyModel _wlanNetworkStatus;
		WirelessNetworkPropertyModel _wlanNetworks;
		ConnectionPropertyModel _wlanConnectionStatus;
		SingleValuePropertyModel _wlanCurrentSsid;
		ChoicePropertyModel _wlanConnectionType;
		ChoicePropertyModel _wlanCreateConnectionType;
		ChoicePropertyModel _wlanSecurityType;
		ChoicePropertyModel _wlanAdHocSecurityType;
		ChoicePropertyModel _wlanAccessPtSecurityType;
		StatusPropertyModel _wlanSecurityStatus;
		StatusPropertyModel _wlanCreateNetworkSecurityStatus;
		StatusPropertyModel _wlanOpenNetworkSavedStatus;
		SingleValuePropertyModel _wlanWepKey;
		SingleValuePropertyModel _wlanWpaPassphrase;
		SingleValuePropertyModel _wlanUsername;
		SingleValuePropertyModel _wlanPassword;
		ChoicePropertyModel _wlanEapType;
		ClientCertificatePropertyModel _wlanClientCertificate;
		ChoicePropertyModel _wlanCurrentChannel;
		ChoicePropertyModel _wlanCountry;
		ChoicePropertyModel _wlanQoS;

		SysApiPropertyGroupManager _propertyManager;
		IWarningDisplay _warningDisplay;
		#endregion

		#region Constructors

		/// <summary>
		/// Builds the country list by reflection over StringLibrary string properties named
		/// "Country" followed by a number. That number is used as the code and the property value
		/// as the caption.
		/// </summary>
		static NetworkAdapterSource()
		{
			_wlanSortedCountries = new ChoiceOptionList();
			foreach (var property in typeof(StringLibrary).GetProperties())
			{
				if (property.PropertyType == typeof(string) && property.Name.StartsWith("Country"))
				{
					var caption = (string)property.GetValue(null, null);
					int code;
					// Properties whose suffix after "Country" is not an integer are skipped.
					if (int.TryParse(property.Name.Substring("Country".Length), out code))
					{
						_wlanSortedCountries.Add(new ChoiceOption { Value = code, Caption = caption });
					}
				}
			}
			// Sorting happens before _countryCodes is taken, so codes and captions share order.
			// The -1 blank entry is appended afterwards, so it is last and never among the
			// selectable codes.
			_wlanSortedCountries.Sort((x, y) => string.Compare(x.Caption, y.Caption, StringComparison.CurrentCultureIgnoreCase));
			_countryCodes = _wlanSortedCountries.Select(option => (int)option.Value).ToList();
			_wlanSortedCountries.Add(new ChoiceOption { Value = -1, Caption = string.Empty });
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkAdapterSource"/> class.
		/// </summary>
		/// <param name="owner">The network settings model owner.</param>
		public NetworkAdapterSource(NetworkSettingsModel owner)
		{
			_owner = owner;
			_bag = new PropertyBag();
			_owner.PropertyChanged += Owner_PropertyChanged;
		}
		#endregion

		#region Internal Interfaces
		internal void RegisterWarningDisplay(IWarningDisplay warningDisplay)
		{
			_warningDisplay = warningDisplay;
		}

		/// <summary>
		/// Refreshes the source's property bag value and the property models' underlying values.
		/// </summary>
		/// <param name="isDefault">True if the source should be the default network adapter, otherwise false.</param>
		/// <param name="bag">The property bag value to use.</param>
		/// <param name="force">True to ignore whether the adapter is dirty.</param>
		public void Reinitialize(bool isDefault, IReadOnlyPropertyBag bag, bool force)
		{
			_isDefault = isDefault;
			// A save left default values applied by the device. Once no refresh is in progress,
			// the fresh bag is forced in so that those values replace the local edits. The flag is
			// consumed here so the forced reload happens only once.
			if (_revertAfterSaveNeeded && !Item.IsRefreshInProgress())
			{
				force = true;
				_revertAfterSaveNeeded = false;
			}

			CopyBagToSource(bag, force);
			InitializePropertyModels();
			RefreshWirelessPropertyModels(bag, force);
			ProcessVisibilityRules();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the network item.
		/// </summary>
		public NetworkItem Item => _owner.Item;

		/// <summary>
		/// Gets the property bag.
		/// </summary>
		public PropertyBag PropertyBag => _bag;

		/// <summary>
		/// Gets a value indicating whether the adapter is wireless.
		/// </summary>
		public bool IsAdapterWireless => (AdapterType)_bag.GetPropertyOrDefault(NetworkAttribute.AdapterType, (uint)AdapterType.Ethernet).Value == AdapterType.Wlan;

		/// <summary>
		/// Gets the icon source which specifies whether the adapter is wireless or wired.
		/// </summary>
		public BitmapImage IconSource => new BitmapImage(new Uri(IsAdapterWireless ? "Images/Wireless.png" : "Images/Wired.png", UriKind.Relative));

		/// <summary>
		/// Gets the adapter name which indicates whether this adapter is the primary adapter.
		/// </summary>
		public string AdapterName
		{
			get
			{
				var alias = (string)_bag.GetPropertyOrDefault(AttributeTag.DriverUserAlias0, string.Empty);
				if (string.IsNullOrEmpty(alias) ||
					alias.StartsWith("Ethernet Adapter", StringComparison.InvariantCultureIgnoreCase) ||
					alias.StartsWith("Ethernet Interface", StringComparison.InvariantCultureIgnoreCase) ||
					alias.StartsWith("Wireless Adapter", StringComparison.InvariantCultureIgnoreCase) ||
					alias.StartsWith("Wireless Interface", StringComparison.InvariantCultureIgnoreCase))
				{
					alias = string.Format(IsAdapterWireless ? StringLibrary.AdapterWirelessCaption : StringLibrary.AdapterEthernetCaption, RawAdapterName);
				}
				if (IsPrimary)
				{
					alias = string.Format(StringLibrary.PrimaryAdapterCaptionFmt, alias);
				}
				return alias;
			}
		}

		/// <summary>
		/// Gets the raw adapter name.
		/// </summary>
		public string RawAdapterName
		{
			get
			{
				string rawName = null;
				try
				{
					rawName = (string)_bag.GetProperty(AttributeTag.DriverItemName0);
				}
				catch (SysApiException)
				{
				}
				return rawName;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the network adapter is the default.
		/// </summary>
		public bool IsDefault
		{
			get
			{
				return _isDefault;
			}
			set
			{
				_isDefault = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this adapter is the primary network adapter.
		/// </summary>
		public bool IsPrimary
		{
			get { return (bool)_bag.GetPropertyOrDefault(NetworkAttribute.AdapterIsPrimary, false); }
			internal set { _bag.SetProperty(NetworkAttribute.AdapterIsPrimary, value, updateChangeInfo: true); }
		}

		public void RevertIsPrimary(bool originalValue)
		{
			// The revert writes without change info, so restoring the original value stops this
			// tag counting as dirty.
			_bag.SetProperty(NetworkAttribute.AdapterIsPrimary, originalValue, updateChangeInfo: false);
			UpdateIsDirty();
		}

		/// <summary>
		/// Gets a value indicating whether the show "Make Primary" should be enabled.
		/// </summary>
		public bool CanMakePrimary => !IsPrimary && CanWrite;

		/// <summary>
		/// Gets a value indicating whether "Make Primary" button should be displayed.
		/// </summary>
		public bool IsMakePrimaryButtonVisible => _owner.NetworkAdapters.Count > 1 && !_owner.IsMakePrimaryLocked;

		/// <summary>
		/// Gets a value indicating whether the network adapter has advanced settings which should be visible.
		/// </summary>
		public bool HasAdvancedSettings => IsMakePrimaryButtonVisible || _propertyManager.AreAnyVisible("Advanced_Section");

		/// <summary>
		/// Gets a value indicating whether the network adapter has unsaved changes.
		/// </summary>
		public bool IsDirty
		{
			get { return _isDirty; }
			private set
			{
				if (value != _isDirty)
				{
					_isDirty = value;
					OnIsDirtyChanged();
					OnPropertyChanged("IsDirty");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the network adapter's IP address has been modified by the user.
		/// </summary>
		public bool IsAddressDirty
		{
			get
			{
				// Changes to the address, request mode or adapter mode all count as address
				// changes.
				return _bag.ChangedTags.Contains(NetworkAttribute.TcpIPv4Address0) ||
					_bag.ChangedTags.Contains(NetworkAttribute.TcpIPRequestMode) ||
					_bag.ChangedTags.Contains(NetworkAttribute.AdapterMode);
			}
		}

		void UpdateIsDirty()
		{
			// Dirty is derived solely from changed tags, so set properties with updateChangeInfo
			// false never count.
			IsDirty = _bag.ChangedTags.Any();
		}

		void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CanWrite")
			{
				ProcessVisibilityRules();
				OnPropertyChanged(nameof(CanWrite));
				OnPropertyChanged(nameof(CanMakePrimary));
			}
		}
		/// <summary>
		/// Gets a value indicating whether this adapter can be modified.
		/// </summary>
		public bool CanWrite => _owner.CanWrite;

		/// <summary>
		/// Gets the mode caption.
		/// </summary>
		public string ModeCaption => IsAdapterWireless ? StringLibrary.WirelessModeCaption : StringLibrary.ModeCaption;

		/// <summary>
		/// Gets a value indicating whether the Wi-Fi section should be visible.
		/// </summary>
		public bool IsWlanSectionVisible => _propertyManager.AreAnyVisible("WLAN_Section");

		bool IsEtherCATMasterRedundancyEnabled
		{
			get { return (bool)_bag.GetPropertyOrDefault(NetworkAttribute.EtherCATMasterRedundancy, false); }
			set { _bag.SetProperty(NetworkAttribute.EtherCATMasterRedundancy, value, updateChangeInfo: true); }
		}

		/// <summary>
		/// Gets a value indicating whether any section should be visible.
		/// </summary>
		public bool IsAnySectionVisible => _propertyManager.AreAnyVisible("TCP/IP_Section", "WLAN_Section");

		/// <summary>
		/// Gets the adapter mode.
		/// </summary>
		public ChoicePropertyModel AdapterModeProperty => _adapterModeModel;

		/// <summary>
		/// Gets the MAC address.
		/// </summary>
		public SingleValuePropertyModel MacAddress => _macAddress;

		/// <summary>
		/// Gets the TCP/IP request mode, either dynamic or static.
		/// </summary>
		public ChoicePropertyModel TcpIPRequestMode => _tcpIPRequestMode;

		/// <summary>
		/// Gets the IPv4 address.
		/// </summary>
		public SingleValuePropertyModel TcpIPv4Address => _tcpIPv4Address;

		/// <summary>
		/// Gets the IPv4 subnet.
		/// </summary>
		public SingleValuePropertyModel TcpIPv4Subnet => _tcpIPv4Subnet;

		/// <summary>
		/// Gets the IPv4 standard gateway.
		/// </summary>
		public SingleValuePropertyModel TcpIPv4Gateway => _tcpIPv4Gateway;

		/// <summary>
		/// Gets the IPv4 DNS server.
		/// </summary>
		public SingleValuePropertyModel TcpIPv4DnsServer => _tcpIPv4DnsServer;

		/// <summary>
		/// Gets the IPv6 address.
		/// </summary>
		public SingleValuePropertyModel TcpIPv6Address => _tcpIPv6Address;

		/// <summary>
		/// Gets the IPv6 standard gateway.
		/// </summary>
		public SingleValuePropertyModel TcpIPv6Gateway => _tcpIPv6Gateway;

		/// <summary>
		/// Gets the IPv6 DNS server.
		/// </summary>
		public SingleValuePropertyModel TcpIPv6DnsServer => _tcpIPv6DnsServer;

		/// <summary>
		/// Gets the EtherCAT Master ID.
		/// </summary>
		public NumericRangePropertyModel EtherCATMasterID => _etherCATMasterID;

		/// <summary>
		/// Gets whether the EtherCAT Master ID redundancy is enabled.
		/// </summary>
		public ChoicePropertyModel EtherCATMasterRedundancyModel => _etherCATMasterRedundancyModel;

		/// <summary>
		/// Gets the previous TCP/IP address configured statically.
		/// </summary>
		public SingleValuePropertyModel TcpRequestPreviousIP => _tcpRequestPreviousIP;

		/// <summary>
		/// Gets the preferred TCP/IP link speed. This is the link speed at which the adapter connects.
		/// </summary>
		public ChoicePropertyModel TcpPreferredLinkSpeed => _tcpPreferredLinkSpeed;

		/// <summary>
		/// Gets the actual link speed at which the adapter is running.
		/// </summary>
		public ChoicePropertyModel TcpCurrentLinkSpeed => _tcpCurrentLinkSpeed;

		/// <summary>
		/// Gets whether the network interface adapter uses auto-crossover.
		/// </summary>
		public SingleValuePropertyModel TcpIsAutoCrossover => _tcpIsAutoCrossover;

		/// <summary>
		/// Gets the TCP/IP maximum transmission unit.
		/// </summary>
		public NumericRangePropertyModel TcpMaxTransmissionUnit => _tcpMaxTransmissionUnit;

		/// <summary>
		/// Gets the TCP/IP packet detection method.
		/// </summary>
		public ChoicePropertyModel TcpCurrentPacketDetection => _tcpCurrentPacketDetection;

		/// <summary>
		/// Gets the TCP/IP polling interval.
		/// </summary>
		public NumericRangePropertyModel TcpPollingInterval => _tcpPollingInterval;

		/// <summary>
		/// Gets the ConnectionStatusModel which describes the current connection status.
		/// </summary>
		public ConnectionPropertyModel WlanCurrentConnectionStatus => _wlanConnectionStatus;

		/// <summary>
		/// Gets the WirelessNetworkStatusModel which describes a list of wireless networks.
		/// </summary>
		public WirelessNetworkPropertyModel WlanNetworks => _wlanNetworks;

		/// <summary>
		/// Gets the StatusPropertyModel which describes the properties of a wireless network connection.
		/// </summary>
		public StatusPropertyModel WlanNetworkStatus => _wlanNetworkStatus;

		/// <summary>
		/// Gets the SSID.
		/// </summary>
		public SingleValuePropertyModel WlanCurrentSsid => _wlanCurrentSsid;

		/// <summary>
		/// Gets the connection type of the network.
		/// </summary>
		public ChoicePropertyModel WlanCurrentConnectionType
		{
			get
			{
				if (_currentMode == AdapterMode.TcpIpAccessPoint)
				{
					return _wlanCreateConnectionType;
				}
				else
				{
					return _wlanConnectionType;
				}
			}
		}

		/// <summary>
		/// Gets the security type of the network.
		/// </summary>
		public ChoicePropertyModel WlanCurrentSecurityType
		{
			get
			{
				var property = _wlanSecurityType;
				if (_currentMode == AdapterMode.TcpIpAccessPoint && _bag.ContainsProperty(NetworkAttribute.WlanCurrentConnectionType))
				{
					WlanConnectionType connectionType = (WlanConnectionType)_bag.GetProperty(NetworkAttribute.WlanCurrentConnectionType).Value;
					switch (connectionType)
					{
					case WlanConnectionType.Infrastructure:
						property = _wlanAccessPtSecurityType;
						break;
					case WlanConnectionType.AdHoc:
						property = _wlanAdHocSecurityType;
						break;
					}
				}

				return property;
			}
		}

		/// <summary>
		/// Gets the authentication type of the network.
		/// </summary>
		public ChoicePropertyModel WlanCurrentEapType => _wlanEapType;

		/// <summary>
		/// Gets the StatusPropertyModel which describes the security settings of a secure wireless network connection.
		/// </summary>
		public StatusPropertyModel WlanSecurityStatus => _wlanSecurityStatus;

		/// <summary>
		/// Gets the StatusPropertyModel which describes connection settings of a new wireless network connection.
		/// </summary>
		public StatusPropertyModel WlanCreateNetworkSecurityStatus => _wlanCreateNetworkSecurityStatus;

		/// <summary>
		/// Gets the StatusPropertyModel which describes the connection settings of a new wireless network connection.
		/// </summary>
		public StatusPropertyModel WlanOpenNetworkSavedStatus => _wlanOpenNetworkSavedStatus;

		/// <summary>
		/// Gets the secret key for WEP-encrypted (Open or Shared) networks.
		/// </summary>
		public SingleValuePropertyModel WlanWepKey => _wlanWepKey;

		/// <summary>
		/// Gets the passphrase or hexadecimal representation of the 256-bit pre-shared key for WPA-PSK or WPA2-PSK authentication.
		/// </summary>
		public SingleValuePropertyModel WlanWpaPassphrase => _wlanWpaPassphrase;

		/// <summary>
		/// Gets the username for secure wireless networks using EAP.
		/// </summary>
		public SingleValuePropertyModel WlanUsername => _wlanUsername;

		/// <summary>
		/// Gets the password for wireless networks using EAP.
		/// </summary>
		public SingleValuePropertyModel WlanPassword => _wlanPassword;

		/// <summary>
		/// Gets the client certificate for wireless networks using EAP-TLS.
		/// </summary>
		public ClientCertificatePropertyModel WlanClientCertificate => _wlanClientCertificate;

		/// <summary>
		/// Gets the preferred channel number for ad hoc connections.
		/// </summary>
		public ChoicePropertyModel WlanCurrentChannel => _wlanCurrentChannel;

		/// <summary>
		/// Gets the country code for regulatory channels sets and power levels.
		/// </summary>
		public ChoicePropertyModel WlanCountry => _wlanCountry;

		/// <summary>
		/// Gets the QoS priority level of the wireless network adapter.
		/// </summary>
		public ChoicePropertyModel WlanQoS => _wlanQoS;

		/// <summary>
		/// Gets the sorted list of countries and country codes.
		/// </summary>
		public ChoiceOptionList WlanSortedCountries => _wlanSortedCountries;

		/// <summary>
		/// Checks whether this adapter model represents the same network adapter as the given property bag value.
		/// </summary>
		/// <param name="otherBag">Another network adapter property bag to compare to this network adapter.</param>
		/// <returns>True if both network adapters are the same.</returns>
		public bool MatchesBag(PropertyBag otherBag)
		{
			var interfaceName = (string)_bag.GetProperty(AttributeTag.DriverItemName0);
			var itemName = (string)otherBag.GetProperty(AttributeTag.DriverItemName0);
			return interfaceName == itemName;
		}
		#endregion

		#region Visibility Rules

		void ProcessVisibilityRules()
		{
			HandleAdapterModeChange(isPropertyBagChange: false);
			UpdateIsDirty();
		}
		#endregion

		#region Save / Revert

		/// <summary>
		/// Begins the save process for the current network adapter settings.
		/// </summary>
		public void BeginSave()
		{
			// A country code of -1 is the blank entry added in the static constructor. Saving is
			// refused while it is selected, unless the adapter is disabled.
			if (_currentMode != AdapterMode.Disabled && _bag.ContainsProperty(NetworkAttribute.WlanCountryCode) &&
				(int)_bag.GetProperty(NetworkAttribute.WlanCountryCode) == -1)
			{
				_warningDisplay?.DisplayWarningMessage(StringLibrary.SaveFailedMessageNoCountryCode);
				return;
			}
			// For an already saved network, credentials are removed from the bag so that the save
			// does not send them again.
			if (_currentMode == AdapterMode.TcpIpWlan && _wlanNetworks.IsSelectedNetworkSaved)
			{
				_bag.DeleteProperty(NetworkAttribute.WlanCurrentEapType);
				_bag.DeleteProperty(NetworkAttribute.WlanSecurityIdentity);
				_bag.DeleteProperty(NetworkAttribute.WlanSecurityKey);
				_bag.DeleteProperty(NetworkAttribute.WlanClientCertificate);
			}
			Item.ApplyNetworkPropertyChanges(_bag);
			// The handler subscribes after applying, and Owner_SaveCompleted unsubscribes itself,
			// so each BeginSave handles exactly one completion.
			_owner.SaveCompleted += Owner_SaveCompleted;
		}

		void Owner_SaveCompleted(object sender, OperationCompleteEventArgs e)
		{
			_owner.SaveCompleted -= Owner_SaveCompleted;
			// On a failed save nothing is armed or polled, and the user's edits stay dirty.
			if (e.FirstErrorOrWarning.Code != 0)
			{
				return;
			}

			// If we are still dirty after the save, we need to keep track of the fact that the net config applied some default settings.
			// We will revert to the returned property bag after refreshing.
			if (IsDirty)
			{
				_owner.RefreshCompleted += MarkRevertAfterSaveNeeded;
			}

			// If adapter is wireless and connecting/disconnecting then wait for change to take effect.
			if (IsAdapterWireless && (AdapterMode)_bag.GetPropertyOrDefault(NetworkAttribute.AdapterMode, 0u).Value != AdapterMode.Disabled)
			{
				PollForWirelessConnection();
			}
		}

		void MarkRevertAfterSaveNeeded(object sender, OperationCompleteEventArgs e)
		{
			_owner.RefreshCompleted -= MarkRevertAfterSaveNeeded;
			_revertAfterSaveNeeded = true;
		}

		void PollForWirelessConnection()
		{
			SetAddressPlaceholderText(StringLibrary.Refreshing);
			// The status is forced to 6 without marking it changed, so it does not make the
			// adapter dirty while polling is under way.
			_bag.SetProperty(NetworkAttribute.WlanConnectionStatus, 6u, updateChangeInfo: false);

			// Polled bags are merged non-forcibly, so user edits survive each poll. The completion
			// callback always triggers a full refresh whatever the outcome.
			new WirelessPollingManager(this, (bag) => CopyFromBag(bag, false), FinishPollingForWirelessConnection).StartPolling();
		}

		void SetAddressPlaceholderText(string placeholderText)
		{
			_tcpIPv4Address.PlaceHolderText = placeholderText;
			_tcpIPv4Subnet.PlaceHolderText = placeholderText;
			_tcpIPv4Gateway.PlaceHolderText = placeholderText;
			_tcpIPv4DnsServer.PlaceHolderText = placeholderText;
		}

		void FinishPollingForWirelessConnection(bool success)
		{
			SetAddressPlaceholderText(null);

			// Always do a full refresh at the end of polling.
			_owner.RefreshItem();
		}

		void CopyBagToSource(IReadOnlyPropertyBag bag, bool force)
		{
			try
			{
				CacheSupportedAdapterModes(bag);
				// A full reload only happens when forced or when there are no unsaved edits.
				// Handlers are detached during the clear and copy so that rebuilding the bag fires
				// no change handling or dirty updates. The changed tags are then cleared so the
				// reloaded state counts as clean.
				// They are attached again even when the copy fails.
				if (force || !IsDirty)
				{
					UnregisterBagPropertyChangedHandlers();
					try
					{
						_bag.Clear();
						CopyFromBag(bag, force: true);
						_bag.ClearChangedTags();
					}
					finally
					{
						RegisterBagPropertyChangedHandlers();
					}
				}
				else
				{
					// With unsaved edits, the incoming values are merged without overwriting tags
					// the user changed.
					CopyFromBag(bag, force: false);
				}
				// Supported modes are re-applied after every copy, because the copy may overwrite
				// them with the device value.
				SetSupportedAdapterModes();
			}
			catch (PropertyMismatchException)
			{
			}
		}

		private void RefreshWirelessPropertyModels(IReadOnlyPropertyBag bag, bool force)
		{
			if (IsAdapterWireless)
			{
				_wlanCountry.IsWritable = !IsCountryCodeLocked;
				// The selection follows the device unless the user has changed the SSID, or a
				// reload is forced.
				_wlanNetworks.CacheConnectedNetwork(bag, updateSelection: force || !_bag.IsPropertyChanged(NetworkAttribute.WlanCurrentSsid));
				_wlanConnectionStatus.UpdateConnectedSsid();
				if (!_bag.ContainsProperty(NetworkAttribute.WlanConnectionStatus))
				{
					// Seeds the status as 0 or 1 from whether a connected network exists, only
					// when the device did not report one. It is not marked changed.
					var status = _wlanNetworks.ConnectedNetwork.IsEmpty ? 0u : 1u;
					_bag.SetProperty(NetworkAttribute.WlanConnectionStatus, status, updateChangeInfo: false);
				}
				// If the adapter was being edited while dropping the cloned WLAN, exit edit mode.
				if (force)
				{
					_isEditingCreatedNetwork = false;
				}
			}
		}

		void CopyFromBag(IReadOnlyPropertyBag from, bool force)
		{
			foreach (var tag in from.AttributeTagIDs)
			{
				var value = from[tag];

				// Only update the value if the new value is different and the user hasn't changed the value to something different compared to the local bag.
				if (force || !_bag.ChangedTags.Contains(tag) || _bag[tag] == value)
				{
					_bag.SetProperty(tag, value, updateChangeInfo: false);
				}
			}
		}

		private bool IsCountryCodeLocked
		{
			get
			{
				var tag = NetworkAttribute.WlanCountryCodeLockCondition;
				if (_bag.ContainsProperty(tag))
				{
					var lockConditionObject = _bag.GetProperty(tag);
					if (lockConditionObject.Type == PropertyType.Boolean)
					{
						return (bool)lockConditionObject.Value;
					}
					else
					{
						return (WlanCountryCodeLockCondition)lockConditionObject.Value == WlanCountryCodeLockCondition.Always;
					}
				}
				return false;
			}
		}

		#endregion

		#region IDisposable Override

		/// <summary>
		/// Dispose this handler listeners.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			UnregisterBagPropertyChangedHandlers();
			_owner.PropertyChanged -= Owner_PropertyChanged;
		}
		#endregion

		#region Event Dispatch

		/// <summary>
		/// Dispatch is dirty event.
		/// </summary>
		protected void OnIsDirtyChanged()
		{
			IsDirtyChanged?.Invoke(this, new IsDirtyChangedEventArgs(IsDirty));
		}

		/// <summary>
		/// Dispatch property changed event.
		/// </summary>
		/// <param name="propertyName">Changed property name.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Helper Methods
		M Register<M>(M model) where M : SysApiPropertyModel
		{
			_propertyManager.AddPropertiesToModel(model);
			return model;
		}

		void InitializePropertyModels()
		{
			// Models are built once, on the first Reinitialize. Later calls reuse them against the
			// same bag object, which is cleared and refilled rather than replaced.
			if (_propertyManager != null)
			{
				return;
			}

			_propertyManager = new SysApiPropertyGroupManager(_bag);
			_adapterModeModel = Register(new ChoicePropertyModel(_bag, NetworkAttribute.AdapterMode, NetworkAttribute.SupportedAdapterModes) { ShouldDisplay = true, IsWritable = true });
			_macAddress = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.MACAddress) { ShouldDisplay = true });
			_tcpIPRequestMode = Register(new ChoicePropertyModel(_bag, NetworkAttribute.TcpIPRequestMode, NetworkAttribute.TcpSupportedIPRequestModes) { IsWritable = true });
			_tcpIPv4Address = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv4Address0) { PlaceHolderOverridesValue = true });
			_tcpIPv4Subnet = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv4Subnet) { PlaceHolderOverridesValue = true });
			_tcpIPv4Gateway = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv4Gateway) { PlaceHolderOverridesValue = true });
			_tcpIPv4DnsServer = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv4DnsServer) { PlaceHolderOverridesValue = true });
			_tcpIPv6Address = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv6Address));
			_tcpIPv6Gateway = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv6Gateway));
			_tcpIPv6DnsServer = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIPv6DnsServer));
			_etherCATMasterID = Register(new NumericRangePropertyModel(_bag, NetworkAttribute.EtherCATMasterID, 0, 255) { IsWritable = true });
			_etherCATMasterRedundancyModel = Register(new ChoicePropertyModel(_bag, NetworkAttribute.EtherCATMasterRedundancy, new object[] { false, true }) { IsWritable = true });
			_tcpRequestPreviousIP = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpRequestPreviousIP) { IsWritable = true });
			_tcpPreferredLinkSpeed = Register(new ChoicePropertyModel(_bag, NetworkAttribute.TcpPreferredLinkSpeed, NetworkAttribute.TcpSupportedLinkSpeeds) { IsWritable = true });
			_tcpCurrentLinkSpeed = Register(new ChoicePropertyModel(_bag, NetworkAttribute.TcpCurrentLinkSpeed, NetworkAttribute.TcpSupportedLinkSpeeds));
			_tcpIsAutoCrossover = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.TcpIsAutoCrossover));
			_tcpMaxTransmissionUnit = Register(new NumericRangePropertyModel(_bag, NetworkAttribute.TcpMaxTransmissionUnit, 1d, double.PositiveInfinity) { IsWritable = true });
			_tcpCurrentPacketDetection = Register(new ChoicePropertyModel(_bag, NetworkAttribute.TcpCurrentPacketDetection, NetworkAttribute.TcpSupportedPacketDetection) { IsWritable = true });
			_tcpPollingInterval = Register(new NumericRangePropertyModel(_bag, NetworkAttribute.TcpPollingInterval, 1, 10000) { IsWritable = true });
			_wlanNetworks = new WirelessNetworkPropertyModel(_bag, this);
			_wlanConnectionStatus = Register(new ConnectionPropertyModel(_bag, this));
			_wlanNetworkStatus = new StatusPropertyModel(this);
			_wlanCurrentSsid = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.WlanCurrentSsid) { IsWritable = true });

			if (_bag.ContainsProperty(NetworkAttribute.WlanSupportedConnectionTypes))
			{
				_wlanConnectionType = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentConnectionType,
																					NetworkAttribute.WlanSupportedConnectionTypes) { IsWritable = true });
			}
			else
			{
				// A default value should have been added in the device change handler.
				_wlanConnectionType = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentConnectionType, (uint)WlanConnectionType.Infrastructure) { IsWritable = true });
			}
			// Explicitly don't add model to property manager, as it's based on an existing property target tag, and we only use it for display purposes.
			_wlanCreateConnectionType = new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentConnectionType, NetworkAttribute.WlanSupportedCreateConnectionTypes) { IsWritable = true };
			_wlanSecurityType = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentSecurityType, (uint)WlanSecurityType.Open) { IsWritable = true });
			// Explicitly don't add models to property manager, as they're based on an existing property target tag, and we only use them for display purposes.
			_wlanAdHocSecurityType = new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentSecurityType, NetworkAttribute.WlanSupportedCreateAdHocSecurityTypes) { IsWritable = true };
			_wlanAccessPtSecurityType = new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentSecurityType, NetworkAttribute.WlanSupportedCreateAccessPointSecurityTypes) { IsWritable = true };
			_wlanSecurityStatus = new StatusPropertyModel(this) { StatusText = StringLibrary.SecurityStatusSaved };
			_wlanCreateNetworkSecurityStatus = new StatusPropertyModel(this) { StatusText = StringLibrary.ConnectionStatusAutoConnect, CommandCaption1 = StringLibrary.StatusCommandEdit, Command1 = EditCreatedNetwork };
			_wlanOpenNetworkSavedStatus = new StatusPropertyModel(this) { StatusText = StringLibrary.ConnectionStatusAutoConnect, CommandCaption1 = StringLibrary.StatusCommandRemove };
			_wlanWepKey = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.WlanSecurityKey) { IsWritable = true });
			// The WEP key, WPA passphrase and EAP password share one bag tag. Only one is
			// displayed at a time, by security type.
			_wlanWpaPassphrase = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.WlanSecurityKey) { IsWritable = true });
			_wlanUsername = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.WlanSecurityIdentity) { IsWritable = true });
			_wlanPassword = Register(new SingleValuePropertyModel(_bag, NetworkAttribute.WlanSecurityKey) { IsWritable = true });
			if (_bag.ContainsProperty(NetworkAttribute.WlanSupportedEapTypes))
			{
				_wlanEapType = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentEapType,
																 NetworkAttribute.WlanSupportedEapTypes) { IsWritable = true });
			}
			else
			{
				_wlanEapType = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCurrentEapType, (uint)WlanEapType.Peap) { IsWritable = true });
			}
			_wlanClientCertificate = Register(new ClientCertificatePropertyModel(_bag, _owner.Item) { IsWritable = true });
			_wlanCurrentChannel = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanPreferredChannelNumber,
								new object[] { 1U, 2U, 3U, 4U, 5U, 6U, 7U, 8U, 9U, 10U, 11U, 12U, 13U, 14U }) { IsWritable = true });
			// Country choices use only real codes, so the blank -1 entry is not a valid choice.
			_wlanCountry = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanCountryCode, _countryCodes) { IsWritable = !IsCountryCodeLocked });
			_wlanQoS = Register(new ChoicePropertyModel(_bag, NetworkAttribute.WlanQoSPriorityClass,
																NetworkAttribute.WlanSupportedQoSPriorityClasses) { IsWritable = true });

			_tcpIPv4Address.ValueChanging += IPv4Address_Changing;
			_tcpIPv4Subnet.ValueChanging += IPv4Address_Changing;
			_tcpIPv4Gateway.ValueChanging += IPv4Address_Changing;
			_tcpIPv4DnsServer.ValueChanging += IPv4Address_Changing;
			_etherCATMasterRedundancyModel.ValueChanging += EtherCATMasterRedundancy_ValueChanging;

			_propertyManager.AddModelsToGroup("TCP/IP", _tcpIPRequestMode, _tcpIPv4Address, _tcpIPv4Subnet, _tcpIPv4Gateway, _tcpIPv4DnsServer,
													_tcpIPv6Address, _tcpIPv6Gateway, _tcpIPv6DnsServer, _tcpRequestPreviousIP,
													_tcpPreferredLinkSpeed, _tcpCurrentLinkSpeed, _tcpIsAutoCrossover, _tcpMaxTransmissionUnit, _tcpCurrentPacketDetection);
			_propertyManager.AddModelsToGroup("Other", _etherCATMasterID, _etherCATMasterRedundancyModel);
			_propertyManager.AddModelsToGroup("WLAN", _wlanCountry, _wlanConnectionStatus, _wlanNetworkStatus, _wlanSecurityStatus,
													_wlanCreateNetworkSecurityStatus, _wlanOpenNetworkSavedStatus, _wlanNetworks,
													_wlanCurrentSsid, _wlanConnectionType, _wlanSecurityType, _wlanAdHocSecurityType,
													_wlanAccessPtSecurityType, _wlanCurrentChannel, _wlanWepKey, _wlanWpaPassphrase, _wlanPassword,
													_wlanUsername, _wlanEapType, _wlanClientCertificate, _wlanQoS);
			_propertyManager.AddModelsToGroup("IPv4", _tcpIPv4Address, _tcpIPv4Subnet, _tcpIPv4Gateway, _tcpIPv4DnsServer);
			_propertyManager.AddModelsToGroup("TCP/IP_Section", _tcpIPRequestMode, _tcpIPv4Address, _tcpIPv4Subnet, _tcpIPv4Gateway, _tcpIPv4DnsServer,
													_tcpIPv6Address, _tcpIPv6Gateway, _tcpIPv6DnsServer);
			_propertyManager.AddModelsToGroup("WLAN_Section", _wlanNetworkStatus, _wlanSecurityStatus, _wlanCreateNetworkSecurityStatus,			
													_wlanOpenNetworkSavedStatus, _wlanNetworks, _wlanCurrentSsid,
													_wlanConnectionType, _wlanSecurityType, _wlanAdHocSecurityType, _wlanAccessPtSecurityType,
													_wlanCurrentChannel, _wlanWepKey, _wlanWpaPassphrase, _wlanPassword, _wlanUsername,
													_wlanEapType, _wlanClientCertificate);
			_propertyManager.AddModelsToGroup("Advanced_Section", _tcpRequestPreviousIP, _tcpPreferredLinkSpeed, _tcpCurrentLinkSpeed, _tcpIsAutoCrossover,
													_tcpMaxTransmissionUnit, _tcpCurrentPacketDetection, _tcpPollingInterval, _wlanQoS,
													_etherCATMasterRedundancyModel);
		}
		#endregion

		#region Validation Rules

		void EtherCATMasterRedundancy_ValueChanging(object sender, ValueChangingEventArgs e)
		{
			// Enabling redundancy is rejected when another EtherCAT adapter has it enabled or has
			// a pending rejected request. That mark is recorded so a later disable elsewhere can
			// hand redundancy over.
			var isRequestingRedundancyEnabled = (bool)e.NewValue;
			if (isRequestingRedundancyEnabled)
			{
				foreach (var adapter in _owner.NetworkAdapters)
				{
					if (adapter != this && adapter._currentMode == AdapterMode.EtherCAT &&
						(adapter.IsEtherCATMasterRedundancyEnabled || adapter._etherCATRedundancyValidationError))
					{
						e.ErrorMessage = StringLibrary.EtherCATRedundancyValidationMessage;
						e.IsValid = false;
						_etherCATRedundancyValidationError = true;
						return;
					}
				}
			}
			else
			{
				// When disabling, exactly one other EtherCAT adapter that had a rejected request
				// receives redundancy. With more than one candidate nothing is handed over.
				NetworkAdapterSource enabledRedundancySource = null;
				int enabledRedundancyCount = 0;
				foreach (var adapter in _owner.NetworkAdapters)
				{
					if (adapter != this && adapter._currentMode == AdapterMode.EtherCAT)
					{
						if (adapter._etherCATRedundancyValidationError)
						{
							enabledRedundancySource = adapter;
							enabledRedundancyCount++;
						}
						else if (adapter.IsEtherCATMasterRedundancyEnabled)
						{
							enabledRedundancyCount++;
						}
					}
				}
				if (enabledRedundancyCount == 1 && enabledRedundancySource != null)
				{
					enabledRedundancySource.IsEtherCATMasterRedundancyEnabled = true;
				}
			}

			// Clear cached redundancy error.
			_etherCATRedundancyValidationError = false;
		}

		void IPv4Address_Changing(object sender, ValueChangingEventArgs args)
		{
			var address = args.NewValue as string;
			if (string.IsNullOrEmpty(address))
			{
				args.IsValid = true;
				args.NewValue = ZeroAddress;
				return;		// Not an error per se, but just need to use a valid value in case they're using DHCP.
			}

			address = address.Trim();

			IPAddress parsedAddress;
			// Only IPv4 literals pass. The trimmed text is stored rather than the parsed form, so
			// the user's spelling is kept.
			if (IPAddress.TryParse(address, out parsedAddress) && parsedAddress.AddressFamily == AddressFamily.InterNetwork)
			{
				args.NewValue = address;
			}
			else
			{
				args.IsValid = false;
				args.ErrorMessage = StringLibrary.ValidationErrorIPAddressFormat;
			}
		}
		#endregion

		#region Bag event handlers

		void RegisterBagPropertyChangedHandlers()
		{
			_bag.PropertyChanged += Bag_PropertyChanged;
			_bag.PropertyAdded += Bag_PropertyChanged;
		}

		void UnregisterBagPropertyChangedHandlers()
		{
			_bag.PropertyChanged -= Bag_PropertyChanged;
			_bag.PropertyAdded -= Bag_PropertyChanged;
		}

		void Bag_PropertyChanged(object sender, PropertyEventArgs e)
		{
			if (e.TagID == AttributeTag.DriverItemName0)
			{
				OnPropertyChanged(nameof(AdapterName));
			}
			else if (e.TagID == NetworkAttribute.AdapterMode)
			{
				HandleAdapterModeChange(isPropertyBagChange: true);
			}
			else if (e.TagID == NetworkAttribute.TcpIPRequestMode)
			{
				HandleTcpIpRequestModeChange();
			}
			else if (e.TagID == NetworkAttribute.TcpCurrentPacketDetection)
			{
				HandleTcpPacketDetectionChange();
			}
			else if (e.TagID == NetworkAttribute.WirelessNetworkSelection)
			{
				HandleWirelessNetworkChange(shouldResetSecurity: true);
			}
			else if (e.TagID == NetworkAttribute.WlanCurrentConnectionType)
			{
				OnPropertyChanged(nameof(WlanCurrentSecurityType));
			}
			else if (e.TagID == NetworkAttribute.WlanCurrentSecurityType)
			{
				HandleSecurityTypeChange(shouldResetSecurity: true);
			}
			else if (e.TagID == NetworkAttribute.WlanCurrentEapType)
			{
				HandleEapTypeChange();
			}
			else if (e.TagID == NetworkAttribute.EtherCATMasterRedundancy)
			{
				// A successful redundancy change clears any pending rejection mark.
				_etherCATRedundancyValidationError = false;
			}
			OnPropertyChanged(nameof(HasAdvancedSettings));
			UpdateIsDirty();
		}

		void HandleAdapterModeChange(bool isPropertyBagChange)
		{
			if (!_bag.ContainsProperty(NetworkAttribute.AdapterMode))
			{
				return;
			}

			// The mode is cached in _currentMode, which WlanCurrentConnectionType,
			// WlanCurrentSecurityType, BeginSave and the redundancy checks on other adapters read.
			var adapterMode = (AdapterMode)_bag.GetProperty(NetworkAttribute.AdapterMode).Value;

			_currentMode = adapterMode;
			_etherCATRedundancyValidationError = false;

			switch (adapterMode)
			{
				case AdapterMode.Disabled:
				case AdapterMode.Deterministic:
					_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "TCP/IP", "WLAN", "Other" });
					// Even in disabled or deterministic mode, a wireless adapter keeps its country
					// field visible, since saving checks the country code in every mode except
					// disabled.
					_wlanCountry.ShouldDisplay = IsAdapterWireless;
					break;
				case AdapterMode.TcpIpEthernet:
					EnsureTcpProperties();
					_propertyManager.SetShouldDisplay(shouldDisplay: true, groupNames: new string[] { "TCP/IP" });
					_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "WLAN", "Other" });

					HandleTcpIpRequestModeChange();
					HandleTcpPacketDetectionChange();
					break;
				case AdapterMode.EtherCAT:
					_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "TCP/IP", "WLAN" });
					_tcpPollingInterval.ShouldDisplay = false;

					// The master ID and redundancy fields, and any default ID, only appear when
					// the system web server is running.
					if (Item.GetSystemWebServerStatus() == SystemWebServerStatus.Running)
					{
						EnsureEtherCATProperties();
						_etherCATMasterID.ShouldDisplay = true;
						_etherCATMasterRedundancyModel.ShouldDisplay = true;
					}
					break;
				case AdapterMode.TcpIpWlan:
					EnsureTcpProperties();
					_propertyManager.SetShouldDisplay(shouldDisplay: true, groupNames: new string[] { "TCP/IP" });
					_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "Other" });
					_wlanConnectionStatus.ShouldDisplay = true;
					_wlanNetworks.ShouldDisplay = true;
					_wlanCurrentChannel.ShouldDisplay = false;
					_wlanCountry.ShouldDisplay = true;
					_wlanQoS.ShouldDisplay = true;
					if (isPropertyBagChange)
					{
						_wlanNetworks.RestoreConnectedNetworkSelection();
					}
					_wlanCurrentSsid.IsWritable = true;

					HandleTcpIpRequestModeChange();
					HandleTcpPacketDetectionChange();
					HandleWirelessNetworkChange(isPropertyBagChange);
					break;
				case AdapterMode.TcpIpAccessPoint:
					EnsureTcpProperties();

					// Only a user or bag mode change restores or resets the created network
					// fields. Visibility passes leave them untouched.
					if (isPropertyBagChange)
					{
						RestoreCreatedNetwork();
					}
					// This is read after RestoreCreatedNetwork, because the restore can make the
					// bag match the connected network.
					var isNetworkEditable = !IsCreatedNetworkSaved;

					_propertyManager.SetShouldDisplay(shouldDisplay: true, groupNames: new string[] { "TCP/IP" });
					_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "Other" });

					_wlanConnectionStatus.ShouldDisplay = true;
					_wlanNetworks.ShouldDisplay = false;
					_wlanNetworkStatus.ShouldDisplay = isNetworkEditable;
					_wlanCurrentChannel.ShouldDisplay = isNetworkEditable;

					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusCreate;
					_wlanCurrentSsid.ShouldDisplay = true;
					_wlanCurrentSsid.IsWritable = isNetworkEditable;
					_wlanCreateConnectionType.ShouldDisplay = isNetworkEditable;

					_wlanAdHocSecurityType.ShouldDisplay = isNetworkEditable;
					_wlanAccessPtSecurityType.ShouldDisplay = isNetworkEditable;

					_wlanSecurityStatus.ShouldDisplay = false;
					_wlanOpenNetworkSavedStatus.ShouldDisplay = false;
					_wlanCountry.ShouldDisplay = true;
					_wlanQoS.ShouldDisplay = true;

					HandleSecurityTypeChange(shouldResetSecurity: isPropertyBagChange);
					HandleTcpIpRequestModeChange();
					HandleTcpPacketDetectionChange();
					break;
			}

			OnPropertyChanged(nameof(IsWlanSectionVisible));
			OnPropertyChanged(nameof(IsAnySectionVisible));
			OnPropertyChanged(nameof(WlanCurrentConnectionType));
			OnPropertyChanged(nameof(WlanCurrentSecurityType));
			OnPropertyChanged(nameof(HasAdvancedSettings));
		}

		void HandleWirelessNetworkChange(bool shouldResetSecurity)
		{
			if (!IsAdapterWireless)
			{
				_propertyManager.SetShouldDisplay(shouldDisplay: false, groupNames: new string[] { "WLAN" });
				return;
			}
			// The wireless network display only applies in client Wi-Fi mode. Other modes set
			// their own WLAN visibility.
			if ((AdapterMode)_bag.GetPropertyOrDefault(NetworkAttribute.AdapterMode, 0u).Value != AdapterMode.TcpIpWlan)
			{
				return;
			}

			var isSsidDisplayed = false;
			var isNetworkDisplayDisplayed = true;
			var isSecurityDisplayed = false;
			var isCommandDisplayed = false;
			_wlanNetworkStatus.SecondaryText = null;
			_wlanSecurityStatus.CommandCaption2 = null;
			var isConnectionMethodDisplayed = true; // changes to false when connection method is replaced with Status Text
			var isConnectionWritable = false;

			if (_wlanNetworks.SelectedNetwork == null)
			{
				if (_wlanNetworks.IsConnectedNetworkRemoved)
				{
					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusDisconnect;
				}
				else
				{
					isNetworkDisplayDisplayed = false;
				}
				isConnectionMethodDisplayed = false;
			}
			else if (_wlanNetworks.SelectedNetwork == WirelessNetworkOption.ManualConnectionOption)
			{
				EnsureWirelessProperties();
				_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusEnterInfo;
				isSsidDisplayed = true;
				isConnectionWritable = true;
			}
			else if (_wlanNetworks.IsSelectedNetworkConnected)
			{
				// For a saved secure connected network, Command1 is the Remove caption bound to
				// disconnect. Command2 is the Edit caption bound to removing only the saved entry.
				if (_wlanNetworks.SelectedNetwork.IsSecure && _wlanNetworks.IsSelectedNetworkSaved)
				{
					_wlanSecurityStatus.CommandCaption1 = StringLibrary.StatusCommandRemove;
					_wlanSecurityStatus.Command1 = DisconnectWirelessNetwork;
					_wlanSecurityStatus.CommandCaption2 = StringLibrary.StatusCommandEdit;
					_wlanSecurityStatus.Command2 = RemoveSelectedSavedNetwork;
					isNetworkDisplayDisplayed = false;
					isSecurityDisplayed = true;
				}
				else if (_wlanNetworks.SelectedNetwork.IsSecure)
				{
					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusEnterInfo;
				}
				else if (_wlanNetworks.IsSelectedNetworkSaved)
				{
					_wlanOpenNetworkSavedStatus.Command1 = DisconnectWirelessNetwork;
					isNetworkDisplayDisplayed = false;
					isCommandDisplayed = true;
				}
				else
				{
					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusSaveSettings;
				}
			}
			else if (_wlanNetworks.SelectedNetwork.IsSecure)
			{
				if (_wlanNetworks.IsSelectedNetworkSaved)
				{
					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusSaveSettings;
					_wlanSecurityStatus.CommandCaption1 = StringLibrary.StatusCommandRemove;
					_wlanSecurityStatus.Command1 = RemoveSelectedSavedNetwork;
					isSecurityDisplayed = true;
				}
				else
				{
					_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusEnterCred;
				}
			}
			else
			{
				_wlanNetworkStatus.StatusText = StringLibrary.ConnectionStatusSaveSettings;
				if (_wlanNetworks.IsSelectedNetworkSaved)
				{
					_wlanOpenNetworkSavedStatus.Command1 = RemoveSelectedSavedNetwork;
					isCommandDisplayed = true;
				}
			}

			_wlanNetworkStatus.ShouldDisplay = isNetworkDisplayDisplayed;
			_wlanSecurityStatus.ShouldDisplay = isSecurityDisplayed;
			_wlanOpenNetworkSavedStatus.ShouldDisplay = isCommandDisplayed;

			// Only show the SSID if the user is not connected to a network.
			_wlanCurrentSsid.ShouldDisplay = isSsidDisplayed;
			_wlanSecurityType.ShouldDisplay = isSsidDisplayed;

			_wlanConnectionType.ShouldDisplay = isConnectionMethodDisplayed;
			_wlanConnectionType.IsWritable = isConnectionWritable;

			HandleSecurityTypeChange(shouldResetSecurity);
		}

		void HandleSecurityTypeChange(bool shouldResetSecurity)
		{
			var securityType = (WlanSecurityType)_bag.GetPropertyOrDefault(NetworkAttribute.WlanCurrentSecurityType, 0u).Value;

			if (shouldResetSecurity)
			{
				ResetSecuritySettings();
			}

			// This field must be editable even if created network is saved; otherwise, the value will never be read by the driver.
			bool isEditable = _currentMode == AdapterMode.TcpIpAccessPoint ? !IsCreatedNetworkSaved :
				!_wlanSecurityStatus.ShouldDisplay && _wlanNetworks.SelectedNetwork != null && _wlanNetworks.SelectedNetwork.IsSecure;

			bool showWepKey = false;
			bool showWpaPassphrase = false;
			bool showEapProperties = false;
			bool showIdentityCredentials = false;
			bool showPasswordCredential = false;

			switch (securityType)
			{
				case WlanSecurityType.Wep:
					showWepKey = isEditable;
					break;
				case WlanSecurityType.WpaPsk:
				case WlanSecurityType.Wpa2Psk:
					showWpaPassphrase = isEditable;
					break;
				case WlanSecurityType.WpaEap:
				case WlanSecurityType.Wpa2Eap:
					showEapProperties = isEditable;
					showIdentityCredentials = isEditable;
					showPasswordCredential = isEditable;
					break;
			}

			_wlanWepKey.ShouldDisplay = showWepKey;
			_wlanWpaPassphrase.ShouldDisplay = showWpaPassphrase;
			_wlanEapType.ShouldDisplay = showEapProperties;
			_wlanUsername.ShouldDisplay = showIdentityCredentials;
			_wlanPassword.ShouldDisplay = showPasswordCredential;

			_wlanCreateNetworkSecurityStatus.ShouldDisplay = IsCreatedNetworkSaved;

			HandleEapTypeChange();
		}

		void HandleEapTypeChange()
		{
			var authenticationType = (WlanEapType)_bag.GetPropertyOrDefault(NetworkAttribute.WlanCurrentEapType, 0u).Value;

			// The certificate follows the password field's visibility, so HandleSecurityTypeChange
			// must set the password visibility first.
			var showClientCertificateProperty = _wlanPassword.ShouldDisplay && authenticationType == WlanEapType.EapTls;

			_wlanClientCertificate.ShouldDisplay = showClientCertificateProperty;
		}

		void HandleTcpIpRequestModeChange()
		{
			if (!_bag.ContainsProperty(NetworkAttribute.TcpIPRequestMode))
			{
				return;
			}

			var requestMode = (TcpIpRequestMode)_bag.GetProperty(NetworkAttribute.TcpIPRequestMode).Value;
			// IPv4 fields are writable only in static request mode.
			_propertyManager.SetIsWritable(requestMode == TcpIpRequestMode.Static, groupNames: new string[] { "IPv4" });
		}

		void HandleTcpPacketDetectionChange()
		{
			if (!_bag.ContainsProperty(NetworkAttribute.TcpCurrentPacketDetection))
			{
				return;
			}

			switch ((TcpPacketDetection)_bag.GetProperty(NetworkAttribute.TcpCurrentPacketDetection).Value)
			{
				case TcpPacketDetection.LineInterrupt:
				case TcpPacketDetection.SignaledInterrupt:
					_tcpPollingInterval.ShouldDisplay = false;
					break;
				case TcpPacketDetection.Polling:
					// A missing interval gets 1 and is marked changed, so switching to polling
					// also makes the adapter dirty.
					if (!_bag.ContainsProperty(NetworkAttribute.TcpPollingInterval))
					{
						// Arbitrary default value
						_bag.SetProperty(NetworkAttribute.TcpPollingInterval, 1u, updateChangeInfo: true);
					}
					_tcpPollingInterval.ShouldDisplay = true;
					break;
			}
		}
		#endregion

		void SetSupportedAdapterModes()
		{
			// A primary adapter is limited to TCP/IP Ethernet. The default adapter is limited to
			// disabled while another primary exists. Otherwise the device's cached modes are restored.
			if (IsPrimary)
			{
				_bag.SetProperty(NetworkAttribute.SupportedAdapterModes, (uint)AdapterMode.TcpIpEthernet, updateChangeInfo: false);
			}
			else if (IsDefault && _owner.PrimaryAdapterSource != null)
			{
				_bag.SetProperty(NetworkAttribute.SupportedAdapterModes, (uint)AdapterMode.Disabled, updateChangeInfo: false);
			}
			else
			{
				_bag.SetProperty(NetworkAttribute.SupportedAdapterModes, _originalAdapterModes, updateChangeInfo: false);
			}
		}

		bool ShouldInitializeStringProperty(AttributeTag tag, bool isRequired = true)
		{
			if (isRequired)
			{
				return string.IsNullOrEmpty((string)_bag.GetPropertyOrDefault(tag, string.Empty));
			}

			// Optional tags are initialized only when they are present and empty, never when they
			// are absent.
			return _bag.ContainsProperty(tag) && _bag.GetProperty(tag) == string.Empty;
		}

		#region Adapter Property Defaults
		void EnsureTcpProperties()
		{
			// A missing request mode defaults to dynamic and is marked changed. The same value then
			// serves as the supported modes if those are absent.
			var tcpIPRequestMode = (uint)TcpIpRequestMode.Dynamic;
			if (_bag.ContainsProperty(NetworkAttribute.TcpIPRequestMode))
			{
				tcpIPRequestMode = (uint)_bag.GetProperty(NetworkAttribute.TcpIPRequestMode);
			}
			else
			{
				_bag.SetProperty(NetworkAttribute.TcpIPRequestMode, tcpIPRequestMode, updateChangeInfo: true);
			}
			if (!_bag.ContainsProperty(NetworkAttribute.TcpSupportedIPRequestModes))
			{
				_bag.SetProperty(NetworkAttribute.TcpSupportedIPRequestModes, tcpIPRequestMode, updateChangeInfo: false);
			}

			if (ShouldInitializeStringProperty(NetworkAttribute.TcpIPv4Address0))
			{
				_bag.SetProperty(NetworkAttribute.TcpIPv4Address0, ZeroAddress, updateChangeInfo: true);
				_bag.SetProperty(NetworkAttribute.TcpIPv4AddressCount, 1u, updateChangeInfo: false);
			}
			if (ShouldInitializeStringProperty(NetworkAttribute.TcpIPv4Subnet))
			{
				_bag.SetProperty(NetworkAttribute.TcpIPv4Subnet, ZeroAddress, updateChangeInfo: true);
			}
			var isPrimary = (bool)_bag.GetPropertyOrDefault(NetworkAttribute.AdapterIsPrimary, false);
			// Gateway and DNS are filled even when absent only on the primary adapter.
			if (ShouldInitializeStringProperty(NetworkAttribute.TcpIPv4Gateway, isRequired: isPrimary))
			{
				_bag.SetProperty(NetworkAttribute.TcpIPv4Gateway, ZeroAddress, updateChangeInfo: true);
			}
			if (ShouldInitializeStringProperty(NetworkAttribute.TcpIPv4DnsServer, isRequired: isPrimary))
			{
				_bag.SetProperty(NetworkAttribute.TcpIPv4DnsServer, ZeroAddress, updateChangeInfo: true);
			}
		}

		void EnsureEtherCATProperties()
		{
			// An existing master ID is kept; only a missing one gets a suggestion.
			if (!_bag.ContainsProperty(NetworkAttribute.EtherCATMasterID))
			{
				var currentMasterIDs = new List<uint>();
				foreach (var adapter in _owner.NetworkAdapters)
				{
					if (adapter._bag.ContainsProperty(NetworkAttribute.EtherCATMasterID))
					{
						currentMasterIDs.Add((uint)adapter._bag.GetProperty(NetworkAttribute.EtherCATMasterID));
					}
				}

				var suggestedMasterId = 0U;
				// Picks the lowest ID not used by any adapter, including this one's siblings. The
				// search stops at 255, so 255 is returned even if it is taken. For example, with
				// used IDs {0,1,3} the suggestion is 2.
				for (; suggestedMasterId < 255U && currentMasterIDs.Contains(suggestedMasterId); suggestedMasterId++)
				{
					// increment index until an unused index is found
				}
				_bag.SetProperty(NetworkAttribute.EtherCATMasterID, suggestedMasterId, updateChangeInfo: true);
			}
		}

		void EnsureWirelessProperties()
		{
			// The SSID is blanked unless the created network is being edited, so Edit keeps the
			// existing SSID.
			if (_currentMode == AdapterMode.TcpIpAccessPoint || _wlanNetworks.SelectedNetwork == WirelessNetworkOption.ManualConnectionOption)
			{
				if (!_isEditingCreatedNetwork)
				{
					_bag.SetProperty(NetworkAttribute.WlanCurrentSsid, string.Empty, updateChangeInfo: true);
				}
				WlanCurrentConnectionType.CoerceToValidValue();
				WlanCurrentSecurityType.CoerceToValidValue();
				WlanCurrentChannel.CoerceToValidValue();
			}
		}

		void RestoreCreatedNetwork()
		{
			// The connected created network is restored only if it was made in access point mode
			// and is not empty. Otherwise the fields reset to fresh defaults.
			if (_currentMode == AdapterMode.TcpIpAccessPoint && _wlanNetworks.ConnectedNetworkAdapterMode == AdapterMode.TcpIpAccessPoint &&
				!_wlanNetworks.ConnectedNetwork.IsEmpty)
			{
				_bag.SetProperty(NetworkAttribute.WlanCurrentSsid, _wlanNetworks.ConnectedNetwork.SSID, updateChangeInfo: true);
				_bag.SetProperty(NetworkAttribute.WlanCurrentConnectionType, (uint)_wlanNetworks.ConnectedNetwork.ConnectionType, updateChangeInfo: true);
				_bag.SetProperty(NetworkAttribute.WlanCurrentSecurityType, (uint)_wlanNetworks.ConnectedNetwork.SecurityType, updateChangeInfo: true);
			}
			else
			{
				EnsureWirelessProperties();
			}
		}

		void CacheSupportedAdapterModes(IReadOnlyPropertyBag bag)
		{
			try
			{
				// The cached value is kept when the incoming bag lacks supported modes.
				_originalAdapterModes = (uint)bag.GetProperty(NetworkAttribute.SupportedAdapterModes).Value;
			}
			catch (SysApiException)
			{
			}
		}
		#endregion

		void ResetSecuritySettings()
		{
			if (IsAdapterWireless)
			{
				// Clearing without change info keeps a selection change from making the adapter
				// dirty by itself.
				_bag.SetProperty(NetworkAttribute.WlanCurrentEapType, 0u, updateChangeInfo: false);
				_bag.SetProperty(NetworkAttribute.WlanSecurityKey, string.Empty, updateChangeInfo: false);
				_bag.SetProperty(NetworkAttribute.WlanSecurityIdentity, string.Empty, updateChangeInfo: false);
				_bag.SetProperty(NetworkAttribute.WlanClientCertificate, string.Empty, updateChangeInfo: false);
			}
		}

		void DisconnectWirelessNetwork()
		{
			_wlanNetworks.RemoveAndClearSelectedSavedNetwork();
		}

		void RemoveSelectedSavedNetwork()
		{
			_wlanNetworks.RemoveSelectedSavedNetwork();
		}

		/// <summary>
		/// The NetworkID is built from the current bag fields. Saved means they equal the connected
		/// network created in access point mode and the user has not chosen Edit.
		/// </summary>
		bool IsCreatedNetworkSaved => _currentMode == AdapterMode.TcpIpAccessPoint && _wlanNetworks.ConnectedNetworkAdapterMode == AdapterMode.TcpIpAccessPoint &&
			!_isEditingCreatedNetwork && !new NetworkID(_bag).IsEmpty && new NetworkID(_bag).Equals(_wlanNetworks.ConnectedNetwork);

		void EditCreatedNetwork()
		{
			_isEditingCreatedNetwork = true;
			// Edit clears the key and marks it changed, so the user must re-enter it and the
			// adapter becomes dirty.
			_bag.SetProperty(NetworkAttribute.WlanSecurityKey, string.Empty, updateChangeInfo: true);
			HandleAdapterModeChange(isPropertyBagChange: true);
		}

		bool IsStoredCredentialsListDirty => _bag.IsPropertyChanged(NetworkAttribute.WlanSavedNetworksCount);

		internal void UpdateAvailableWirelessNetworks(Action updateCompleteCallback)
		{
			PopulateOrRefreshPropertiesOnBackground(CalculateWirelessAttributesToRefresh(), s =>
			{
				updateCompleteCallback();
				UpdateIsDirty();
			});
		}

		AttributeTag[] CalculateWirelessAttributesToRefresh()
		{
			AttributeTag[] tags;
			// If the user already changed a set (or attribute in a set), remember their changes (within a session).
			if (IsStoredCredentialsListDirty)
			{
				tags = new[]
				{
					NetworkAttribute.WlanAvailableCount,
					NetworkAttribute.WlanAvailableSsid0,
					NetworkAttribute.WlanAvailableConnectionType0,
					NetworkAttribute.WlanAvailableSecurityType0,
					NetworkAttribute.WlanAvailableActualChannelNumber0,
					NetworkAttribute.WlanAvailableLinkQuality0,
					NetworkAttribute.WlanAvailableLinkSpeed0
				};
			}
			else
			{
				tags = new[]
				{
					NetworkAttribute.WlanAvailableCount,
					NetworkAttribute.WlanAvailableSsid0,
					NetworkAttribute.WlanAvailableConnectionType0,
					NetworkAttribute.WlanAvailableSecurityType0,
					NetworkAttribute.WlanAvailableActualChannelNumber0,
					NetworkAttribute.WlanAvailableLinkQuality0,
					NetworkAttribute.WlanAvailableLinkSpeed0,
					NetworkAttribute.WlanSavedNetworksCount,
					NetworkAttribute.WlanSavedNetworksSsid0,
					NetworkAttribute.WlanSavedNetworksConnectionType0,
					NetworkAttribute.WlanSavedNetworksSecurityType0
				};
			}
			return tags;
		}

		internal void RemoveSavedNetwork(NetworkID networkToRemove)
		{
			// Once the user has edited the saved list, a refresh from the device would overwrite
			// those edits, so removal works on the local list directly.
			if (IsStoredCredentialsListDirty)
			{
				CompleteRemoveSavedNetwork(true, networkToRemove);
				return;
			}

			// If the user hasn't changed the set of saved networks, refresh before removing the credentials for the specified network.
			var tags = new[] { NetworkAttribute.WlanSavedNetworksCount, NetworkAttribute.WlanSavedNetworksSsid0,
							   NetworkAttribute.WlanSavedNetworksConnectionType0, NetworkAttribute.WlanSavedNetworksSecurityType0 };
			PopulateOrRefreshPropertiesOnBackground(tags, s => CompleteRemoveSavedNetwork(s, networkToRemove));
		}

		internal void CompleteRemoveSavedNetwork(bool success, NetworkID networkToRemove)
		{
			if (!success)
			{
				return;
			}
			try
			{
				// This throws SysApiException when the saved-networks count is absent, which skips
				// both passes. The wireless visibility refresh below still runs.
				var numSavedNetworks = (uint)_bag.GetProperty(NetworkAttribute.WlanSavedNetworksCount);

				// Check removed network has been saved before making any changes to property bag.
				var removedNetworkExists = false;
				// The first pass only searches for the entry, so the bag is left untouched when
				// the network is not in the saved list.
				for (var index = 0; index < numSavedNetworks; index++)
				{
					var savedNetwork = new NetworkID(_bag, index, NetworkIDSource.Saved);
					if (savedNetwork.Equals(networkToRemove))
					{
						removedNetworkExists = true;
						break;
					}
				}

				if (removedNetworkExists)
				{
					// Remove the netowork from the list of saved networks, and push all the entries down.
					var newSavedNetworksCount = numSavedNetworks;
					var nextValidEntry = 0;
					// This is an in-place compaction: nextValidEntry trails index by the number of
					// removed entries. For example, with saved entries A,B,C and B removed, A
					// stays at 0 and C moves from 2 to 1. The count then becomes 2.
					for (var index = 0; index < numSavedNetworks; index++)
					{
						var savedNetwork = new NetworkID(_bag, index, NetworkIDSource.Saved);
						if (savedNetwork.Equals(networkToRemove))
						{
							newSavedNetworksCount--;
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksSsid0 + index);
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksConnectionType0 + index);
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksSecurityType0 + index);
						}
						else if (index == nextValidEntry)
						{
							// If we haven't changed anything in the list yet, don't bother rewriting the valid entries and inform the UI that there was a change.
							_bag.SetPropertyChanged(NetworkAttribute.WlanSavedNetworksSsid0 + nextValidEntry, true);
							_bag.SetPropertyChanged(NetworkAttribute.WlanSavedNetworksConnectionType0 + nextValidEntry, true);
							_bag.SetPropertyChanged(NetworkAttribute.WlanSavedNetworksSecurityType0 + nextValidEntry, true);
							nextValidEntry++; // Trivially, we didn't need to shift anything.
						}
						else
						{
							// We need to shift the remaining entries within the list (in-place) to fill the spot of the removed entry.
							_bag.SetProperty(NetworkAttribute.WlanSavedNetworksSsid0 + nextValidEntry, savedNetwork.SSID, updateChangeInfo: true);
							_bag.SetProperty(NetworkAttribute.WlanSavedNetworksConnectionType0 + nextValidEntry, (uint)savedNetwork.ConnectionType, updateChangeInfo: true);
							_bag.SetProperty(NetworkAttribute.WlanSavedNetworksSecurityType0 + nextValidEntry, (uint)savedNetwork.SecurityType, updateChangeInfo: true);
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksSsid0 + index);
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksConnectionType0 + index);
							_bag.DeleteProperty(NetworkAttribute.WlanSavedNetworksSecurityType0 + index);
							nextValidEntry++;
						}
					}

					_bag.SetProperty(NetworkAttribute.WlanSavedNetworksCount, newSavedNetworksCount, updateChangeInfo: true);
				}
			}
			catch (SysApiException)
			{
				// e.g., if the bag is missing the property WIRELESSNETWORKSCOUNT
			}
			HandleWirelessNetworkChange(true);
		}

		void PopulateOrRefreshPropertiesOnBackground(AttributeTag[] tags, Action<bool> completionCallback)
		{
			var tempBag = new PropertyBag();

			// The network command requires the item URI to be known, so this is the same for all requests.
			tempBag[AttributeTag.ItemURI] = _bag[AttributeTag.ItemURI];

			Item.PopulateOrRefreshPropertiesOnBackground(tempBag, tags, success =>
			{
				if (success)
				{
					CopyFromBag(tempBag, false);
				}
				completionCallback(success);
			});
		}

	}
}
