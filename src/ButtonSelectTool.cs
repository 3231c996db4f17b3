using UnityEngine;

public class ButtonSelectTool : MonoBehaviour
{
    public GUIController guiController;
    public ModelEditor modelEditor;
    public ModelEditor.Tool tool;

    private void OnPress(bool isPressed)
    {
        if (!enabled) {
            // We do not disable the whole collider here because NGUI can not
            // detect release after this. We should ignore changing tools and jumping
            // to the pressing point in this case.
            return;
        }
	// Pressing picks this tool; releasing always goes back to camera rotation.
	guiController.SelectTool(isPressed ? tool : ModelEditor.Tool.CameraRotate);
	modelEditor.OnPress(isPressed);
    }

    private void OnDrag(Vector2 delta)
    {
        if (!enabled) {
            return;
        }
        modelEditor.OnDrag(delta);
    }
}
