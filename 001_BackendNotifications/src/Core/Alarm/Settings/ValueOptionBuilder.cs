using System;
using JetBrains.Annotations;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings
{
	/// <summary>
	/// Builds a <see cref="ValueOption"/>.
	/// </summary>
	public class ValueOptionBuilder
	{
		/// <summary>
		/// The defaults, an empty string and delegates returning string.Empty, let ToImmutable
		/// succeed without setting anything while keeping every NotNull member non-null.
		/// </summary>
		[NotNull]
		private string _Value = "";

		/// <summary>
		/// Value of the option, this is set in <see cref="AttributeFilterCondition.Value"/> when
		/// the option is selected by the user.
		/// </summary>
		[NotNull]
		public string Value
		{
			get => _Value;
			// Rejecting null here is what keeps ValueOption's properties non-null.
			set => _Value = value ?? throw new ArgumentNullException(nameof(value));
		}

		[NotNull]
		private LocalizeDelegate _Name = c => string.Empty;

		/// <summary>
		/// The name of the option, displayed in the UI.
		/// Localization can be done by this.
		/// E.g. new LocalizeDelegate(c => Resources.Translation.Resources.ResourceManager.GetString("key", c))
		/// </summary>
		[NotNull]
		public LocalizeDelegate Name
		{
			get => _Name;
			// A null delegate throws here, not later when the name is localized.
			set => _Name = value ?? throw new ArgumentNullException(nameof(value));
		}

		[NotNull]
		private LocalizeDelegate _Description = c => string.Empty;

		/// <summary>
		/// Description of the option.
		/// Localization can be done by this.
		/// E.g. new LocalizeDelegate(c => Resources.Resources.ResourceManager.GetString("key", c))
		/// </summary>
		[NotNull]
		public LocalizeDelegate Description
		{
			get => _Description;
			set => _Description = value ?? throw new ArgumentNullException(nameof(value));
		}

		public ValueOption ToImmutable()
		{
			// Each call makes a new snapshot, so the builder can be changed and reused afterwards.
			return new ValueOption(this);
		}
	}
}
