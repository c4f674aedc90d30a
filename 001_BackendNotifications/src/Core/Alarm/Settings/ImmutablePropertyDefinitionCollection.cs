/*
 * Describes configurable settings as immutable definitions, each made through a mutable builder.
 * The builder setters reject null and the builder defaults are non-null, so every built definition
 * has non-null Id, DefaultValue, texts, CategoryId, Options and constraints; only
 * VisibilityExpression may be null. PropertyDefinition carries one setting's id, default,
 * culture-dependent name and description, category id, type, priority, choice options and
 * constraint strings. PropertyDefinitionCollection groups definitions and categories in
 * string-keyed immutable dictionaries. CommonPropertyDefinitions builds shared definitions once as
 * static fields and offers a factory for a measurement-count setting whose default and minimum
 * come from the caller.
 */
using System;
using System.Collections.Immutable;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings
{
	/// <summary>
	/// Dictionary keys are whatever the builder supplied. Nothing here checks that a key equals its
	/// entry's Id, or that every CategoryId has a matching entry in Categories.
	/// </summary>
	public class PropertyDefinitionCollection
	{
		public IImmutableDictionary<string, Category> Categories { get; }
		public IImmutableDictionary<string, PropertyDefinition> Entries { get; }


		public PropertyDefinitionCollection( PropertyDefinitionCollectionBuilder builder )
		{
			if ( builder == null )
				throw new ArgumentNullException( nameof( builder ) );

			// The builder's dictionaries are taken by reference. Assigning new dictionaries to the
			// builder later only replaces the builder's own fields, so this instance keeps the
			// ones it received.
			Categories = builder.Categories;
			Entries    = builder.Properties;
		}


		/// <summary>
		/// The shared empty collection takes both dictionaries from the builder defaults, so they
		/// are empty rather than null.
		/// </summary>
		public static readonly PropertyDefinitionCollection Empty = new PropertyDefinitionCollectionBuilder().ToImmutable();

		/// <summary>
		/// The new builder starts from the same dictionaries. For example, builder.Properties =
		/// builder.Properties.Add(id, def) produces a new dictionary and leaves this collection
		/// unchanged.
		/// </summary>
		public PropertyDefinitionCollectionBuilder ToBuilder()
		{
			return new PropertyDefinitionCollectionBuilder
						 {
							 Properties = Entries,
							 Categories = Categories
						 };
		}
	}

	public class PropertyDefinitionCollectionBuilder
	{
		/// <summary>
		/// Starting from empty dictionaries means a builder that is never filled still yields a
		/// collection whose members are safe to enumerate without null checks.
		/// </summary>
		private IImmutableDictionary<string, Category> _Categories = ImmutableDictionary<string, Category>.Empty;
		private IImmutableDictionary<string, PropertyDefinition> _Properties = ImmutableDictionary<string, PropertyDefinition>.Empty;

		public IImmutableDictionary<string, Category> Categories
		{
			get => _Categories;
			set => _Categories = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public IImmutableDictionary<string, PropertyDefinition> Properties
		{
			get => _Properties;
			set => _Properties = value ?? throw new ArgumentNullException( nameof( value ) );
		}


		public PropertyDefinitionCollection ToImmutable()
		{
			return new PropertyDefinitionCollection( this );
		}
	}

	public class PropertyDefinition
	{
		public string Id { get; }
		public PropertyValue DefaultValue { get; }
		public LocalizeDelegate Name { get; }
		public LocalizeDelegate Description { get; }
		public string CategoryId { get; }
		public PropertyType Type { get; }
		public int Priority { get; }
		public string? VisibilityExpression { get; }
		public IImmutableList<ValueOption> Options { get; }
		public IImmutableDictionary<string, string> AdditionalContraints { get; }

		/// <summary>
		/// Reads every builder property once. Nothing is validated beyond what the builder setters
		/// already enforce, so an empty Id or CategoryId passes through unchanged.
		/// </summary>
		public PropertyDefinition( PropertyDefinitionBuilder builder )
		{
			if ( builder == null )
				throw new ArgumentNullException( nameof( builder ) );

			Id                   = builder.Id;
			DefaultValue         = builder.DefaultValue;
			Name                 = builder.Name;
			Description          = builder.Description;
			CategoryId           = builder.CategoryId;
			Type                 = builder.Type;
			Priority             = builder.Priority;
			Options              = builder.Options;
			AdditionalContraints = builder.AdditionalConstraints;
			VisibilityExpression = builder.VisibilityExpression;
		}


		/// <summary>
		/// Maps AdditionalContraints back to the builder's AdditionalConstraints, so a definition
		/// round-trips through ToBuilder and ToImmutable with all ten values equal.
		/// </summary>
		public PropertyDefinitionBuilder ToBuilder()
		{
			return new PropertyDefinitionBuilder
						 {
							 Id                    = Id,
							 DefaultValue          = DefaultValue,
							 Name                  = Name,
							 Description           = Description,
							 CategoryId            = CategoryId,
							 Type                  = Type,
							 Priority              = Priority,
							 Options               = Options,
							 AdditionalConstraints = AdditionalContraints,
							 VisibilityExpression  = VisibilityExpression
						 };
		}
	}

	public class PropertyDefinitionBuilder
	{
		/// <summary>
		/// Defaults are an empty Id and CategoryId, PropertyValue.Null as the default value, text
		/// delegates returning an empty string for any culture, and empty options and constraints.
		/// </summary>
		private string _Id = "";
		private PropertyValue _DefaultValue = PropertyValue.Null;
		private LocalizeDelegate _Name = _ => String.Empty;
		private LocalizeDelegate _Description = _ => String.Empty;
		private string _CategoryId = "";
		private IImmutableList<ValueOption> _Options = ImmutableList<ValueOption>.Empty;
		private IImmutableDictionary<string, string> _AdditionalConstraints = ImmutableDictionary<string, string>.Empty;

		public string Id
		{
			get => _Id;
			set => _Id = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public PropertyValue DefaultValue
		{
			get => _DefaultValue;
			set => _DefaultValue = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public LocalizeDelegate Name
		{
			get => _Name;
			set => _Name = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public LocalizeDelegate Description
		{
			get => _Description;
			set => _Description = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public string CategoryId
		{
			get => _CategoryId;
			set => _CategoryId = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		/// <summary>
		/// Unlike the other text members, this one has no null check and starts as null, which is
		/// how a definition carries no visibility condition.
		/// </summary>
		public string? VisibilityExpression { get; set; }

		/// <summary>
		/// Type has no initializer, so a builder that never sets it passes the default value of
		/// PropertyType through to the definition.
		/// </summary>
		public PropertyType Type { get; set; }

		/// <summary>
		/// Priority values are not unique. Three common definitions share 7, two share 5 and two
		/// share 0.
		/// </summary>
		public int Priority { get; set; } = 0;

		public IImmutableList<ValueOption> Options
		{
			get => _Options;
			set => _Options = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public IImmutableDictionary<string, string> AdditionalConstraints
		{
			get => _AdditionalConstraints;
			set => _AdditionalConstraints = value ?? throw new ArgumentNullException( nameof( value ) );
		}


		public PropertyDefinition ToImmutable()
		{
			return new PropertyDefinition( this );
		}
	}

	/// <summary>
	/// The static readonly fields are created once, in textual order, before their first use, and
	/// are shared by all callers. A variant must be made through ToBuilder and then ToImmutable.
	/// </summary>
	public static class CommonPropertyDefinitions
	{
		/// <summary>
		/// These constants are assigned directly to DefaultValue below. That compiles only because
		/// an int converts implicitly to PropertyValue.
		/// </summary>
		public const int RelativeThresholdDefaultValue = 10;
		public const int AbsoluteThresholdDefaultValue = 1;

		public const int MaxLimitUsageDefaultValue = 100;

		/// <summary>
		/// The three filter definitions use the same category id string as
		/// FilterCategoryDefinition. Their priorities are 1 here, 0 for the name filter and 2 for
		/// the measurement filter.
		/// </summary>
		public static readonly PropertyDefinition CharacteristicFilterPropertyDefinition = new PropertyDefinitionBuilder
																						  {
																							  Id = "PiWeb.Config.Filter.Characteristic",
																							  Priority = 1,
																							  Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.CharacteristicFilter", culture ),
																							  Description =
																								  culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "CharacteristicFilter", culture ),
																							  Type = PropertyType.CharacteristicFilter,
																							  CategoryId = "PiWeb.ConfigCategory.Filter"
																						  }.ToImmutable();

		public static readonly PropertyDefinition CharacteristicNameFilterPropertyDefinition = new PropertyDefinitionBuilder
																							  {
																								  Id = "PiWeb.Config.Filter.CharacteristicName",
																								  Priority = 0,
																								  Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.NameFilter", culture ),
																								  Description =
																									  culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "NameFilter", culture ),
																								  Type = PropertyType.String,
																								  CategoryId = "PiWeb.ConfigCategory.Filter"
																							  }.ToImmutable();

		/// <summary>
		/// The default and each option Value are the ToString text of the same members. The default
		/// therefore equals the first option's Value, AgainstRedRange.
		/// </summary>
		public static readonly PropertyDefinition NotableValuePolicyPropertyDefinition
			= new PropertyDefinitionBuilder
			  {
				  Id = "PiWeb.Config.Measurement.NotableValuePolicy",
				  DefaultValue = AlarmService.NotableValuePolicy.AgainstRedRange.ToString(),
				  Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.NotableValuePolicy", culture ),
				  Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "NotableValuePolicy", culture ),
				  Type = PropertyType.Enum,
				  Priority = 5,
				  CategoryId = "PiWeb.ConfigCategory.Specific",
				  Options = new[]
							{
								new ValueOptionBuilder
									{
										// Options keep array order in the immutable list, so red
										// comes before yellow wherever the list is shown in order.
										Value = AlarmService.NotableValuePolicy.AgainstRedRange.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.RedRange", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "RedRange", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.NotableValuePolicy.AgainstYellowRange.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.YellowRange", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "YellowRange", culture )
									}.ToImmutable()
							}.ToImmutableList()
			  }.ToImmutable();

		/// <summary>
		/// The default, RelativeToMeasured, is the second of the three options. Both threshold
		/// definitions below refer to this definition's Id in their visibility expressions.
		/// </summary>
		public static readonly PropertyDefinition ThresholdTypePropertyDefinition
			= new PropertyDefinitionBuilder
			  {
				  Id = "PiWeb.Config.Measurement.ThresholdType",
				  DefaultValue = AlarmService.ThresholdType.RelativeToMeasured.ToString(),
				  Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.ThresholdType", culture ),
				  Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "ThresholdType", culture ),
				  Type = PropertyType.Enum,
				  Priority = 6,
				  CategoryId = "PiWeb.ConfigCategory.Specific",
				  Options = new[]
							{
								new ValueOptionBuilder
									{
										// Each option's Value must stay equal to the ToString text
										// used as AbsoluteCount in the threshold expressions
										// below; otherwise neither expression would match this
										// option.
										Value = AlarmService.ThresholdType.AbsoluteCount.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.AbsoluteCount", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "AbsoluteCount", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.ThresholdType.RelativeToMeasured.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.RelativeToMeasured", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "RelativeToMeasured", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.ThresholdType.RelativeToAll.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.RelativeToAll", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "RelativeToAll", culture )
									}.ToImmutable()
							}.ToImmutableList()
			  }.ToImmutable();

		public static readonly PropertyDefinition MeasurementFilterPropertyDefinition = new PropertyDefinitionBuilder
																						{
																							Id = "PiWeb.Config.Filter.Measurement",
																							Priority = 2,
																							Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.MeasurementFilter", culture ),
																							Description =
																								culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "MeasurementFilter", culture ),
																							Type = PropertyType.MeasurementFilter,
																							CategoryId = "PiWeb.ConfigCategory.Filter"
																						}.ToImmutable();

		/// <summary>
		/// This definition is visible only when ThresholdType equals the AbsoluteCount text: the
		/// helper yields properties['PiWeb.Config.Measurement.ThresholdType'].value == '' followed
		/// by that text. Its constraints allow 1 through 2147483647 with format "0", and its
		/// default of 1 sits exactly at the minimum.
		/// </summary>
		public static readonly PropertyDefinition AbsoluteThresholdPropertyDefinition = new PropertyDefinitionBuilder
																						{
																							Id = "PiWeb.Config.Measurement.AbsoluteThreshold",
																							DefaultValue = AbsoluteThresholdDefaultValue,
																							Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.AbsoluteThreshold", culture ),
																							Description =
																								culture =>
																								ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "AbsoluteThreshold", culture ),
																							Type = PropertyType.Integer,
																							Priority = 7,
																							CategoryId = "PiWeb.ConfigCategory.Specific",
																							VisibilityExpression =
																								CreateVisibilityExpression( "PiWeb.Config.Measurement.ThresholdType", "==",
																															AlarmService.ThresholdType.AbsoluteCount.ToString() ),
																							AdditionalConstraints = ImmutableDictionary<string, string>.Empty
																																										.Add( "minimum", "1" )
																																										.Add( "maximum", Int32.MaxValue.ToString() )
																																										.Add( "format", "0" )
																						}.ToImmutable();

		/// <summary>
		/// This expression uses != with the same value the absolute threshold uses with ==, so
		/// exactly one of the two threshold settings is visible for any ThresholdType value. The
		/// range is 0 to 100 and the default of 10 lies inside it; the C# literal "0 \\%" stores a
		/// single backslash before the percent sign.
		/// </summary>
		public static readonly PropertyDefinition RelativeThresholdPropertyDefinition = new PropertyDefinitionBuilder
																						{
																							Id = "PiWeb.Config.Measurement.RelativeThreshold",
																							DefaultValue = RelativeThresholdDefaultValue,
																							Name =
																								culture =>
																								ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.RelativeThreshold", culture ),
																							Description =
																								culture =>
																								ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "RelativeThreshold", culture ),
																							Type = PropertyType.Integer,
																							Priority = 7,
																							CategoryId = "PiWeb.ConfigCategory.Specific",
																							VisibilityExpression =
																								CreateVisibilityExpression( "PiWeb.Config.Measurement.ThresholdType", "!=",
																															AlarmService.ThresholdType.AbsoluteCount.ToString() ),
																							AdditionalConstraints = ImmutableDictionary<string, string>.Empty
																																										.Add( "minimum", "0" )
																																										.Add( "maximum", "100" )
																																										.Add( "format", "0 \\%" )
																						}.ToImmutable();

		/// <summary>
		/// No VisibilityExpression is set, so it stays null. The range is 0 to 2147483647 with the
		/// same percent format, and the default is 100.
		/// </summary>
		public static readonly PropertyDefinition MaxLimitUsagePropertyDefinition = new PropertyDefinitionBuilder
																					{
																						Id = "PiWeb.Config.Measurement.MaxLimitUsage",
																						DefaultValue = MaxLimitUsageDefaultValue,
																						Name =
																							culture =>
																							ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.MaxLimitUsage", culture ),
																						Description =
																							culture =>
																							ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "MaxLimitUsage", culture ),
																						Type = PropertyType.Integer,
																						Priority = 7,
																						CategoryId = "PiWeb.ConfigCategory.Specific",
																						AdditionalConstraints = ImmutableDictionary<string, string>.Empty
																																									.Add( "minimum", "0" )
																																									.Add( "maximum", Int32.MaxValue.ToString() )
																																									.Add( "format", "0 \\%" )
																					}.ToImmutable();

		/// <summary>
		/// The default, Min, is the third of four options. These options set only Name, so their
		/// Description stays the builder default returning an empty string. Each name is looked up
		/// under the WellKnownToleranceLimits type, using the member's own text as the resource
		/// key.
		/// </summary>
		public static readonly PropertyDefinition LimitPropertyDefinition = new PropertyDefinitionBuilder
																			{
																				Id = "PiWeb.Config.Measurement.Limit",
																				DefaultValue = global::Common.WellKnownToleranceLimits.Min.ToString(),
																				Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.Limit", culture ),
																				Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Limit", culture ),
																				Type = PropertyType.Enum,
																				Priority = 5,
																				CategoryId = "PiWeb.ConfigCategory.Specific",
																				Options = new[]
																						  {
																							  new ValueOptionBuilder
																								  {
																									  Value = global::Common.WellKnownToleranceLimits.All.ToString(),
																									  Name = culture =>
																										  ResourceHelper.Get<global::Common.WellKnownToleranceLimits>( global::Common.WellKnownToleranceLimits.All.ToString(), culture )
																								  }.ToImmutable(),
																							  new ValueOptionBuilder
																								  {
																									  Value = global::Common.WellKnownToleranceLimits.MinMax.ToString(),
																									  Name = culture =>
																										  ResourceHelper.Get<global::Common.WellKnownToleranceLimits>( global::Common.WellKnownToleranceLimits.MinMax.ToString(), culture )
																								  }.ToImmutable(),
																							  new ValueOptionBuilder
																								  {
																									  Value = global::Common.WellKnownToleranceLimits.Min.ToString(),
																									  Name = culture =>
																										  ResourceHelper.Get<global::Common.WellKnownToleranceLimits>( global::Common.WellKnownToleranceLimits.Min.ToString(), culture )
																								  }.ToImmutable(),
																							  new ValueOptionBuilder
																								  {
																									  Value = global::Common.WellKnownToleranceLimits.Max.ToString(),
																									  Name = culture =>
																										  ResourceHelper.Get<global::Common.WellKnownToleranceLimits>( global::Common.WellKnownToleranceLimits.Max.ToString(), culture )
																								  }.ToImmutable(),
																						  }.ToImmutableList()
																			}.ToImmutable();

		/// <summary>
		/// CategoryId is not set, so it keeps the empty string from the builder and matches neither
		/// common category id. The default, Normal, is the third of four options, ordered from
		/// Critical to Low.
		/// </summary>
		public static readonly PropertyDefinition PriorityPropertyDefinition
			= new PropertyDefinitionBuilder
			  {
				  Id = "PiWeb.Config.NotificationPriority",
				  DefaultValue = AlarmService.Priority.Normal.ToString(),
				  Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.NotificationPriority", culture ),
				  Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "NotificationPriority", culture ),
				  Type = PropertyType.Enum,
				  Priority = 0,
				  Options = new[]
							{
								new ValueOptionBuilder
									{
										Value = AlarmService.Priority.Critical.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.PriorityCritical", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "PriorityCritical", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.Priority.High.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.PriorityHigh", culture ),
										Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "PriorityHigh", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.Priority.Normal.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.PriorityNormal", culture ),
										Description =
											culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "PriorityNormal", culture )
									}.ToImmutable(),
								new ValueOptionBuilder
									{
										Value = AlarmService.Priority.Low.ToString(),
										Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.PriorityLow", culture ),
										Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "PriorityLow", culture )
									}.ToImmutable()
							}.ToImmutableList()
			  }.ToImmutable();

		/// <summary>
		/// Inserts the arguments verbatim into a fixed template. For example, ("A", "!=", "B")
		/// gives properties['A'].value != 'B'; the operator is not checked against any list.
		/// </summary>
		private static string CreateVisibilityExpression( string propertyName, string operation, string expectedValue )
		{
			return $"properties['{propertyName}'].value {operation} '{expectedValue}'";
		}

		/// <summary>
		/// Builds a new instance on every call, each with Id PiWeb.Config.Measurement.Count. Only
		/// minimum and format constraints are set, with no maximum. For example, (5, 1) gives
		/// DefaultValue 5 and minimum "1"; the two arguments are not compared.
		/// </summary>
		public static PropertyDefinition CreateMinNumberOfMeasurementsPropertyDefinition( int defaultValue, int propertyMinimum )
		{
			return new PropertyDefinitionBuilder
				   {
					   Id = "PiWeb.Config.Measurement.Count",
					   DefaultValue = defaultValue,
					   Name = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "Prop.MinNumberOfMeasurements", culture ),
					   Description = culture => ResourceHelper.Get( typeof( CommonPropertyDefinitions ), "MinNumberOfMeasurements", culture ),
					   Type = PropertyType.Integer,
					   Priority = 8,
					   CategoryId = "PiWeb.ConfigCategory.Specific",
					   AdditionalConstraints = ImmutableDictionary<string, string>.Empty
																				  .Add( "minimum", propertyMinimum.ToString() )
																				  .Add( "format", "0" )
				   }.ToImmutable();
		}
	}
}
