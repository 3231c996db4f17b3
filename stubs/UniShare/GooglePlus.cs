// Stand-in for the UniShare Google+ plugin (GooglePlus): sign-in and the profile come from the
// device's account (UnityEngine.Device.Account); callbacks fire synchronously.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UniShare;

public class GooglePlus
{
	public static GooglePlus instance = new GooglePlus();

	// Host side: the profile picture URL handed out (served by the backend stand-in).
	public static string ProfilePictureUrl = "https://app.prod.example/profile/picture.png";

	// Host side: a fresh instance with no subscribers, as a new start of the app has.
	public static void Reset() { instance = new GooglePlus(); }

	public event Action<ResponseResult> OnCallBack;
	public event Action<PlatformType, bool> OnOauthCallBack;

	public readonly string PEOPLE_ME = "people/me";

	static bool Live(Delegate d)
	{
		UnityEngine.Object o = d.Target as UnityEngine.Object;
		return ReferenceEquals(o, null) || o != null;
	}

	public void Authorize()
	{
		bool ok = UnityEngine.Device.Account.Length > 0;
		UnityEngine.Debug.Log("Google+: authorize " + (ok ? "granted for " + UnityEngine.Device.Account : "refused (no account)"));
		if (OnOauthCallBack != null)
			foreach (Action<PlatformType, bool> a in OnOauthCallBack.GetInvocationList()) if (Live(a)) a(PlatformType.GooglePlus, ok);
	}

	public void GetUserInfo()
	{
		string account = UnityEngine.Device.Account;
		ResponseResult r = new ResponseResult { commandType = PEOPLE_ME };
		if (account.Length == 0)
		{
			r.returnType = ReturnType.Failed;
			r.description = "no signed-in account";
		}
		else
		{
			r.returnType = ReturnType.Success;
			r.description = Profile(account);
		}
		UnityEngine.Debug.Log("Google+: user info " + r.returnType);
		if (OnCallBack != null)
			foreach (Action<ResponseResult> a in OnCallBack.GetInvocationList()) if (Live(a)) a(r);
	}

	// The account's profile: id from a hash of the account, names from its local part
	// ("ann.lee@x" gives Ann Lee).
	static string Profile(string account)
	{
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(account));
		string id = "1" + BitConverter.ToUInt64(hash, 0).ToString("D20");
		int at = account.IndexOf('@');
		string[] parts = (at >= 0 ? account.Substring(0, at) : account).Split(new[] { '.', '_', '-', '+' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < parts.Length; i++) parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
		string given = parts.Length > 0 ? parts[0] : account;
		string family = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : string.Empty;
		Dictionary<string, object> profile = new Dictionary<string, object>
		{
			{ "id", id },
			{ "displayName", (given + " " + family).Trim() },
			{ "emails", new[] { new Dictionary<string, object> { { "value", account } } } },
			{ "image", new Dictionary<string, object> { { "url", ProfilePictureUrl } } },
			{ "name", new Dictionary<string, object> { { "givenName", given }, { "familyName", family } } }
		};
		return JsonSerializer.Serialize(profile);
	}
}
