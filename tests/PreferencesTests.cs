/*
 * Checks that the preference screen refuses two equal ports from either field and ignores
 * non-numeric input. It also checks that a stored list index past its list resets to 0 when the
 * screen opens.
 */
using UnityEngine;
using Xunit;

public class PreferencesTests
{
	[Fact]
	public void APortEqualToTheOtherIsRefusedFromEitherSide()
	{
		Harness h = GuiTests.Preferences(150);
		// Server 25000 and broadcast 25001. Typing 25001 into the server field would make them
		// equal, so the stored value and the field text stay 25000.
		h.Tap("text \"25000\"").Run(0.1f, "type 25001");
		Assert.Equal(25000, h.State.GetPreferenceServerPort());
		Assert.Contains("The server port must differ", Harness.Show());
		Assert.Contains("text \"25000\"", Harness.Show());
		h.TapDim();

		h.Tap("text \"25001\"").Run(0.1f, "type 25000");
		Assert.Equal(25001, h.State.GetPreferenceBroadcastPort());
		Assert.Contains("The broadcast port must differ", Harness.Show());
		h.TapDim();

		// Text that is not a number leaves the stored value and the field text at 25001.
		h.Tap("text \"25001\"").Run(0.1f, "type port");
		Assert.Equal(25001, h.State.GetPreferenceBroadcastPort());
		Assert.Contains("text \"25001\"", Harness.Show());
	}

	[Fact]
	public void AStoredIndexPastItsListFallsBackToTheFirst()
	{
		Harness h = new Harness().ToMenu();
		// Index 7 lies past the screen saver list and falls back to 0. Index 1 fits the sound list
		// and is kept.
		h.State.SetPreferenceScreenSaverTime(7);
		h.State.SetPreferenceStartStopSound(1);
		h.Tap("GUI_UV_PREFERENCES_BUTTON");
		Assert.Equal(0, h.State.GetPreferenceScreenSaverTime());
		Assert.Equal(1, h.State.GetPreferenceStartStopSound());
	}
}
