/*
 * Editor context-menu command that erases every saved PlayerPrefs entry.
 */
using UnityEngine;

public class DeletePlayerPrefs : MonoBehaviour {

	[ContextMenu("Execute")]
	public void execute() {
		PlayerPrefs.DeleteAll();
	}
}
