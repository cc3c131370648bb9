/*
 * Lays ground slabs beneath the box of a sibling AdjustableBoundingBox. An optional inside prefab
 * covers the box floor, and four copies of an optional outside prefab extend the ground outward on
 * the X and Z sides. Awake instantiates and parents them once, and Start fetches the bounding box.
 * FixedUpdate then places and scales them, either every physics step or once per tick of
 * triggerManualUpdate. A missing prefab simply leaves its slabs out, because each update step
 * checks its transform for null.
 */
using UnityEngine;

[RequireComponent(typeof(AdjustableBoundingBox))]
public class CreateGroundForBoundingBox : MonoBehaviour
{
    [SerializeField]
    private GameObject prefabGroundInside = null;
    [SerializeField]
    private GameObject prefabGroundOutside = null;

    [Space()]
    [SerializeField]
    private float groundThickness = 1;
    /// <summary>
    /// Width of the outer ground strip, measured outward from each box face.
    /// </summary>
    [SerializeField]
    private float groundOutsideRange = 10;

    [Space()]
    [SerializeField]
    private bool enableAutoUpdate = true;
    [SerializeField]
    private bool triggerManualUpdate = false;

    private Transform groundCenter;
    private Transform groundPositiveX;
    private Transform groundNegativeX;
    private Transform groundPositiveZ;
    private Transform groundNegativeZ;

    private AdjustableBoundingBox boundingBox;

    private void Awake()
    {
        CreateGroundObjects();
    }

    private void Start()
    {
        boundingBox = GetComponent<AdjustableBoundingBox>();
    }

    private void FixedUpdate()
    {
        if (enableAutoUpdate == true || triggerManualUpdate == true)
        {
            UpdateGroundObjects();
            triggerManualUpdate = false;
        }
    }

    private void CreateGroundObjects()
    {
        // Spawn the inside ground object
        if(prefabGroundInside != null)
        {
            groundCenter = Instantiate(prefabGroundInside, Vector3.zero, Quaternion.identity).transform;
            // Parenting keeps the world-origin spawn position; UpdateGroundObjects overwrites
            // localPosition before it matters.
            groundCenter.parent = transform;
        }
        // Spawn the outside ground objects
        if(prefabGroundOutside != null)
        {
            groundPositiveX = Instantiate(prefabGroundOutside, Vector3.zero, Quaternion.identity).transform;
            groundNegativeX = Instantiate(prefabGroundOutside, Vector3.zero, Quaternion.identity).transform;
            groundPositiveZ = Instantiate(prefabGroundOutside, Vector3.zero, Quaternion.identity).transform;
            groundNegativeZ = Instantiate(prefabGroundOutside, Vector3.zero, Quaternion.identity).transform;

            groundPositiveX.parent = transform;
            groundNegativeX.parent = transform;
            groundPositiveZ.parent = transform;
            groundNegativeZ.parent = transform;
        }
    }
    private void UpdateGroundObjects()
    {
        Bounds bounds = boundingBox.GetBounds();

        if (groundCenter != null)
        {
            // Lowers the slab by half the box height plus half its own thickness so its top meets
            // the box bottom. Height 4 and thickness 1 give a centre at -2.5, spanning -3 to -2.
            groundCenter.localPosition = new Vector3(0, (bounds.size.y + groundThickness) * -0.5f, 0);
            groundCenter.localScale = new Vector3(bounds.size.x, groundThickness, bounds.size.z);
        }

        if (groundPositiveX != null)
        {
            // With size.x 10 and range 10, this strip is centred at x 10 and spans 5 to 15,
            // starting right at the box face. Its depth matches only the box's z size, leaving the
            // corners to the Z strips.
            groundPositiveX.localPosition = new Vector3((bounds.size.x + groundOutsideRange) * 0.5f, (bounds.size.y + groundThickness) * -0.5f, 0);
            groundPositiveX.localScale = new Vector3(groundOutsideRange, groundThickness, bounds.size.z);
        }

        if (groundNegativeX != null)
        {
            groundNegativeX.localPosition = new Vector3((bounds.size.x + groundOutsideRange) * -0.5f, (bounds.size.y + groundThickness) * -0.5f, 0);
            groundNegativeX.localScale = new Vector3(groundOutsideRange, groundThickness, bounds.size.z);
        }

        if (groundPositiveZ != null)
        {
            groundPositiveZ.localPosition = new Vector3(0, (bounds.size.y + groundThickness) * -0.5f, (bounds.size.z + groundOutsideRange) * 0.5f);
            // Z strips are widened by twice the range on x so they also cover the four corner
            // squares. With size.x 10 and range 10, the strip is 30 wide and spans -15 to 15.
            groundPositiveZ.localScale = new Vector3(bounds.size.x + (groundOutsideRange * 2), groundThickness, groundOutsideRange);
        }

        if (groundNegativeZ != null)
        {
            groundNegativeZ.localPosition = new Vector3(0, (bounds.size.y + groundThickness) * -0.5f, (bounds.size.z + groundOutsideRange) * -0.5f);
            groundNegativeZ.localScale = new Vector3(bounds.size.x + (groundOutsideRange * 2), groundThickness, groundOutsideRange);
        }
    }
}
