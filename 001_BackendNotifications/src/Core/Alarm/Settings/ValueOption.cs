/*
 * Immutable option that copies value, name and description from a ValueOptionBuilder; ToBuilder
 * returns a builder holding the same three members, so a changed copy can be made.
 */
using System;
using JetBrains.Annotations;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings
{
	/// <summary>
	/// Available options for <see cref="AttributeFilterConditions"/>.
	/// </summary>
	public class ValueOption
	{
		[NotNull, UsedImplicitly]
		public string Value { get; }

		[NotNull]
		public LocalizeDelegate Name { get; }

		[NotNull]
		public LocalizeDelegate Description { get; }

		public ValueOption([NotNull] ValueOptionBuilder builder)
		{
			// The builder's setters reject null, so the copied members are non-null.
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			Value = builder.Value;
			Name = builder.Name;
			Description = builder.Description;
		}

		public ValueOptionBuilder ToBuilder()
		{
			return new ValueOptionBuilder
			{
				Value = Value,
				Name = Name,
				Description = Description
			};
		}
	}
}
