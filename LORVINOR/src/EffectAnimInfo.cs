/*
 * Holds one tunable delay, effectToHitTime, and has no behavior of its own.
 */
using UnityEngine;

public class EffectAnimInfo : MonoBehaviour {
    public float effectToHitTime = 0.3f;
}
