using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Internal.MAX.Interop;
using NationalInstruments.Internal.MAX.ObjectModel;

namespace NationalInstruments.Config.NetworkConfig.Models
{
	/// <summary>
	/// The model of the network settings page of one target: the plug-in's start, which the host
	/// creates for the target's item. It keeps one <see cref="NetworkAdapterSource"/> per adapter of the target.
	/// </summary>
	public class NetworkSettingsModel : INotifyPropertyChanged
	{
		readonly IWarningDisplay _warningDisplay;
		bool _canWrite = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkSettingsModel"/> class and loads the target's adapters.
		/// </summary>
		/// <param name="item">The target's item.</param>
		/// <param name="warningDisplay">Shows the adapters' warnings to the user.</param>
		public NetworkSettingsModel(NetworkItem item, IWarningDisplay warningDisplay)
		{
			Item = item;
			_warningDisplay = warningDisplay;
			RefreshItem();
		}

		/// <summary>
		/// Event triggered when property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Event triggered when a refresh begins, before the adapters are reloaded.
		/// </summary>
		public event EventHandler<OperationCompleteEventArgs> RefreshCompleted;

		/// <summary>
		/// Event triggered when the target has saved the changes.
		/// </summary>
		public event EventHandler<OperationCompleteEventArgs> SaveCompleted;

		/// <summary>
		/// Gets the target's item.
		/// </summary>
		public NetworkItem Item { get; }

		/// <summary>
		/// Gets the target's network adapters.
		/// </summary>
		public ObservableCollection<NetworkAdapterSource> NetworkAdapters { get; } = new ObservableCollection<NetworkAdapterSource>();

		/// <summary>
		/// Gets or sets a value indicating whether the user may change the settings.
		/// </summary>
		public bool CanWrite
		{
			get
			{
				return _canWrite;
			}
			set
			{
				_canWrite = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanWrite)));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the host forbids choosing another primary adapter.
		/// </summary>
		public bool IsMakePrimaryLocked { get; set; }

		/// <summary>
		/// Gets the primary adapter, or null.
		/// </summary>
		public NetworkAdapterSource PrimaryAdapterSource => NetworkAdapters.FirstOrDefault(adapter => adapter.IsPrimary);

		/// <summary>
		/// Reloads the adapters from the target: adds the new ones, reinitializes the others and
		/// removes the ones that the target no longer has.
		/// </summary>
		public void RefreshItem()
		{
			RefreshCompleted?.Invoke(this, new OperationCompleteEventArgs(new ErrorOrWarning(0, string.Empty)));
			foreach (var bag in Item.NetworkAdapters)
			{
				var source = NetworkAdapters.FirstOrDefault(adapter => adapter.MatchesBag(bag));
				if (source == null)
				{
					source = new NetworkAdapterSource(this);
					source.RegisterWarningDisplay(_warningDisplay);
					NetworkAdapters.Add(source);
				}
				source.Reinitialize(source.IsDefault, bag, force: false);
			}
			foreach (var source in NetworkAdapters.Where(adapter => !Item.NetworkAdapters.Any(adapter.MatchesBag)).ToList())
			{
				NetworkAdapters.Remove(source);
				source.Dispose();
			}
		}

		/// <summary>
		/// Makes an adapter the primary one in place of the current primary adapter.
		/// </summary>
		/// <param name="adapter">The new primary adapter.</param>
		public void MakePrimary(NetworkAdapterSource adapter)
		{
			var primary = PrimaryAdapterSource;
			if (primary != null)
			{
				primary.IsPrimary = false;
			}
			adapter.IsPrimary = true;
		}

		/// <summary>
		/// Saves the changed adapters on the target, then reloads them.
		/// </summary>
		public void Save()
		{
			foreach (var adapter in NetworkAdapters.Where(adapter => adapter.IsDirty).ToList())
			{
				adapter.BeginSave();
			}
			SaveCompleted?.Invoke(this, Item.Save());
			RefreshItem();
		}
	}
}
