/*
 * Models settings categories as an immutable Category paired with a mutable CategoryBuilder.
 * Callers fill in a builder, and ToImmutable takes a snapshot of its values into a Category;
 * ToBuilder goes the other way when a category needs editing. CommonCategoryDefinitions holds two
 * shared categories built this way as static fields.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings
{
	public class Category
	{
		public string Id { get; }
		public LocalizeDelegate Name { get; }
		public int Priority { get; }

		/// <summary>
		/// Copies the builder's three values when constructed, so later changes to the builder do
		/// not reach this instance.
		/// </summary>
		public Category( CategoryBuilder builder )
		{
			if ( builder == null )
				throw new ArgumentNullException( nameof( builder ) );

			Id       = builder.Id;
			Name     = builder.Name;
			Priority = builder.Priority;
		}


		public CategoryBuilder ToBuilder()
		{
			return new CategoryBuilder
						 {
							 Id       = Id,
							 Name     = Name,
							 Priority = Priority
						 };
		}
	}

	public class CategoryBuilder
	{
		/// <summary>
		/// Because these defaults are non-null and the setters reject null, Id and Name are never
		/// null in a built Category. The default name returns an empty string for any culture.
		/// </summary>
		private LocalizeDelegate _Name = _ => String.Empty;
		private string _Id = "default";

		public string Id
		{
			get => _Id;
			set => _Id = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public LocalizeDelegate Name
		{
			get => _Name;
			set => _Name = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		public int Priority { get; set; } = 0;

		public Category ToImmutable()
		{
			return new Category( this );
		}
	}

	public class CommonCategoryDefinitions
	{
		/// <summary>
		/// These Id strings are repeated as literal CategoryId values in CommonPropertyDefinitions,
		/// so renaming one means changing the others to match.
		/// </summary>
		public static readonly Category SpecificCategoryDefinition = new CategoryBuilder
																		 {
																			 Id = "PiWeb.ConfigCategory.Specific",
																			 Name = culture => ResourceHelper.Get<CommonCategoryDefinitions>( "Specific", culture ),
																			 Priority = 1
																		 }.ToImmutable();

		public static readonly Category FilterCategoryDefinition = new CategoryBuilder
																	   {
																		   Id = "PiWeb.ConfigCategory.Filter",
																		   Name = culture => ResourceHelper.Get<CommonCategoryDefinitions>( "Filter", culture ),
																		   Priority = 2
																	   }.ToImmutable();

		private CommonCategoryDefinitions()
		{
			throw new InvalidOperationException( "This class should never be instantiated." );
		}
	}
}
