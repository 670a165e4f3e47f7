/*
 * Creates a copy of the first object that enters the trigger, placed at the splitter's position
 * with the same velocity and spin.
 */
using UnityEngine;

public class Splitter : MonoBehaviour
{
    /// <summary>
    /// Blocks further copies until a collider leaves the trigger; any exit resets it, not only the
    /// exit of the copied object.
    /// </summary>
    private bool splitting = false;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!splitting)
        {
            Split(other.gameObject);
            splitting = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        splitting = false;
    }

    private void Split(GameObject obj)
    {
        // The copy appears at this splitter's position, not at the original's.
        GameObject clone = Instantiate(obj, this.transform.position, Quaternion.identity) as GameObject;
        clone.rigidbody2D.velocity = obj.rigidbody2D.velocity;
        clone.rigidbody2D.angularVelocity = obj.rigidbody2D.angularVelocity;
    }
}
