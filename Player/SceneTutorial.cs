// The start's scene, first-run tutorial part.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// The server is handed over twice, as serverController and as couroutineHost, and
		/// OnClickSkip answers both the skip button and the dialog made here.
		/// </summary>
		void BuildTutorial()
		{
			GameObject go = Obj(uiRoot, "Tutorial");
			TutorialScreen t = go.AddComponent<TutorialScreen>();
			t.serverController = server;
			t.tutorialImages = new Texture2D[] { Blank("tutorial1"), Blank("tutorial2"), Blank("tutorial3") };
			t.image = Tex(go, "Image");
			t.buttonSkip = Button(go, "ButtonSkip", t, "OnClickSkip");
			Button(go, "ButtonNext", t, "OnClickNext");
			t.couroutineHost = server;
			MakeDialog(go, 60, t, "OnClickSkip");
			gui.tutorial = t;
		}
	}
}
