using UnityEngine;
using SimpleJSON;

/// <summary>
/// Button handler that switches the editor to the tool set on this component.
/// </summary>
public class SelectTool : MonoBehaviour {

	#region Unity Methods
	
	public GUIController guiController;
	
	public ModelEditor.Tool tool;
	
	/// <summary>
	/// Raises the button click event.
	/// </summary>
	public void ButtonClick() {
		guiController.SelectTool(tool);
	}
	
	#endregion
	
}
