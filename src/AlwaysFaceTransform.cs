/*
 * Each frame, rotates this object so its forward axis points at the assigned target, with world up
 * as up.
 */
using UnityEngine;

public class AlwaysFaceTransform : MonoBehaviour {

    [SerializeField] private Transform targetTransform;

    private Transform thisTransform;
    
    private void Awake() {
        thisTransform = transform;
    }

    private void Update() {
        // With no target assigned, the object keeps its last rotation.
        if (targetTransform != null) {
            thisTransform.LookAt(targetTransform, Vector3.up);
        }
    }
}
