using System;
using System.Collections.Immutable;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
	/// <summary>
	/// Configuration of an <see cref="IAlarmRule"/>.
	/// </summary>
	public class AlarmRuleInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AlarmRuleInfo"/> class.
		/// </summary>
		/// <param name="builder">The builder. Must not be null.</param>
		/// <exception cref="ArgumentNullException">builder is <c>null</c>.</exception>
		public AlarmRuleInfo(AlarmRuleInfoBuilder builder)
		{
			if (builder == null)
			{
				throw new ArgumentNullException(nameof(builder));
			}

			Uuid = builder.Uuid;
			// A missing or whitespace-only name throws InvalidOperationException, so no info,
			// whether built directly or through WithOwner or a builder, is ever nameless.
			Name = string.IsNullOrWhiteSpace(builder.Name) ? throw new InvalidOperationException("The name cannot be empty") : builder.Name;
			AlarmRuleDefinitionUuid = builder.RuleUuid;
			PartUuid = builder.PartUuid;
			// Owner and Language are taken as given and may be null.
			Owner = builder.Owner;
			Status = builder.Status;
			Language = builder.Language;
			// A null configuration becomes an empty dictionary, so readers never see null.
			PropertyConfiguration = builder.PropertyConfiguration ?? ImmutableDictionary<string, PropertyValue>.Empty;
		}

		/// <summary>
		/// Gets the universal unique identifier of this alarm rule.
		/// </summary>
		public Guid Uuid { get; }

		/// <summary>
		/// Gets the name of this alarm rule.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the owner of this alarm rule..
		/// </summary>
		public string Owner { get; }

		/// <summary>
		/// Gets the universal unique identifier of the part used to execute this rule.
		/// </summary>
		public Guid PartUuid { get; }

		/// <summary>
		/// Gets the universal unique identifier of the alarm rule definition in order to process <see cref="IBusinessEvent"/>.
		/// </summary>
		public Guid AlarmRuleDefinitionUuid { get; }

		/// <summary>
		/// Gets the status of this alarm rule.
		/// </summary>
		public AlarmRuleStatus Status { get; }

		/// <summary>
		/// Gets the language used to correctly convert double values of the property configuration into string representation.
		/// </summary>
		public CultureInfo Language { get; }

		/// <summary>
		/// Gets the property configuration to be passed down to the process method of an <see cref="IAlarmRuleDefinition"/> when processing an <see cref="IBusinessEvent"/>.
		/// </summary>
		public IImmutableDictionary<string, PropertyValue> PropertyConfiguration { get; }

		/// <summary>
		/// Copy the alarm rule definition info replacing the owner having a different information.
		/// </summary>
		/// <param name="owner">The new owner</param>
		/// <returns>The copied alarm rule definition info</returns>
		public AlarmRuleInfo WithOwner(string owner)
		{
			// Same owner, compared ordinally and case-sensitively and including null with null,
			// returns this instance. Otherwise a new copy is made; this instance is never
			// modified.
			if (string.Equals(Owner, owner, StringComparison.Ordinal))
			{
				return this;
			}

			// Going through the builder reruns the constructor checks on the copy.
			var builder = ToBuilder();
			builder.Owner = owner;
			return builder.ToImmutable();
		}

		public AlarmRuleInfoBuilder ToBuilder()
		{
			// The configuration dictionary is shared with the builder, not copied; being
			// immutable, it cannot change through either object.
			return new AlarmRuleInfoBuilder
			{
				Uuid = Uuid,
				Name = Name,
				Owner = Owner,
				PartUuid = PartUuid,
				RuleUuid = AlarmRuleDefinitionUuid,
				Status = Status,
				Language = Language,
				PropertyConfiguration = PropertyConfiguration,
			};
		}
	}

	/// <summary>
	/// Mutable builder for an <see cref="AlarmRuleInfo"/>.
	/// </summary>
	public class AlarmRuleInfoBuilder
	{
		/// <summary>
		/// Gets or sets the universal unique identifier of this alarm rule.
		/// </summary>
		public Guid Uuid { get; set; }

		/// <summary>
		/// Gets or sets the name of this alarm rule.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the owner of this alarm rule.
		/// </summary>
		public string Owner { get; set; }

		/// <summary>
		/// Gets or sets the universal unique identifier of the part used to execute this rule.
		/// </summary>
		public Guid PartUuid { get; set; }

		/// <summary>
		/// Gets or sets the universal unique identifier of the alarm rule definition in order to process <see cref="IBusinessEvent"/>.
		/// </summary>
		public Guid RuleUuid { get; set; }

		/// <summary>
		/// Gets or sets the status of this alarm rule.
		/// </summary>
		public AlarmRuleStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the user language.
		/// </summary>
		public CultureInfo Language { get; set; }

		/// <summary>
		/// Gets or sets the property configuration of this alarm rule.
		/// </summary>
		public IImmutableDictionary<string, PropertyValue> PropertyConfiguration { get; set; }

		/// <summary>
		/// Each call creates and validates a new instance, so one builder can produce several
		/// infos.
		/// </summary>
		public AlarmRuleInfo ToImmutable()
		{
			return new AlarmRuleInfo(this);
		}
	}
}
