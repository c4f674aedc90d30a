// Stand-in for the alarm service's client types (API data transfer objects, global namespace AlarmService).
namespace AlarmService
{
	public enum Priority
	{
		Critical,
		High,
		Medium,
		Low
	}
}
