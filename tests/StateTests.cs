/*
 * Checks that preferences persist through the prefs file, and how unpaid and owned products affect
 * the ad, the upgrade button and the trial. It also checks the battery lamp's colour at three
 * levels. Each test builds fresh Harness instances.
 */
using UnityEngine;
using Xunit;

public class StateTests
{
	[Fact]
	public void APreferenceSurvivesANewStateOnTheSamePrefsFile()
	{
		Harness first = new Harness().ToMenu();
		first.State.SetPreferenceScreenSaverTime(3);
		// The second Harness reads the first one's prefs file, so the saved 3 carries over. The
		// unset camera reads -1, and the default ports differ.
		Harness second = new Harness(null, first.prefs).ToMenu();
		Assert.Equal(3, second.State.GetPreferenceScreenSaverTime());
		Assert.Equal(-1, second.State.GetPreferenceCameraDevice());
		Assert.NotEqual(second.State.GetPreferenceServerPort(), second.State.GetPreferenceBroadcastPort());
	}

	[Fact]
	public void BuyingProduct0LeavesItUnowned()
	{
		Harness h = new Harness().ToMenu();
		// Billing reports product 0 unpaid, so the flag stays false and the upgrade button stays
		// on screen.
		h.Tap("GUI_UV_UPGRADE");
		Assert.Contains("Billing: product 0 was not paid", h.output.ToString());
		Assert.False(h.State.jniBridge.isProduct0Acquired);
		Assert.Contains("GUI_UV_UPGRADE", Harness.Show());
	}

	[Fact]
	public void ProductOwnedByTheTestsOwnCallHidesAdPaygateAndTrial()
	{
		Harness h = new Harness().ToMenu();
		// Owning the product hides the ad and the upgrade button, and removes the trial dialog and
		// its stop. After skipping 601 s, past ten minutes, the mode is still Monitor.
		h.Game.SwitchToProductAcquired(0);
		h.Run(0.1f);
		Assert.Contains("Ad: hidden", h.output.ToString());
		Assert.DoesNotContain("GUI_UV_UPGRADE", Harness.Show());
		h.Tap("GUI_UV_SERVER_BUTTON");
		Assert.DoesNotContain("This trial baby unit", Harness.Show());
		h.Run(1f, "skip 601");
		Assert.Equal(Game.Mode.Monitor, h.Game.mode);
	}

	[Fact]
	public void BatteryLampFollowsTheLevel()
	{
		// Levels 0.8, 0.5 and 0.2 map to Green, Yellow and Red. Each case starts a new Harness
		// with its own MONITOR_BATTERY.
		foreach (string[] c in new[] { new[] { "0.8", "Green" }, new[] { "0.5", "Yellow" }, new[] { "0.2", "Red" } })
		{
			Harness h = new Harness(new System.Collections.Generic.Dictionary<string, string> { { "MONITOR_BATTERY", c[0] } }).ToMenu();
			h.Tap("GUI_UV_SERVER_BUTTON");
			Assert.Contains("Lamp Battery Self  rect 748 439 24 24  lamp " + c[1], Harness.Show());
		}
	}
}
