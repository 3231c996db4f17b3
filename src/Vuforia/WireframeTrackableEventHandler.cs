/*
 * Shows or hides everything under this object as Vuforia reports its trackable as seen or lost. On
 * Start it finds the TrackableBehaviour on the same object and registers itself, so state changes
 * arrive through OnTrackableStateChanged. That method maps DETECTED or TRACKED to the found path
 * and every other status to the lost path. Both paths collect the renderers, colliders and
 * WireframeBehaviour components of all children and switch them on or off together.
 */
using UnityEngine;

namespace Vuforia
{
    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        private TrackableBehaviour mTrackableBehaviour;

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour> ();
            // If the object has no TrackableBehaviour, no handler is registered and these
            // callbacks never run.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler (this);
            }
        }

        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED) {
                OnTrackingFound ();
            } else {
                OnTrackingLost ();
            }
        }

        private void OnTrackingFound()
        {
            // Passing true includes inactive children, so components on objects that are currently
            // inactive are switched as well.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer> (true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider> (true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour> (true);

            // Enable rendering
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = true;
            }

            // Enable colliders
            foreach (Collider component in colliderComponents)
            {
                component.enabled = true;
            }

            // Wireframe components are toggled along with the renderers so both stay in step.
            foreach (WireframeBehaviour component in wireframeComponents)
            {
                component.enabled = true;
            }
            
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }

        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer> (true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider> (true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour> (true);
            
            // Disable rendering
            foreach (Renderer component in rendererComponents)
            {
                component.enabled = false;
            }
            
            // Disable colliders
            foreach (Collider component in colliderComponents)
            {
                component.enabled = false;
            }

            foreach (WireframeBehaviour component in wireframeComponents)
            {
                component.enabled = false;
            }

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }
    }
}
