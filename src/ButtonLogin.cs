/*
 * Forwards a click to the assigned LoginPanel by calling DoLogin.
 */
using UnityEngine;

public class ButtonLogin : MonoBehaviour {

	public LoginPanel loginPanel;

	public void OnClick(){
		loginPanel.DoLogin ();
	}
}
