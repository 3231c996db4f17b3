/*
 * Holds the configured games and finds a game's array index by project ID, returning the first
 * match, or -1 after logging an error when none matches.
 */
using UnityEngine;

public class Games : MonoBehaviour {
	[System.Serializable]
	public class Game {
		public string name;
		public string projectId;
		public Texture2D icon;
		public Texture2D logo;
		public bool moreGamesBanner;
	}
	
	public Game[] games;

	public int GetGameIndex(string projectId) {
		for (int i = 0; i < games.Length; i++) {
			if (games[i].projectId == projectId) {
				return i;
			}
		}
		Debug.LogError("Project not found by ID: " + projectId);
		return -1;
	}
}
