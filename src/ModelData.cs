using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The user's model setup: one entry per placed model, linked back to catalogue model and
/// placeholder ids.
/// </summary>
public class ModelData
{
	[System.Serializable]
	public class Model 
	{
		public int id;						// Model ID
		/// <summary>
		/// Links an entry to another entry's id when it is placed on that model.
		/// </summary>
		public int parentId;				// Model ID of parent if used for modelling
		public string modelId;				// Model type id (e.g. model10)
		public string placeholderId;		// Placeholder ID within model type
		public string textureName;			// Texture name 
		public Vector3 rotation;			// Rotation
		public float scale = 1.0f;			// Scale
	};

	public bool allowEdit = true;			// Allow edit of model data
	public List<Model> models = new List<Model> ();
}
