/*
 * Taps each main menu button and checks the mode or output it leads to, and that Home returns to
 * Menu. A second test checks that the trial-over dialog appears once for each time its flag is
 * raised. TapDim follows entering either monitor mode, where a dialog is open, and comes before
 * Home is tapped.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void EachMenuButtonReachesItsModeAndHomeComesBack()
	{
		Harness h = new Harness().ToMenu();
		h.Tap("GUI_UV_SERVER_BUTTON");
		Assert.Equal(Game.Mode.Monitor, h.Game.mode);
		Assert.Equal(Monitor.Modes.Server, h.Monitor.mode);
		h.TapDim();
		h.Tap("GUI_UV_HOME_BUTTON");
		Assert.Equal(Game.Mode.Menu, h.Game.mode);

		h.Tap("GUI_UV_CLIENT_BUTTON");
		Assert.Equal(Monitor.Modes.Client, h.Monitor.mode);
		Assert.Contains("Searching for the baby unit", Harness.Show());
		h.TapDim();
		h.Tap("GUI_UV_HOME_BUTTON");
		Assert.Equal(Game.Mode.Menu, h.Game.mode);

		h.Tap("GUI_UV_PREFERENCES_BUTTON");
		Assert.Equal(Game.Mode.Preferences, h.Game.mode);
		h.Tap("GUI_UV_HOME_BUTTON");
		Assert.Equal(Game.Mode.Menu, h.Game.mode);

		// Rate-it and help are checked only by the output line and the help text they produce.
		h.Tap("GUI_UV_RATEIT_BUTTON");
		Assert.Contains("Market: the app's page opens", h.output.ToString());
		h.Tap("GUI_UV_HELP_BUTTON");
		Assert.Contains("Start the baby unit", Harness.Show());
	}

	[Fact]
	public void TrialFlagShowsItsDialogOnce()
	{
		Harness h = new Harness().ToMenu();
		// Entering Menu with the flag set shows the dialog and clears the flag. The second
		// SetGameMode, with the flag now false, must not show it again.
		h.Game.showTrialDialog = true;
		h.Game.SetGameMode(Game.Mode.Menu);
		h.Run(0.1f);
		Assert.Contains("The 10-minute trial is over", Harness.Show());
		Assert.False(h.Game.showTrialDialog);
		h.TapDim();
		Assert.DoesNotContain("trial is over", Harness.Show());
		h.Game.SetGameMode(Game.Mode.Menu);
		h.Run(0.1f);
		Assert.DoesNotContain("trial is over", Harness.Show());
	}
}
