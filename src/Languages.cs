/*
 * Holds the dialog texts as a table of rows, one per language key, and returns one text for a key
 * and a dialog id. Initialize stores the key; until it runs the key is 0, so lookups read the
 * first row.
 */
using UnityEngine;

/// <summary>
/// The dialog texts of each language; key 0 is English, the only one.
/// </summary>
public class Languages : MonoBehaviour
{
	private int language;

	/// <summary>
	/// A dialog id is a position within a row, so inserting, removing or reordering a string shifts
	/// every later id; Menu, for example, reads id 5 for the baby unit label and id 36 for the
	/// trial header. Any further row must keep the same order and count.
	/// </summary>
	private static string[][] DIALOGS = new string[][] {
		new string[] {
			"Help",
			"The level meter shows what the baby unit hears. Sound louder than the sensitivity knob is sent to the parent units.",
			"The battery lamps show the charge of this device and of the baby unit.",
			"The connection lamp is green while the units are connected and yellow while they search.",
			"The volume knob sets how loud the parent unit plays. Hold Talk to baby to speak to the baby.",
			"Baby unit",
			"Parent unit",
			"Preferences",
			"Help",
			"Rate it",
			"Upgrade",
			"Start the baby unit on the device that stays with the baby.",
			"Start a parent unit on each device that listens; it finds the baby unit by itself.",
			"Both devices must be on the same local network.",
			"Rate this app in the store.",
			"Choose the microphone, the camera, the network ports, how long sound is sent after a noise, the images per second, the start and stop sound, the screen saver and the mirrored camera.",
			"Preferences",
			"Microphone",
			"Camera",
			"Server port",
			"Broadcast port",
			"Transmit time",
			"Images per second",
			"1 image per second",
			"2 images per second",
			"4 images per second",
			"5 seconds",
			"15 seconds",
			"30 seconds",
			"1 minute",
			"The broadcast port must differ from the server port.",
			"The server port must differ from the broadcast port.",
			"Warning",
			"Connecting",
			"Searching for the baby unit on the local network...",
			"The battery of the baby unit is low.",
			"Trial over",
			"Version",
			"Trial",
			"This trial baby unit stops after 10 minutes. Upgrade to monitor without a limit.",
			"The 10-minute trial is over. Upgrade to monitor without a limit.",
			"The trial of the baby unit is over. The baby unit has stopped.",
			"Upgrade",
			"Start and stop sound",
			"On",
			"Off",
			"The other unit runs an older version of this app. Please update it.",
			"This unit runs an older version than the other unit. Please update this app.",
			"Please check your network.",
			"No local network. Connect both devices to the same local network.",
			"Hold the button while you talk to the baby.",
			"%",
			"Camera mirrored",
			"Screen saver",
			"Never",
			"Off",
			"This device has no camera, or video is off.",
			"The baby unit has no camera.",
			"Video is off. Tap to see the baby.",
			"Always",
			"Hold the picture for ",
			"Tap the cross to go on.",
			"3 seconds to see another app of ours in the store."
		}
	};

	/// <summary>
	/// The key is stored without a check; a key with no row only fails later, when GetDialog
	/// indexes the table.
	/// </summary>
	public void Initialize(int key)
	{
		language = key;
	}

	public int GetLanguage()
	{
		return language;
	}

	public string GetDialog(int id)
	{
		// Indexes the row first, then the text; a key or id outside the table throws an index
		// exception instead of returning a default text.
		return DIALOGS[language][id];
	}
}
