/*
 * Holds scene anchor objects for the player and enemy pets and for their effects.
 */
using UnityEngine;

public class BattleAnimObject : MonoBehaviour {

	public GameObject playerPetLocation;
	public GameObject enemyPetLocation;

	public GameObject playerEffectLocation;
	public GameObject enemyEffectLocation;

}
