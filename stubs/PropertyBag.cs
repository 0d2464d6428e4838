// Stand-in for the property bag of the outside library NationalInstruments.Internal.SystemApi:
// only the members that the plug-in calls, written from its callers.
using System;
using System.Collections.Generic;
using NationalInstruments.Config.Constants;

namespace NationalInstruments.Internal.SystemApi
{
	/// <summary>
	/// The type of a property value.
	/// </summary>
	public enum PropertyType
	{
		/// <summary>A bool.</summary>
		Boolean,

		/// <summary>An int.</summary>
		Int32,

		/// <summary>A uint.</summary>
		UInt32,

		/// <summary>A string.</summary>
		String,
	}

	/// <summary>
	/// An immutable property value, compared by value.
	/// </summary>
	public sealed class PropertyValue
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValue"/> class.
		/// </summary>
		/// <param name="value">A bool, int, uint or string.</param>
		public PropertyValue(object value)
		{
			if (value is bool)
			{
				Type = PropertyType.Boolean;
			}
			else if (value is int)
			{
				Type = PropertyType.Int32;
			}
			else if (value is uint)
			{
				Type = PropertyType.UInt32;
			}
			else if (value is string)
			{
				Type = PropertyType.String;
			}
			else
			{
				throw new ArgumentException("A property value is a bool, an int, a uint or a string.", nameof(value));
			}
			Value = value;
		}

		/// <summary>
		/// Gets the type of the value.
		/// </summary>
		public PropertyType Type { get; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		public object Value { get; }

		/// <summary>Wraps a bool.</summary>
		public static implicit operator PropertyValue(bool value) => new PropertyValue(value);

		/// <summary>Wraps an int.</summary>
		public static implicit operator PropertyValue(int value) => new PropertyValue(value);

		/// <summary>Wraps a uint.</summary>
		public static implicit operator PropertyValue(uint value) => new PropertyValue(value);

		/// <summary>Wraps a string.</summary>
		public static implicit operator PropertyValue(string value) => new PropertyValue(value);

		/// <summary>Unwraps a bool.</summary>
		public static explicit operator bool(PropertyValue value) => (bool)value.Value;

		/// <summary>Unwraps an int.</summary>
		public static explicit operator int(PropertyValue value) => (int)value.Value;

		/// <summary>Unwraps a uint.</summary>
		public static explicit operator uint(PropertyValue value) => (uint)value.Value;

		/// <summary>Unwraps a string.</summary>
		public static explicit operator string(PropertyValue value) => (string)value.Value;

		/// <summary>Compares two values.</summary>
		public static bool operator ==(PropertyValue left, PropertyValue right) => Equals(left, right);

		/// <summary>Compares two values.</summary>
		public static bool operator !=(PropertyValue left, PropertyValue right) => !Equals(left, right);

		/// <summary>
		/// Checks whether another value has the same type and value.
		/// </summary>
		public override bool Equals(object obj) => obj is PropertyValue other && other.Type == Type && Equals(other.Value, Value);

		/// <summary>
		/// Gets the hash code of the value.
		/// </summary>
		public override int GetHashCode() => Value.GetHashCode();
	}

	/// <summary>
	/// An error of the system API.
	/// </summary>
	public class SysApiException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SysApiException"/> class.
		/// </summary>
		public SysApiException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when a property is set with a value of another type than the one it holds.
	/// </summary>
	public class PropertyMismatchException : SysApiException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyMismatchException"/> class.
		/// </summary>
		public PropertyMismatchException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Names the property that was added or changed.
	/// </summary>
	public class PropertyEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEventArgs"/> class.
		/// </summary>
		public PropertyEventArgs(AttributeTag tagID)
		{
			TagID = tagID;
		}

		/// <summary>
		/// Gets the tag of the property.
		/// </summary>
		public AttributeTag TagID { get; }
	}

	/// <summary>
	/// A set of properties that can be read.
	/// </summary>
	public interface IReadOnlyPropertyBag
	{
		/// <summary>
		/// Gets the tags of the properties held.
		/// </summary>
		IEnumerable<AttributeTag> AttributeTagIDs { get; }

		/// <summary>
		/// Gets the value of a property.
		/// </summary>
		PropertyValue this[AttributeTag tag] { get; }

		/// <summary>
		/// Gets the value of a property; throws <see cref="SysApiException"/> when it is not held.
		/// </summary>
		PropertyValue GetProperty(AttributeTag tag);

		/// <summary>
		/// Gets the value of a property, or the default value when it is not held.
		/// </summary>
		PropertyValue GetPropertyOrDefault(AttributeTag tag, PropertyValue defaultValue);

		/// <summary>
		/// Checks whether a property is held.
		/// </summary>
		bool ContainsProperty(AttributeTag tag);
	}

	/// <summary>
	/// A set of properties that keeps track of the ones the user changed.
	/// </summary>
	public class PropertyBag : IReadOnlyPropertyBag
	{
		readonly Dictionary<AttributeTag, PropertyValue> _properties = new Dictionary<AttributeTag, PropertyValue>();
		readonly HashSet<AttributeTag> _changedTags = new HashSet<AttributeTag>();

		/// <summary>
		/// Event triggered when a property is added.
		/// </summary>
		public event EventHandler<PropertyEventArgs> PropertyAdded;

		/// <summary>
		/// Event triggered when the value of a property has changed.
		/// </summary>
		public event EventHandler<PropertyEventArgs> PropertyChanged;

		/// <summary>
		/// Gets the tags of the properties held.
		/// </summary>
		public IEnumerable<AttributeTag> AttributeTagIDs => _properties.Keys;

		/// <summary>
		/// Gets the tags of the properties marked as changed.
		/// </summary>
		public IEnumerable<AttributeTag> ChangedTags => _changedTags;

		/// <summary>
		/// Gets or sets the value of a property; setting it leaves the property unchanged.
		/// </summary>
		public PropertyValue this[AttributeTag tag]
		{
			get { return GetProperty(tag); }
			set { SetProperty(tag, value, updateChangeInfo: false); }
		}

		/// <summary>
		/// Gets the value of a property; throws <see cref="SysApiException"/> when it is not held.
		/// </summary>
		public PropertyValue GetProperty(AttributeTag tag)
		{
			PropertyValue value;
			if (!_properties.TryGetValue(tag, out value))
			{
				throw new SysApiException($"The property {tag} is not in the bag.");
			}
			return value;
		}

		/// <summary>
		/// Gets the value of a property, or the default value when it is not held.
		/// </summary>
		public PropertyValue GetPropertyOrDefault(AttributeTag tag, PropertyValue defaultValue)
		{
			PropertyValue value;
			return _properties.TryGetValue(tag, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Checks whether a property is held.
		/// </summary>
		public bool ContainsProperty(AttributeTag tag) => _properties.ContainsKey(tag);

		/// <summary>
		/// Sets the value of a property and marks it as changed or unchanged.
		/// </summary>
		/// <param name="tag">The property.</param>
		/// <param name="value">The new value, of the type that the property holds.</param>
		/// <param name="updateChangeInfo">True to mark the property as changed, false to mark it as unchanged.</param>
		public void SetProperty(AttributeTag tag, PropertyValue value, bool updateChangeInfo)
		{
			PropertyValue oldValue;
			var isNew = !_properties.TryGetValue(tag, out oldValue);
			if (!isNew && oldValue.Type != value.Type)
			{
				throw new PropertyMismatchException($"The property {tag} holds a {oldValue.Type}, not a {value.Type}.");
			}
			_properties[tag] = value;
			SetPropertyChanged(tag, updateChangeInfo);
			if (isNew)
			{
				PropertyAdded?.Invoke(this, new PropertyEventArgs(tag));
			}
			else if (oldValue != value)
			{
				PropertyChanged?.Invoke(this, new PropertyEventArgs(tag));
			}
		}

		/// <summary>
		/// Removes a property and its change mark.
		/// </summary>
		public void DeleteProperty(AttributeTag tag)
		{
			_properties.Remove(tag);
			_changedTags.Remove(tag);
		}

		/// <summary>
		/// Removes every property and change mark.
		/// </summary>
		public void Clear()
		{
			_properties.Clear();
			_changedTags.Clear();
		}

		/// <summary>
		/// Checks whether a property is marked as changed.
		/// </summary>
		public bool IsPropertyChanged(AttributeTag tag) => _changedTags.Contains(tag);

		/// <summary>
		/// Marks a property as changed or unchanged.
		/// </summary>
		public void SetPropertyChanged(AttributeTag tag, bool isChanged)
		{
			if (isChanged)
			{
				_changedTags.Add(tag);
			}
			else
			{
				_changedTags.Remove(tag);
			}
		}

		/// <summary>
		/// Marks every property as unchanged.
		/// </summary>
		public void ClearChangedTags()
		{
			_changedTags.Clear();
		}
	}
}
