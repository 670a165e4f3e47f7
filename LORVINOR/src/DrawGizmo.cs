/*
 * Draws a solid editor gizmo sphere of the set color and radius at this object's position.
 */
using UnityEngine;

public class DrawGizmo : MonoBehaviour {
    public Color color = Color.yellow;
    public float radius = 0.3f;

    void OnDrawGizmos() {
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, radius);
    }
}
