/*
 * Enums naming how a condition compares its values. Members count from 0 in declaration order, so
 * Contains is 6 in ComparisonOperation but 7 in StringComparisonOperation.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations
{
	public enum ComparisonOperation
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterThanEqual,
		LessThan,
		LessThanEqual,
		Contains
	}

	public enum StringComparisonOperation
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterThanEqual,
		LessThan,
		LessThanEqual,
		Wildcard,
		Contains
	}

	public enum EqualityOperation
	{
		Equal,
		NotEqual,
		Contains
	}

	public enum AnyEqualityOperation
	{
		Equal,
		ContainedAny,
		ContainedAll
	}
}
