/*
 * A pickup that gets an upward impulse on start, counts down lifeTime, then fades its sprite alpha
 * to zero with an iTween value tween and destroys itself. Tapping it plays an optional sound and
 * destroys it at once. Its value is credited to SlingGameManager in OnDestroy, so the credit
 * happens on either path.
 */
using UnityEngine;

public class DooberScript : MonoBehaviour {
    public int value;
    public AudioClip collectSFX;
    public Vector3 dooberInitForce = new Vector3(0, 5, 0);
    public float lifeTime = 2.2f;
    public float fadeTime = 0.8f;
    private SpriteRenderer renderer;
    // Use this for initialization
    void Start () {
        rigidbody2D.AddForce(dooberInitForce, ForceMode2D.Impulse);
        renderer = gameObject.GetComponent<SpriteRenderer> ();
    }

    void OnDestroy() {
        SlingGameManager.instance.AddDooberCredit (value);
    }

    void DestroyDoober() {
        Destroy (gameObject);
    }

    void OnMouseDown() {
        if (collectSFX != null) {
            SoundManager.StartSound(collectSFX, 0f);
        }
        DestroyDoober ();
    }

    void OnFadeUpdate(float newVal) {
        Color c = renderer.color;
        c.a = newVal;
        renderer.color = c;
    }

    // Update is called once per frame
    void Update () {
        if (lifeTime > 0) {
            lifeTime -= Time.deltaTime;
            // This runs once, because after lifeTime reaches zero the outer check stops further
            // countdown ticks.
            if (lifeTime <= 0) {
                iTween.ValueTo(gameObject, iTween.Hash("from", renderer.color.a, "to", 0f, "easetype", iTween.EaseType.easeInSine, "time", fadeTime, "onupdatetarget", gameObject, "onupdate", "OnFadeUpdate", "oncompletetarget", gameObject, "oncomplete", "DestroyDoober"));
            }
        }
    }
}
