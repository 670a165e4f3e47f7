/*
 * Holds references to a shield's active and break effect objects.
 */
using UnityEngine;

public class ShieldInfoScript : MonoBehaviour {

    public GameObject shieldEffect;
    public GameObject breakEffect;
}
