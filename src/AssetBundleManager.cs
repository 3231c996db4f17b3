using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the asset bundles loaded so far, one per url with its version, so a bundle is downloaded
/// (or read from the cache) only once.
/// </summary>
public static class AssetBundleManager {

	private class HeldBundle {
		public int version;
		public AssetBundle bundle;
	}

	private static Dictionary<string, HeldBundle> bundles = new Dictionary<string, HeldBundle>();

	public static IEnumerator downloadAssetBundle(string url, int version) {
		if (getAssetBundle(url, version) != null) {
			yield break;
		}
		WWW www = WWW.LoadFromCacheOrDownload(url, version);
		yield return www;
		AssetBundle bundle = www.error == null ? www.assetBundle : null;
		if (bundle == null) {
			Debug.LogError("Failed to load asset bundle " + url + " version " + version + ": " + www.error);
			yield break;
		}
		HeldBundle held;
		if (bundles.TryGetValue(url, out held)) {
			held.bundle.Unload(false);
		}
		held = new HeldBundle();
		held.version = version;
		held.bundle = bundle;
		bundles[url] = held;
	}

	public static AssetBundle getAssetBundle(string url, int version) {
		HeldBundle held;
		if (bundles.TryGetValue(url, out held) && held.version == version) {
			return held.bundle;
		}
		return null;
	}

	public static void UnloadAll(bool unloadAllLoadedObjects) {
		foreach (HeldBundle held in bundles.Values) {
			held.bundle.Unload(unloadAllLoadedObjects);
		}
		bundles.Clear();
	}
}
