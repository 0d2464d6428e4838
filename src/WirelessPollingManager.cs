using System;
using System.Threading.Tasks;
using NationalInstruments.Config.Constants;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// Asks the target for a wireless adapter's connection until it has connected or disconnected.
	/// </summary>
	public class WirelessPollingManager
	{
		const int MaxAttempts = 20;
		const int IntervalMilliseconds = 500;
		static readonly AttributeTag[] PolledTags =
		{
			NetworkAttribute.WlanConnectionStatus, NetworkAttribute.WlanCurrentSsid, NetworkAttribute.TcpIPv4Address0,
			NetworkAttribute.TcpIPv4Subnet, NetworkAttribute.TcpIPv4Gateway, NetworkAttribute.TcpIPv4DnsServer
		};

		readonly NetworkAdapterSource _source;
		readonly Action<IReadOnlyPropertyBag> _propertiesReceived;
		readonly Action<bool> _pollingFinished;
		int _attempts;

		/// <summary>
		/// Initializes a new instance of the <see cref="WirelessPollingManager"/> class.
		/// </summary>
		/// <param name="source">The adapter.</param>
		/// <param name="propertiesReceived">Called with each answer of the target.</param>
		/// <param name="pollingFinished">Called once at the end, with false when a request failed or the attempts ran out.</param>
		public WirelessPollingManager(NetworkAdapterSource source, Action<IReadOnlyPropertyBag> propertiesReceived, Action<bool> pollingFinished)
		{
			_source = source;
			_propertiesReceived = propertiesReceived;
			_pollingFinished = pollingFinished;
		}

		/// <summary>
		/// Asks the target at once, then again after a short interval while the connection is under way.
		/// </summary>
		public void StartPolling()
		{
			var bag = new PropertyBag();
			bag[AttributeTag.ItemURI] = _source.PropertyBag[AttributeTag.ItemURI];
			_attempts++;
			_source.Item.PopulateOrRefreshPropertiesOnBackground(bag, PolledTags, success =>
			{
				if (!success)
				{
					_pollingFinished(false);
					return;
				}
				_propertiesReceived(bag);
				var status = (uint)bag.GetPropertyOrDefault(NetworkAttribute.WlanConnectionStatus, 0u);
				if (status == 0u || status == 1u)
				{
					_pollingFinished(true);
				}
				else if (_attempts == MaxAttempts)
				{
					_pollingFinished(false);
				}
				else
				{
					Task.Delay(IntervalMilliseconds).ContinueWith(task => StartPolling());
				}
			});
		}
	}
}
