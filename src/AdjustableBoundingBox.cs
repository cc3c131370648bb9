/*
 * Keeps a box size, set in the inspector or by code, centred on this object's position, and draws
 * it as a wireframe gizmo. Other components read the box through GetBounds and
 * LimitPositionToBounds. The size lives both in the serialized size field and in the cached
 * bounds. AdjustProperties clamps each axis of size to zero or more and copies it into bounds, so
 * every path that changes size calls it: Awake, OnValidate, SetSize and SetSizeStaticGround. The
 * cached bounds keep a zero centre and are placed in the world only when read, by adding
 * transform.position.
 */
using UnityEngine;

public class AdjustableBoundingBox : MonoBehaviour
{

    /// <summary>
    /// Plain pair of line endpoints that carries the gizmo's segments from GetBoundsEdges to
    /// DrawGizmo.
    /// </summary>
    private class Edge
    {
        public Vector3 pointA = Vector3.zero;
        public Vector3 pointB = Vector3.zero;

        public Edge(Vector3 pointA, Vector3 pointB)
        {
            this.pointA = pointA;
            this.pointB = pointB;
        }
    }

    [SerializeField]
    private Vector3 size = Vector3.zero;
    [SerializeField]
    private bool drawGizmoWhenNotSelected = false;
    [Space()]
    [SerializeField]
    private Color gizmoColour = Color.white;

    /// <summary>
    /// Local-space box whose centre stays at zero; readers add transform.position, so moving the
    /// object moves the box without touching this field.
    /// </summary>
    private Bounds bounds;

    private void Awake()
    {
        AdjustProperties();
    }

    public Bounds GetBounds()
    {
        // Builds a world-space copy centred on the current position; Bounds is a struct, so
        // changes a caller makes to the result never reach the cached bounds.
        return new Bounds(transform.position, bounds.size);
    }

    public void SetSize(Vector3 newSize)
    {
        size = new Vector3(newSize.x, newSize.y, newSize.z);
        AdjustProperties();
    }

    public void SetSizeStaticGround(Vector3 newSize)
    {
        // Raises the object by half the height change so the bottom face stays put. Growing from
        // height 4 to 10 moves it up 3, and the bottom stays at y - 2 (before: y - 2; after: y + 3
        // - 5). This needs the old size, so it runs before size is overwritten.
        transform.position += Vector3.up * (newSize.y - size.y) * 0.5f;

        size = new Vector3(newSize.x, newSize.y, newSize.z);
        AdjustProperties();
    }

    /// <summary>
    /// The two gizmo callbacks split on drawGizmoWhenNotSelected so only one of them draws. With
    /// the flag off, the box shows only while selected; with it on, OnDrawGizmos draws it whether
    /// or not the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if(drawGizmoWhenNotSelected == false)
        {
            DrawGizmo();
        }
    }
    private void OnDrawGizmos()
    {
        if (drawGizmoWhenNotSelected == true)
        {
            DrawGizmo();
        }
    }
    private void OnValidate()
    {
        AdjustProperties();
    }

    private void AdjustProperties()
    {
        bounds.center = Vector3.zero;
        size = new Vector3(
            Mathf.Clamp(size.x, 0, Mathf.Infinity),
            Mathf.Clamp(size.y, 0, Mathf.Infinity),
            Mathf.Clamp(size.z, 0, Mathf.Infinity));
        bounds.size = size;
    }

    public Vector3 LimitPositionToBounds(Vector3 originalPosition, float boundingBoxSizeChange)
    {
        Vector3 changeEdgeSize = new Vector3(boundingBoxSizeChange, boundingBoxSizeChange, boundingBoxSizeChange);
        // Expands the box by boundingBoxSizeChange on every side. A value of 1 with a size of 10
        // allows coordinates from 6 below to 6 above the position on each axis; a negative value
        // shrinks the box instead.
        Vector3 minEdge = transform.position + bounds.center - (bounds.size * 0.5f) - changeEdgeSize;
        Vector3 maxEdge = transform.position + bounds.center + (bounds.size * 0.5f) + changeEdgeSize;

        return new Vector3(
            Mathf.Clamp(originalPosition.x, minEdge.x, maxEdge.x),
            Mathf.Clamp(originalPosition.y, minEdge.y, maxEdge.y),
            Mathf.Clamp(originalPosition.z, minEdge.z, maxEdge.z));
    }

    private void DrawGizmo()
    {
        Gizmos.color = gizmoColour;

        Edge[] edges = GetBoundsEdges(bounds, transform.position);
        foreach (Edge edge in edges)
        {
            Gizmos.DrawLine(edge.pointA, edge.pointB);
        }
    }

    /// <summary>
    /// Gets all 12 edges of a Box to the corners on the opposite sides.
    /// Each edge is returned as Vector3 Start and Vector3 End wrapped inside an Edge object.
    /// </summary>
    private Edge[] GetBoundsEdges(Bounds bounds, Vector3 position)
    {
        // Corners come from the given position rather than bounds.center, matching how GetBounds
        // places the box.
        Vector3 smallCorner = position - (bounds.size * 0.5f);
        Vector3 bigCorner = position + (bounds.size * 0.5f);

        return new Edge[]
        {
            new Edge(smallCorner, new Vector3(smallCorner.x, smallCorner.y, bigCorner.z)), // Z-Edge from the small corner
            new Edge(smallCorner, new Vector3(smallCorner.x, bigCorner.y, smallCorner.z)), // Y-Edge from the small corner
            new Edge(smallCorner, new Vector3(bigCorner.x, smallCorner.y, smallCorner.z)), // X-Edge from the small corner

            new Edge(bigCorner, new Vector3(bigCorner.x, bigCorner.y, smallCorner.z)), // Z-Edge from the big corner
            new Edge(bigCorner, new Vector3(bigCorner.x, smallCorner.y, bigCorner.z)), // Y-Edge from the big corner
            new Edge(bigCorner, new Vector3(smallCorner.x, bigCorner.y, bigCorner.z)), // X-Edge from the big corner

            new Edge(new Vector3(smallCorner.x, smallCorner.y, bigCorner.z), new Vector3(bigCorner.x, smallCorner.y, bigCorner.z)), // First side, first edge
            new Edge(new Vector3(smallCorner.x, smallCorner.y, bigCorner.z), new Vector3(smallCorner.x, bigCorner.y, bigCorner.z)), // First side, second edge
            new Edge(new Vector3(smallCorner.x, bigCorner.y, smallCorner.z), new Vector3(bigCorner.x, bigCorner.y, smallCorner.z)), // Second side, first edge
            new Edge(new Vector3(smallCorner.x, bigCorner.y, smallCorner.z), new Vector3(smallCorner.x, bigCorner.y, bigCorner.z)), // Second side, second edge
            new Edge(new Vector3(bigCorner.x, smallCorner.y, smallCorner.z), new Vector3(bigCorner.x, bigCorner.y, smallCorner.z)), // Third side, first edge
            new Edge(new Vector3(bigCorner.x, smallCorner.y, smallCorner.z), new Vector3(bigCorner.x, smallCorner.y, bigCorner.z)), // Third side, second edge
        };
    }
}
