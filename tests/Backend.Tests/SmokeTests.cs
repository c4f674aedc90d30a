using Xunit;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Runs() => Assert.Equal(0, Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Program.Main(new string[0]));
	}
}
