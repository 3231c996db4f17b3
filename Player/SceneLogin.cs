// The start's scene, sign-in part: the login panel in the sidebar, wired to LoginController.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// Builds the panel under the given parent: SignedIn holds the picture, which starts with a
		/// blank default texture, the name label and the logout button. The Google button is beside
		/// it. Assigning loginPanels replaces the array with this single panel.
		/// </summary>
		void BuildLogin(GameObject go)
		{
			GameObject panelGo = Obj(go, "LoginPanel");
			LoginPanel panel = panelGo.AddComponent<LoginPanel>();
			panel.signedInRoot = Obj(panelGo, "SignedIn");
			panel.profilePicture = Tex(panel.signedInRoot, "Picture");
			panel.profilePicture.mainTexture = Blank("DefaultPicture");
			panel.profileName = Label(panel.signedInRoot, "Name", string.Empty);
			Button(panel.signedInRoot, "ButtonLogout", panel, "DoLogout");
			panel.buttonLoginGoogle = Tappable(panelGo, "ButtonLoginGoogle");
			panel.buttonLoginGoogle.AddComponent<ButtonLogin>().loginPanel = panel;
			login.loginPanels = new LoginPanel[] { panel };

		}
	}
}
