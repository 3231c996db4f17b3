/*
 * Wraps an Android Java class that reads launch intent data; on other platforms the plugin stays
 * null and checkForIntent returns null.
 */
using UnityEngine;
using Prime31;

public class AndroidIntentManager
{
	static AndroidJavaClass _plugin;

	static AndroidIntentManager()
	{
		if( Application.platform != RuntimePlatform.Android )
			return;
		
		_plugin = new AndroidJavaClass( "com.telrodex.IntentHandler" );
	}
	
	public static string checkForIntent()
	{
		if( _plugin == null )
			return null;
		return _plugin.CallStatic<string>( "checkForIntent" );
	}
}
