// Stand-in for the property models of the outside library NationalInstruments.Internal.SystemApi,
// which a view binds to: only the members that the plug-in calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Config.Constants;

namespace NationalInstruments.Internal.SystemApi
{
	/// <summary>
	/// The value that a model is about to write, which a handler may replace or refuse.
	/// </summary>
	public class ValueChangingEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ValueChangingEventArgs"/> class.
		/// </summary>
		public ValueChangingEventArgs(object newValue)
		{
			NewValue = newValue;
		}

		/// <summary>
		/// Gets or sets the value to write.
		/// </summary>
		public object NewValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the value may be written.
		/// </summary>
		public bool IsValid { get; set; } = true;

		/// <summary>
		/// Gets or sets the message that tells why the value is refused.
		/// </summary>
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// The model of one field of a view, showing a property of a bag or, without a bag, a status line.
	/// </summary>
	public abstract class SysApiPropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SysApiPropertyModel"/> class without a property.
		/// </summary>
		protected SysApiPropertyModel()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SysApiPropertyModel"/> class for a property of a bag.
		/// </summary>
		protected SysApiPropertyModel(PropertyBag bag, AttributeTag tag)
		{
			Bag = bag;
			Tag = tag;
		}

		/// <summary>
		/// Event triggered before a value is written, so that a handler may replace or refuse it.
		/// </summary>
		public event EventHandler<ValueChangingEventArgs> ValueChanging;

		/// <summary>
		/// Gets the bag.
		/// </summary>
		public PropertyBag Bag { get; }

		/// <summary>
		/// Gets the property shown.
		/// </summary>
		public AttributeTag Tag { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the field is shown.
		/// </summary>
		public bool ShouldDisplay { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the field can be edited.
		/// </summary>
		public bool IsWritable { get; set; }

		/// <summary>
		/// Gets the message of the last refused value, or null.
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Gets the bag's value of the property, or null; sets it, marked as changed, when the
		/// handlers and the model's own check accept it.
		/// </summary>
		public object Value
		{
			get { return Bag != null && Bag.ContainsProperty(Tag) ? Bag.GetProperty(Tag).Value : null; }
			set
			{
				var args = new ValueChangingEventArgs(value);
				ValueChanging?.Invoke(this, args);
				if (args.IsValid)
				{
					Validate(args);
				}
				if (args.IsValid)
				{
					Bag.SetProperty(Tag, new PropertyValue(args.NewValue), updateChangeInfo: true);
					ErrorMessage = null;
				}
				else
				{
					ErrorMessage = args.ErrorMessage;
				}
			}
		}

		/// <summary>
		/// The model's own check of a new value.
		/// </summary>
		protected virtual void Validate(ValueChangingEventArgs args)
		{
		}
	}

	/// <summary>
	/// One choice of a choice field.
	/// </summary>
	public class ChoiceOption
	{
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Gets or sets the text shown.
		/// </summary>
		public string Caption { get; set; }
	}

	/// <summary>
	/// A list of choices.
	/// </summary>
	public class ChoiceOptionList : List<ChoiceOption>
	{
	}

	/// <summary>
	/// A field whose value is one of a set of choices.
	/// </summary>
	public class ChoicePropertyModel : SysApiPropertyModel
	{
		readonly Func<IEnumerable> _choices;

		/// <summary>
		/// Initializes a new instance of the <see cref="ChoicePropertyModel"/> class whose choices
		/// are the bits of the mask that the bag holds under another tag.
		/// </summary>
		public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, AttributeTag supportedTag)
			: this(bag, tag, () => Bits((uint)bag.GetPropertyOrDefault(supportedTag, 0u)))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChoicePropertyModel"/> class whose choices are the bits of a mask.
		/// </summary>
		public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, uint supported)
			: this(bag, tag, () => Bits(supported))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChoicePropertyModel"/> class with the choices given.
		/// </summary>
		public ChoicePropertyModel(PropertyBag bag, AttributeTag tag, IEnumerable choices)
			: this(bag, tag, () => choices)
		{
		}

		ChoicePropertyModel(PropertyBag bag, AttributeTag tag, Func<IEnumerable> choices)
			: base(bag, tag)
		{
			_choices = choices;
		}

		/// <summary>
		/// Gets the choices.
		/// </summary>
		public IList<object> Choices => _choices().Cast<object>().ToList();

		/// <summary>
		/// Writes the first choice, marked as changed, when the bag holds no valid choice.
		/// </summary>
		public void CoerceToValidValue()
		{
			var choices = Choices;
			if (choices.Count > 0 && !choices.Contains(Value))
			{
				Bag.SetProperty(Tag, new PropertyValue(choices[0]), updateChangeInfo: true);
			}
		}

		/// <summary>
		/// Refuses a value that is not a choice.
		/// </summary>
		protected override void Validate(ValueChangingEventArgs args)
		{
			if (!Choices.Contains(args.NewValue))
			{
				args.IsValid = false;
				args.ErrorMessage = "The value is not one of the choices.";
			}
		}

		static IEnumerable Bits(uint mask) => Enumerable.Range(0, 32).Select(bit => 1u << bit).Where(bit => (mask & bit) != 0);
	}

	/// <summary>
	/// A field that shows one value, with a text that may stand in its place.
	/// </summary>
	public class SingleValuePropertyModel : SysApiPropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SingleValuePropertyModel"/> class.
		/// </summary>
		public SingleValuePropertyModel(PropertyBag bag, AttributeTag tag)
			: base(bag, tag)
		{
		}

		/// <summary>
		/// Gets or sets the text shown when there is no value.
		/// </summary>
		public string PlaceHolderText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the placeholder text is shown in place of a value.
		/// </summary>
		public bool PlaceHolderOverridesValue { get; set; }
	}

	/// <summary>
	/// A field whose value is a number within a range, stored as a uint.
	/// </summary>
	public class NumericRangePropertyModel : SysApiPropertyModel
	{
		readonly double _minimum;
		readonly double _maximum;

		/// <summary>
		/// Initializes a new instance of the <see cref="NumericRangePropertyModel"/> class.
		/// </summary>
		public NumericRangePropertyModel(PropertyBag bag, AttributeTag tag, double minimum, double maximum)
			: base(bag, tag)
		{
			_minimum = minimum;
			_maximum = maximum;
		}

		/// <summary>
		/// Refuses a value that is not a number within the range.
		/// </summary>
		protected override void Validate(ValueChangingEventArgs args)
		{
			double number;
			if (args.NewValue is IConvertible &&
				double.TryParse(Convert.ToString(args.NewValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number) &&
				number >= _minimum && number <= _maximum)
			{
				args.NewValue = (uint)number;
			}
			else
			{
				args.IsValid = false;
				args.ErrorMessage = string.Format(CultureInfo.InvariantCulture, "Enter a number from {0} to {1}.", _minimum, _maximum);
			}
		}
	}

	/// <summary>
	/// Shows, hides and locks models by named groups.
	/// </summary>
	public class SysApiPropertyGroupManager
	{
		readonly PropertyBag _bag;
		readonly HashSet<SysApiPropertyModel> _propertyModels = new HashSet<SysApiPropertyModel>();
		readonly Dictionary<string, List<SysApiPropertyModel>> _groups = new Dictionary<string, List<SysApiPropertyModel>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SysApiPropertyGroupManager"/> class.
		/// </summary>
		public SysApiPropertyGroupManager(PropertyBag bag)
		{
			_bag = bag;
		}

		/// <summary>
		/// Marks a model as showing a property of the bag, so that it counts as visible only while the bag holds that property.
		/// </summary>
		public void AddPropertiesToModel(SysApiPropertyModel model)
		{
			_propertyModels.Add(model);
		}

		/// <summary>
		/// Adds models to a group.
		/// </summary>
		public void AddModelsToGroup(string groupName, params SysApiPropertyModel[] models)
		{
			List<SysApiPropertyModel> group;
			if (!_groups.TryGetValue(groupName, out group))
			{
				_groups[groupName] = group = new List<SysApiPropertyModel>();
			}
			group.AddRange(models);
		}

		/// <summary>
		/// Shows or hides the models of groups.
		/// </summary>
		public void SetShouldDisplay(bool shouldDisplay, params string[] groupNames)
		{
			foreach (var model in Models(groupNames))
			{
				model.ShouldDisplay = shouldDisplay;
			}
		}

		/// <summary>
		/// Makes the models of groups writable or read-only.
		/// </summary>
		public void SetIsWritable(bool isWritable, params string[] groupNames)
		{
			foreach (var model in Models(groupNames))
			{
				model.IsWritable = isWritable;
			}
		}

		/// <summary>
		/// Checks whether a model of the groups is shown and, when it shows a property, the bag holds that property.
		/// </summary>
		public bool AreAnyVisible(params string[] groupNames) =>
			Models(groupNames).Any(model => model.ShouldDisplay && (!_propertyModels.Contains(model) || _bag.ContainsProperty(model.Tag)));

		IEnumerable<SysApiPropertyModel> Models(string[] groupNames) => groupNames.SelectMany(groupName => _groups[groupName]);
	}
}
