/*
 * Billboard that faces the main camera and swaps between a normal and a selected texture.
 */
using UnityEngine;

public class VisualPlaceholder : MonoBehaviour {

    public Texture2D texture;
    public Texture2D textureSelected;

    void Start(){
        Update();
    }

	void Update () {
        Camera cam = Camera.main;
        if(cam == null){
            return;
        }
        transform.LookAt(cam.transform.position);
        transform.localScale = Vector3.one;

        Vector2 originVP = cam.WorldToViewportPoint(transform.position);
        Vector2 cubeVP = cam.WorldToViewportPoint(transform.position + transform.up);
        Vector3 vpDelta = cubeVP - originVP;
        vpDelta.z = 0;
        // One world unit along up is measured in viewport units; e.g. 0.05 gives 0.5 and a scale
        // of 2 over the parent's x scale, so it stays about a tenth of the view.
        float vpCubeSize = vpDelta.magnitude / 0.1f;
        transform.localScale = Vector3.one / (vpCubeSize * transform.parent.lossyScale.x);
	}

    public void Deselect(){
        renderer.material.mainTexture = texture;
    }

    public void Select(){
        renderer.material.mainTexture = textureSelected;
    }
}
