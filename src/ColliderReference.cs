/*
 * Lets a model answer ray hits against mesh colliders kept apart from its rendered meshes. Cache
 * makes one collider object per mesh, stores it in a static table shared by all instances and
 * parents it under one root object. Raycast then tests each visible child mesh against its cached
 * collider in that mesh's local space and returns the nearest hit, or false with -1 when nothing
 * is hit. Cache must have run for every mesh the model shows.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderReference : MonoBehaviour {
	[System.Serializable]
	public class MeshColliderPair {
		public Mesh mesh;
		public MeshCollider meshCollider;
	}
	
	public List<MeshColliderPair> colliders = new List<MeshColliderPair>();
	
	private static Dictionary<Mesh, MeshCollider> colliderInstances = new Dictionary<Mesh, MeshCollider>();
	private static GameObject colliderRoot;
	
	public Vector3 center;
	public float radius;
	public float height;

	public void Cache() {
		if (colliderRoot == null) {
			colliderRoot = new GameObject("ColliderRoot");
		}
		foreach (MeshColliderPair pair in colliders) {
			MeshCollider meshCollider;
			// A mesh already cached by any instance is skipped, so each mesh gets exactly one
			// collider.
			if (colliderInstances.TryGetValue(pair.mesh, out meshCollider)) {
				continue;
			}
			GameObject colliderInstance = Instantiate(pair.meshCollider.gameObject) as GameObject;
			colliderInstance.transform.parent = colliderRoot.transform;
			colliderInstances.Add(pair.mesh, colliderInstance.GetComponent<MeshCollider>());
		}
	}

	public bool Raycast(Ray ray, out float hitDistance) {
		ray.direction.Normalize();
		hitDistance = -1;
		
		foreach (MeshFilter meshFilter in GetComponentsInChildren<MeshFilter>()) {
			if (!meshFilter.renderer.enabled) {
				continue;
			}
			MeshCollider meshCollider; 
			if (!colliderInstances.TryGetValue(meshFilter.sharedMesh, out meshCollider)) {
				Debug.LogError("Failed to find mesh collider for mesh: " + meshFilter.sharedMesh.name);
				continue;
			}
			Matrix4x4 W = meshFilter.transform.worldToLocalMatrix;
			Vector3 o = W.MultiplyPoint3x4(ray.origin);
			Vector3 t = W.MultiplyPoint3x4(ray.origin + ray.direction);
			Ray localRay = new Ray(o, t - o);
			
			float a = Vector3.Distance(t, o);
			RaycastHit hit;
			if (meshCollider.Raycast(localRay, out hit, Mathf.Infinity)) {
				// Dividing by the local length of the direction turns the local hit distance back
				// into a distance along the world ray. With a unit direction and a child scaled by
				// 2, a is 0.5, so a local hit at 1.5 gives 3.
				float distance = hit.distance / a;
				if (hitDistance < 0 || hitDistance > distance) {
					hitDistance = distance;
				}
			}
		}
		
		return hitDistance >= 0;
	}
}
