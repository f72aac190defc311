using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void MenuStartsAndOpensThePlayPopup()
	{
		Start();
		string screen = Do("press PlayButton");
		Assert.Contains("--- Menu ---", screen);
		Assert.Contains("<PlayOfflineButton>", screen);
		Assert.Contains("<PlayOnlineButton>", screen);
	}
}
