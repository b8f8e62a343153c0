/*
 * Checks that the intro title shows at 0.5 s and the menu by 2.5 s.
 */
using UnityEngine;
using Xunit;

public class SceneTests
{
	[Fact]
	public void IntroLeadsToMenu()
	{
		Harness h = new Harness().Start().Run(0.5f);
		Assert.Contains("texture Title", Host.Show());
		h.Run(2f);
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
		Assert.Contains("\"Baby unit\"", Host.Show());
	}
}
