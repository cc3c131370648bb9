/*
 * Empty IDraggable marker whose attribute forces a Rigidbody onto its object.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RigidbodyDraggable : MonoBehaviour, IDraggable
{
}
