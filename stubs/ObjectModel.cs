// Stand-in for the outside library NationalInstruments.Internal.MAX.ObjectModel: only the members
// that the plug-in calls. NetworkItem stands in for the host application's item of one target
// system and for the target itself, a device that is not rebuilt: it keeps the target's adapters
// in memory and answers every call at once.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Config.Constants;
using NationalInstruments.Internal.MAX.Interop;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.MAX.ObjectModel
{
	/// <summary>
	/// An object whose managed resources are released once, on Dispose.
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		bool _isDisposed;

		/// <summary>
		/// Releases the managed resources, once.
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				DisposeManagedResources();
			}
		}

		/// <summary>
		/// Releases the managed resources.
		/// </summary>
		protected virtual void DisposeManagedResources()
		{
		}
	}

	/// <summary>
	/// Tells whether an object has unsaved changes.
	/// </summary>
	public class IsDirtyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsDirtyChangedEventArgs"/> class.
		/// </summary>
		public IsDirtyChangedEventArgs(bool isDirty)
		{
			IsDirty = isDirty;
		}

		/// <summary>
		/// Gets a value indicating whether the object has unsaved changes.
		/// </summary>
		public bool IsDirty { get; }
	}

	/// <summary>
	/// The outcome of a completed operation.
	/// </summary>
	public class OperationCompleteEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OperationCompleteEventArgs"/> class.
		/// </summary>
		public OperationCompleteEventArgs(ErrorOrWarning firstErrorOrWarning)
		{
			FirstErrorOrWarning = firstErrorOrWarning;
		}

		/// <summary>
		/// Gets the first error or warning, code 0 for success.
		/// </summary>
		public ErrorOrWarning FirstErrorOrWarning { get; }
	}

	/// <summary>
	/// The host's item of one target system, and the target, holding its network adapters in memory.
	/// </summary>
	public class NetworkItem
	{
		readonly Dictionary<string, Dictionary<AttributeTag, PropertyValue>> _stagedChanges = new Dictionary<string, Dictionary<AttributeTag, PropertyValue>>();
		bool _isRefreshInProgress;

		/// <summary>
		/// Gets the target's network adapters, each with its <see cref="AttributeTag.ItemURI"/>.
		/// </summary>
		public List<PropertyBag> NetworkAdapters { get; } = new List<PropertyBag>();

		/// <summary>
		/// Gets or sets the state of the target's system web server.
		/// </summary>
		public SystemWebServerStatus SystemWebServerStatus { get; set; }

		/// <summary>
		/// Gets the state of the target's system web server.
		/// </summary>
		public SystemWebServerStatus GetSystemWebServerStatus() => SystemWebServerStatus;

		/// <summary>
		/// Stages the changed properties of a bag for the adapter of its URI.
		/// </summary>
		public void ApplyNetworkPropertyChanges(PropertyBag bag)
		{
			var uri = (string)bag[AttributeTag.ItemURI];
			Dictionary<AttributeTag, PropertyValue> changes;
			if (!_stagedChanges.TryGetValue(uri, out changes))
			{
				_stagedChanges[uri] = changes = new Dictionary<AttributeTag, PropertyValue>();
			}
			foreach (var tag in bag.ChangedTags)
			{
				changes[tag] = bag[tag];
			}
		}

		/// <summary>
		/// Writes the staged changes into the target's adapters and empties the stage.
		/// </summary>
		public OperationCompleteEventArgs Save()
		{
			var result = new ErrorOrWarning(0, string.Empty);
			foreach (var staged in _stagedChanges)
			{
				var adapter = FindAdapter(staged.Key);
				if (adapter == null)
				{
					result = new ErrorOrWarning(-1, $"The target has no network adapter {staged.Key}.");
					continue;
				}
				foreach (var change in staged.Value)
				{
					adapter[change.Key] = change.Value;
				}
			}
			_stagedChanges.Clear();
			return new OperationCompleteEventArgs(result);
		}

		/// <summary>
		/// Copies into a bag, from the adapter of the bag's URI, each tag asked for with its indexes.
		/// </summary>
		/// <param name="bag">The bag that names the adapter and receives its properties.</param>
		/// <param name="tags">The properties to copy; an indexed one by its index 0 tag.</param>
		/// <param name="completed">Called with true, or with false when no adapter has the URI.</param>
		public void PopulateOrRefreshPropertiesOnBackground(PropertyBag bag, AttributeTag[] tags, Action<bool> completed)
		{
			var adapter = FindAdapter((string)bag[AttributeTag.ItemURI]);
			if (adapter == null)
			{
				completed(false);
				return;
			}
			_isRefreshInProgress = true;
			foreach (var id in adapter.AttributeTagIDs.Where(id => tags.Any(tag => id >= tag && id < tag + 0x1000)))
			{
				bag[id] = adapter[id];
			}
			_isRefreshInProgress = false;
			completed(true);
		}

		/// <summary>
		/// Checks whether properties are being copied from the target.
		/// </summary>
		public bool IsRefreshInProgress() => _isRefreshInProgress;

		PropertyBag FindAdapter(string uri) =>
			NetworkAdapters.FirstOrDefault(adapter => (string)adapter.GetPropertyOrDefault(AttributeTag.ItemURI, string.Empty) == uri);
	}
}
