/*
 * Turns touches on a screen band into feeding input, but only during the FEEDING state. A short
 * tap activates the pet's skill. A drag past a small threshold shows the drag object, moves it to
 * the pointer and pushes it with the capped frame motion. While a drag lasts, Update drains the
 * pet's bounces each frame, and leaving FEEDING cancels the drag. Start sizes and centers the band
 * between the screen bottom and the top UI bounds.
 */
using UnityEngine;

public class FeedingInputHandler : MonoBehaviour {

    public PetFollowObject dragObject;
    public SlingPetObject petObject;
    public float dragDrainFactor = 3f;

    private bool dragging = false;
    private float startTime;
    private Vector3 lastPos;

    void Start() {
        Collider topUI = SlingGameManager.instance.topUIBounds;
        Vector3 bottom = SlingGameManager.instance.uiCamera.ScreenToWorldPoint(new Vector3(0,0,0));
        Vector3 pos = transform.localPosition;
        // This centers the band vertically. For example, a bottom of -5 and a top UI at 3 give y =
        // -1 and a height of 8.
        pos.y = (bottom.y + topUI.gameObject.transform.position.y) / 2;
        transform.localPosition = pos;

        Vector2 size = ((BoxCollider2D) collider2D).size;
        size.y = topUI.gameObject.transform.position.y - bottom.y;
        ((BoxCollider2D)collider2D).size = size;
    }

    void OnMouseDown() {
        if (SlingGameManager.instance.state == SlingGameState.FEEDING) {
            dragging = false;
            dragObject.gameObject.SetActive (false);
            // Positions are measured relative to the camera, so camera movement alone does not
            // count as pointer motion.
            lastPos = Camera.main.ScreenToWorldPoint (Input.mousePosition) - Camera.main.transform.position;
            startTime = Time.time;
        }
    }

    void OnMouseDrag() {
        if (SlingGameManager.instance.state == SlingGameState.FEEDING) {
            Vector3 pos = Camera.main.ScreenToWorldPoint (Input.mousePosition) - Camera.main.transform.position;
            if (!dragging) {
                // Movement under 0.1 units still counts as a possible tap.
                if ((pos - lastPos).magnitude > 0.1f) {
                    dragging = true;
                    dragObject.transform.position = Camera.main.ScreenToWorldPoint (Input.mousePosition);
                    dragObject.gameObject.SetActive (true);
                }
            }
            if (dragging) {
                
                Vector3 pos2 = Camera.main.ScreenToWorldPoint (Input.mousePosition);
                pos2.z = 0;
                dragObject.transform.position = pos2;
                Vector3 forceVector = (pos - lastPos);
                // This caps the frame motion at length 2. For example, (3,4,0), which has length
                // 5, becomes (1.2,1.6,0).
                if (forceVector.magnitude > 2f) {
               
                	forceVector = forceVector.normalized*2;
                }              
				dragObject.SetForce (forceVector*Time.deltaTime);
                lastPos = pos;
            }
        }
    }

    void OnMouseUp() {
        if (SlingGameManager.instance.state == SlingGameState.FEEDING) {
            if (dragging) {
                dragging = false;
                dragObject.gameObject.SetActive (false);
            } else if (Time.time-startTime < 0.2f) {
                petObject.ActivateSkill ();
            }
        }
    }

    void Update() {
        if (SlingGameManager.instance.state == SlingGameState.FEEDING && dragging) {
            petObject.UpdateBounces(-Time.deltaTime * dragDrainFactor, 0);
        } else if (dragging) {
            dragging = false;
            dragObject.gameObject.SetActive (false);
            startTime = 0;
        }
    }
}
