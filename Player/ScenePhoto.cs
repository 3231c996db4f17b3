// The start's scene, photo part: the AR photo and selfie mode.
using UnityEngine;
using Vuforia;

namespace Player
{
	public partial class Scene
	{
		void BuildPhoto()
		{
			GameObject go = Obj(null, "PhotoMode");
			photo = go.AddComponent<PhotoController>();
			photo.modelEditor = modelEditor;
			photo.loadingScreen = loading;
			photo.photoRoot = Obj(go, "PhotoRoot", false);
			photo.ARCamera = Obj(go, "ARCamera").AddComponent<QCARBehaviour>();
		}
	}
}
