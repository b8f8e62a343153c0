/*
 * Drives the app through a Harness to check the intro promo's hold-to-open link, the ten-minute
 * limit on a trial baby unit, and the screen saver fading in and waking. Each test builds its own
 * Harness. Run advances time, optionally with one scripted command such as down, up, skip or tap.
 * The checks read the scene dump from Harness.Show, the captured output and the game's mode.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class IntroTests
{
	[Fact]
	public void PromoOpensItsLinkOnceAfterAThreeSecondHold()
	{
		Harness h = new Harness(new Dictionary<string, string> { { "MONITOR_PLATFORM", "Android" } });
		// The prefs file starts the counter at 4, and the last check expects 5, so this one
		// startup adds exactly one.
		File.WriteAllText(h.prefs, "startupCounter=4\n");
		h.Start().Run(0.1f);
		Assert.Contains("text \"Hold the picture", Harness.Show());
		string promo = h.At("texture Promo 0");
		// A two-second hold is under the threshold, so no OpenURL line may appear yet.
		h.Run(2f, "down 0 " + promo).Run(0.1f, "up 0");
		Assert.DoesNotContain("OpenURL", h.output.ToString());
		h.Run(4f, "down 0 " + promo).Run(0.1f, "up 0");
		// Exactly one match shows that the four-second hold opened the link once, not again while
		// the finger stayed down.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(h.output.ToString(), "OpenURL: market://"));
		Assert.Equal(5, PlayerPrefs.GetInt("startupCounter"));
	}

	[Fact]
	public void TrialEndsTheBabyUnitAfterTenMinutes()
	{
		Harness h = new Harness().ToMenu();
		h.Tap("GUI_UV_SERVER_BUTTON");
		Assert.Contains("This trial baby unit stops after 10 minutes", Harness.Show());
		// Skip 590 and the 1 s run come to about 591 s, still Monitor. The next skip of 10 passes
		// 600 s and drops back to Menu.
		h.Run(1f, "skip 590");
		Assert.Equal(Game.Mode.Monitor, h.Game.mode);
		h.Run(0.1f, "skip 10");
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
		Assert.Contains("The 10-minute trial is over", Harness.Show());

		// The trial dialog was still open when the baby unit stopped; the next start shows its own.
		h.TapDim().Tap("GUI_UV_CLIENT_BUTTON");
		Assert.Contains("Searching for the baby unit", Harness.Show());
	}

	[Fact]
	public void ScreenSaverDimsInAfterItsTimeAndATapWakesIt()
	{
		Harness h = new Harness().ToMenu();
		h.Game.SwitchToProductAcquired(0);
		h.Tap("GUI_UV_SERVER_BUTTON");
		h.Run(4f);
		Assert.DoesNotContain("GUI_UV_BLACK", Harness.Show());
		h.Run(3.5f);
		// The first line naming GUI_UV_BLACK must carry a fractional alpha at 7.5 s, so the
		// overlay is fading in rather than fully on.
		Assert.Contains("alpha 0.", Harness.Show().Split('\n')[System.Array.FindIndex(Harness.Show().Split('\n'), l => l.Contains("GUI_UV_BLACK"))]);
		h.Run(10f);
		Assert.Contains("GUI_UV_BLACK", Harness.Show());
		h.Run(0.1f, "tap 400 300");
		Assert.DoesNotContain("GUI_UV_BLACK", Harness.Show());
	}
}
