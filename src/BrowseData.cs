/*
 * Groups Model entries into lists keyed by project id. Models are found by a linear scan of one
 * project's list. Entries that IsAddModelSlot reports as add-model slots can be stripped from
 * every list in one pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrowseData {
	
	public Dictionary<string, List<Model>> projects = new Dictionary<string, List<Model>>();

	public class Model 
	{
		
		public string id;
		public int saveVersion;
		public Texture thumb;
		public string statusText;
		public string statusIcon;
		
		public List<KeyValuePair<string, string>> detailedText = new List<KeyValuePair<string, string>>();
		
		public bool allowEdit = true;
		public bool allowPurcase = true;
		public bool allowDelete = true;
		
		public bool IsAddModelSlot() 
		{
			return id == NavigationController.kModelIdNewModel;
		}
	}
	
	/// <summary>
	/// Indexing the dictionary throws if projectId is not a key. Otherwise it returns the first
	/// index whose id matches, or logs and returns -1.
	/// </summary>
	public int GetModelIndex(string projectId, string modelId) 
	{
		List<Model> list = projects[projectId];
		for (int i = 0; i < list.Count; i++) 
		{
			if (list[i].id == modelId) 
			{
				return i;
			}
		}
		Debug.LogError("Model not found by projectId " + projectId + " and modelId " + modelId);
		return -1;
	}

	public void RemoveAddModelSlots() 
	{
		foreach (List<Model> list in projects.Values) 
		{
			for (int i = 0; i < list.Count; i++) 
			{
				if (list[i].IsAddModelSlot())
				{
					list.RemoveAt(i);
					// Step back so the element that shifted into slot i is checked too. With slots
					// at 2 and 3, removing 2 moves the old 3 into 2.
					i--;
				}
			}
		}
	}
}
