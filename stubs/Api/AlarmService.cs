// Stand-in for the alarm service's client types (API data transfer objects, global namespace AlarmService).
using System;
using System.Collections.Generic;

namespace AlarmService
{
	public enum Priority
	{
		Critical,
		High,
		Normal,
		Low
	}

	public enum NotableValuePolicy
	{
		AgainstRedRange,
		AgainstYellowRange
	}

	public enum ThresholdType
	{
		AbsoluteCount,
		RelativeToMeasured,
		RelativeToAll
	}

	public class AlarmRuleGetViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public string Owner { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}

	public class AlarmRulePostViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}

	public class AlarmRulePutViewModel
	{
		public string Name { get; set; }
		public Guid PartUuid { get; set; }
		public Guid RuleUuid { get; set; }
		public string Status { get; set; }
		public string Language { get; set; }
		public IDictionary<string, PropertyValueViewModel> PropertyConfiguration { get; set; }
	}

	public class AlarmRuleDefinitionGetViewModel
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort RequiredFeatureLevel { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public AlarmRuleDefinitionPropertyGetViewModel[] Properties { get; set; }
		public string Type { get; set; }
		public string BinaryHash { get; set; }
		public PropertyDefinitionCollectionGetViewModel PropertyDefinitionCollection { get; set; }
	}

	public class AlarmRuleDefinitionPropertyGetViewModel
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}

	public class PropertyDefinitionCollectionGetViewModel
	{
		public CategoryGetViewModel[] Categories { get; set; }
		public PropertyDefinitionGetViewModel[] Entries { get; set; }
	}

	public class CategoryGetViewModel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public int Priority { get; set; }
	}

	public class PropertyDefinitionGetViewModel
	{
		public string Id { get; set; }
		public PropertyValueViewModel DefaultValue { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string CategoryId { get; set; }
		public string Type { get; set; }
		public int Priority { get; set; }
		public string VisibilityExpression { get; set; }
		public ValueOptionGetViewModel[] Options { get; set; }
		public Dictionary<string, string> AdditionalContraints { get; set; }
	}

	public class ValueOptionGetViewModel
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Value { get; set; }
	}

	/// <summary>A setting value: <see cref="Type"/> names its kind; a filter's value is a list of conditions.</summary>
	public class PropertyValueViewModel
	{
		public string Type { get; set; }
		public object Value { get; set; }
	}

	public class AttributeFilterConditionViewModel
	{
		public ushort Key { get; set; }
		public global::DataService.Rest.SpecialOperation SpecialOperation { get; set; }
		public Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation Operation { get; set; }
		public string Value { get; set; }
	}
}
