namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			return 0;
		}
	}
}
