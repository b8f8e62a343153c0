/*
 * These tests cover the GUI through the Harness: scrolling and dropdowns in the preferences, typed
 * input, dialog dims that swallow taps, and the input z level that blocks touches.
 */
using UnityEngine;
using Xunit;

public class GuiTests
{
	/// <summary>The preferences, scrolled by a drag on a label row until the transmit time shows.</summary>
	public static Harness Preferences(int scroll)
	{
		Harness h = new Harness().ToMenu();
		h.Tap("GUI_UV_PREFERENCES_BUTTON");
		// The drag starts on a label row at y 370 and moves down by the scroll amount in two
		// halves before release. Preferences(0) is a press and release with no motion.
		h.Run(0.1f, "down 0 400 370").Run(0.1f, "move 0 400 " + (370 + scroll / 2)).Run(0.1f, "move 0 400 " + (370 + scroll)).Run(0.1f, "up 0");
		return h;
	}

	[Fact]
	public void DropdownOpensRadiosAndAChoiceIsStoredAndShown()
	{
		Harness h = Preferences(300);
		h.Tap("text \"5 seconds\"");
		Assert.Contains("text \"1 minute\"", Harness.Show());
		h.Tap("text \"30 seconds\"");
		Assert.Equal(2, h.State.GetPreferenceTransmitTime());
		Assert.Contains("text \"30 seconds\"", Harness.Show());
		Assert.DoesNotContain("text \"1 minute\"", Harness.Show());
	}

	[Fact]
	public void TextInputTakesTypedDigitsUntilEnter()
	{
		Harness h = Preferences(0);
		h.Tap("text \"25000\"");
		h.Run(0.1f, "type 26000");
		Assert.Equal(26000, h.State.GetPreferenceServerPort());
		Assert.Contains("text \"26000\"", Harness.Show());
	}

	[Fact]
	public void DimTakesTheTapAndClosesItsDialog()
	{
		Harness h = new Harness().ToMenu();
		h.Tap("GUI_UV_HELP_BUTTON");
		// While help is open, the tap over the client button lands on the dim. It only closes the
		// dialog, and the game stays in the menu.
		h.Tap("GUI_UV_CLIENT_BUTTON");
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
		Assert.DoesNotContain("Start the baby unit", Harness.Show());
	}

	[Fact]
	public void NothingBehindTheZLevelTakesATouch()
	{
		Harness h = new Harness().ToMenu();
		string button = h.At("GUI_UV_PREFERENCES_BUTTON");
		MyGUI gui = h.Game.gameInput.gui;
		// At z level -10 the tap on the preferences button is ignored. After the reset, the same
		// tap opens the preferences.
		gui.SetGameInputZLevel(-10f);
		h.Run(0.1f, "tap " + button);
		Assert.Equal(Game.Mode.Menu, h.Game.mode);
		gui.ResetGameInputZLevel();
		h.Run(0.1f, "tap " + button);
		Assert.Equal(Game.Mode.Preferences, h.Game.mode);
	}
}
