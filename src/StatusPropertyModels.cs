using System;
using NationalInstruments.Config.NetworkConfig.Interop;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// A status line of a wireless adapter, with up to two commands that the view invokes.
	/// </summary>
	public class StatusPropertyModel : SysApiPropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StatusPropertyModel"/> class.
		/// </summary>
		/// <param name="source">The adapter whose status is shown.</param>
		public StatusPropertyModel(NetworkAdapterSource source)
		{
		}

		/// <summary>
		/// Gets or sets the status text.
		/// </summary>
		public string StatusText { get; set; }

		/// <summary>
		/// Gets or sets the text under the status, or null.
		/// </summary>
		public string SecondaryText { get; set; }

		/// <summary>
		/// Gets or sets the caption of the first command.
		/// </summary>
		public string CommandCaption1 { get; set; }

		/// <summary>
		/// Gets or sets the first command.
		/// </summary>
		public Action Command1 { get; set; }

		/// <summary>
		/// Gets or sets the caption of the second command, or null when there is none.
		/// </summary>
		public string CommandCaption2 { get; set; }

		/// <summary>
		/// Gets or sets the second command.
		/// </summary>
		public Action Command2 { get; set; }
	}

	/// <summary>
	/// The connection status of a wireless adapter.
	/// </summary>
	public class ConnectionPropertyModel : SysApiPropertyModel
	{
		readonly NetworkAdapterSource _source;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionPropertyModel"/> class.
		/// </summary>
		/// <param name="bag">The adapter's bag.</param>
		/// <param name="source">The adapter.</param>
		public ConnectionPropertyModel(PropertyBag bag, NetworkAdapterSource source)
			: base(bag, NetworkAttribute.WlanConnectionStatus)
		{
			_source = source;
		}

		/// <summary>
		/// Gets the SSID of the connected network, empty when none.
		/// </summary>
		public string ConnectedSsid { get; private set; }

		/// <summary>
		/// Takes the SSID of the adapter's connected network.
		/// </summary>
		public void UpdateConnectedSsid()
		{
			ConnectedSsid = _source.WlanNetworks.ConnectedNetwork.SSID;
		}
	}

	/// <summary>
	/// The client certificate of an EAP-TLS network: the certificate's name on the target.
	/// </summary>
	public class ClientCertificatePropertyModel : SysApiPropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ClientCertificatePropertyModel"/> class.
		/// </summary>
		/// <param name="bag">The adapter's bag.</param>
		/// <param name="item">The target's item, which holds the certificates.</param>
		public ClientCertificatePropertyModel(PropertyBag bag, NetworkItem item)
			: base(bag, NetworkAttribute.WlanClientCertificate)
		{
			Item = item;
		}

		/// <summary>
		/// Gets the target's item.
		/// </summary>
		public NetworkItem Item { get; }
	}
}
