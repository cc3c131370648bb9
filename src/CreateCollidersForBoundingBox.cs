/*
 * Walls in the box of a sibling AdjustableBoundingBox with six box colliders, one on each face,
 * including top and floor. Awake creates the six child objects once at the local origin, and Start
 * looks up the bounding box. FixedUpdate then places and sizes them from the box size, either on
 * every physics step or once when triggerManualUpdate is ticked. The colliders take their
 * dimensions from localScale, so they are measured in this object's local space.
 */
using UnityEngine;

[RequireComponent(typeof(AdjustableBoundingBox))]
public class CreateCollidersForBoundingBox : MonoBehaviour
{

    [SerializeField]
    private float colliderThickness = 1;

    [Space()]
    [SerializeField]
    private bool enableAutoUpdate = true;
    /// <summary>
    /// Inspector switch for a single update while auto update is off; FixedUpdate clears it after
    /// running, so it acts as a one-shot button.
    /// </summary>
    [SerializeField]
    private bool triggerManualUpdate = false;

    private Transform colliderPositiveX;
    private Transform colliderNegativeX;
    private Transform colliderPositiveY;
    private Transform colliderNegativeY;
    private Transform colliderPositiveZ;
    private Transform colliderNegativeZ;

    private AdjustableBoundingBox boundingBox;

    private void Awake()
    {
        // Clamps before the colliders exist, so a negative value saved in the inspector never
        // reaches the scale calculation.
        LimitColliderThickness();

        CreateColliders();
    }

    private void Start()
    {
        // Fetched in Start, after Awake has built the colliders; UpdateColliders does nothing
        // while this is null.
        boundingBox = GetComponent<AdjustableBoundingBox>();
    }

    private void FixedUpdate()
    {
        if (enableAutoUpdate == true || triggerManualUpdate == true)
        {
            UpdateColliders();
            triggerManualUpdate = false;
        }
    }

    private void OnValidate()
    {
        LimitColliderThickness();
    }

    private void LimitColliderThickness()
    {
        colliderThickness = Mathf.Clamp(colliderThickness, 0, Mathf.Infinity);
    }

    private void CreateColliders()
    {
        // Each new object gets a BoxCollider of default unit size, so the localScale set later
        // becomes the collider's actual size. The local position is reset after parenting because
        // assigning parent keeps the world position.
        GameObject colliderPositiveXGameObject = new GameObject();
        colliderPositiveXGameObject.AddComponent<BoxCollider>();
        colliderPositiveX = colliderPositiveXGameObject.transform;
        colliderPositiveX.name = "BoundsColliderPositiveX";
        colliderPositiveX.parent = transform;
        colliderPositiveX.localPosition = Vector3.zero;

        GameObject colliderNegativeXGameObject = new GameObject();
        colliderNegativeXGameObject.AddComponent<BoxCollider>();
        colliderNegativeX = colliderNegativeXGameObject.transform;
        colliderNegativeX.name = "BoundsColliderNegativeX";
        colliderNegativeX.parent = transform;
        colliderNegativeX.localPosition = Vector3.zero;

        GameObject colliderPositiveYGameObject = new GameObject();
        colliderPositiveYGameObject.AddComponent<BoxCollider>();
        colliderPositiveY = colliderPositiveYGameObject.transform;
        colliderPositiveY.name = "BoundsColliderPositiveY";
        colliderPositiveY.parent = transform;
        colliderPositiveY.localPosition = Vector3.zero;

        GameObject colliderNegativeYGameObject = new GameObject();
        colliderNegativeYGameObject.AddComponent<BoxCollider>();
        colliderNegativeY = colliderNegativeYGameObject.transform;
        colliderNegativeY.name = "BoundsColliderNegativeY";
        colliderNegativeY.parent = transform;
        colliderNegativeY.localPosition = Vector3.zero;

        GameObject colliderPositiveZGameObject = new GameObject();
        colliderPositiveZGameObject.AddComponent<BoxCollider>();
        colliderPositiveZ = colliderPositiveZGameObject.transform;
        colliderPositiveZ.name = "BoundsColliderPositiveZ";
        colliderPositiveZ.parent = transform;
        colliderPositiveZ.localPosition = Vector3.zero;

        GameObject colliderNegativeZGameObject = new GameObject();
        colliderNegativeZGameObject.AddComponent<BoxCollider>();
        colliderNegativeZ = colliderNegativeZGameObject.transform;
        colliderNegativeZ.name = "BoundsColliderNegativeZ";
        colliderNegativeZ.parent = transform;
        colliderNegativeZ.localPosition = Vector3.zero;
    }
    private void UpdateColliders()
    {
        if (boundingBox != null)
        {
            // Only the size is used; the walls are placed relative to this transform, not to the
            // world centre that GetBounds reports.
            Bounds bounds = boundingBox.GetBounds();

            // Adjust colliders
            colliderPositiveX.localPosition = new Vector3((bounds.size.x + colliderThickness) * 0.5f, 0, 0);
            colliderNegativeX.localPosition = new Vector3((bounds.size.x + colliderThickness) * -0.5f, 0, 0);
            // The two cross axes grow by twice the thickness, so neighbouring walls overlap at
            // edges and corners and leave no gaps. A 10 by 4 face with thickness 1 gets a 12 by 6
            // wall.
            colliderPositiveX.localScale = new Vector3(colliderThickness, bounds.size.y + (colliderThickness * 2), bounds.size.z + (colliderThickness * 2));
            colliderNegativeX.localScale = new Vector3(colliderThickness, bounds.size.y + (colliderThickness * 2), bounds.size.z + (colliderThickness * 2));

            colliderPositiveY.localPosition = new Vector3(0, (bounds.size.y + colliderThickness) * 0.5f, 0);
            colliderNegativeY.localPosition = new Vector3(0, (bounds.size.y + colliderThickness) * -0.5f, 0);
            colliderPositiveY.localScale = new Vector3(bounds.size.x + (colliderThickness * 2), colliderThickness, bounds.size.z + (colliderThickness * 2));
            colliderNegativeY.localScale = new Vector3(bounds.size.x + (colliderThickness * 2), colliderThickness, bounds.size.z + (colliderThickness * 2));

            colliderPositiveZ.localPosition = new Vector3(0, 0, (bounds.size.z + colliderThickness) * 0.5f);
            colliderNegativeZ.localPosition = new Vector3(0, 0, (bounds.size.z + colliderThickness) * -0.5f);
            colliderPositiveZ.localScale = new Vector3(bounds.size.x + (colliderThickness * 2), bounds.size.y + (colliderThickness * 2), colliderThickness);
            colliderNegativeZ.localScale = new Vector3(bounds.size.x + (colliderThickness * 2), bounds.size.y + (colliderThickness * 2), colliderThickness);
        }
    }
}
