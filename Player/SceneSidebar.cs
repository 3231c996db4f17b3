// The start's scene, sidebar part: the sliding side menu, its entries and push counters.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// The sidebar copies the references held in gui and nav now, so both must be set before
		/// this runs; one that is still null stays null in the sidebar.
		/// </summary>
		void BuildSidebar()
		{
			// Anchored at the right edge: open at x = 57, closed one sprite width further right, off
			// the screen.
			GameObject anchor = Obj(uiRoot, "SidebarAnchor", new Vector3(367, 0, 0));
			GameObject go = Obj(anchor, "Sidebar", new Vector3(57, 0, 0));
			sidebar = go.AddComponent<Sidebar>();
			go.AddComponent<UISprite>().width = 600;
			sidebar.guiController = gui;
			sidebar.navigationController = nav;
			sidebar.sidebarDialog = MakeDialog(go, 50, sidebar, "OnPressBack", true);
			sidebar.background = Tappable(go, "Background");
			sidebar.background.transform.localPosition = new Vector3(-424, 0, 0);
			// This ButtonShowSidebar on the background has show set to false; the one on the
			// Shared page's button keeps the component's default.
			ButtonShowSidebar hide = sidebar.background.AddComponent<ButtonShowSidebar>();
			hide.sidebar = sidebar;
			hide.show = false;
			// go now names the Menu child, so everything from here up to BuildLogin is built under
			// Menu, not directly under Sidebar.
			go = Obj(go, "Menu", new Vector3(300, 0, 0));
			sidebar.lavelVersion = Label(go, "LabelVersion", string.Empty);
			Button(go, "ButtonBrowse", sidebar, "OpenBrowseScreen");
			Button(go, "ButtonWelcome", sidebar, "OpenWelcomeScreen");
			Tappable(go, "ButtonContacts").AddComponent<ButtonOpenContactsURL>();
			PushNotificationCounter counter = BuildCounter(go, "PushCounter");

			BuildLogin(go);

			GameObject shared = Obj(uiRoot, "Shared");
			gui.pageShared = shared;
			Tappable(shared, "ButtonShowSidebar").AddComponent<ButtonShowSidebar>().sidebar = sidebar;
			PushNotificationCounter screenCounter = BuildCounter(shared, "PushCounter");
			// The menu counter comes first and the Shared page counter second; the array can only
			// be filled once both exist.
			sidebar.pushNotificationCounters = new PushNotificationCounter[] { counter, screenCounter };
			gui.pageSharedLogo = Obj(uiRoot, "SharedLogo");
			Sprite(gui.pageSharedLogo, "Logo", "Logo");
		}

		static PushNotificationCounter BuildCounter(GameObject parent, string name)
		{
			GameObject go = Obj(parent, name, false);
			PushNotificationCounter c = go.AddComponent<PushNotificationCounter>();
			c.label = Label(go, "Count", "0");
			return c;
		}

	}
}
