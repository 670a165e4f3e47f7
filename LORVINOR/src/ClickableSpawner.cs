/*
 * Spawns amountPerSpawn weighted feeds per click, then ignores further clicks until the cooldown
 * has passed.
 */
using UnityEngine;

public class ClickableSpawner : BaseSpawner {

	public float cooldown;
	private float nextSpawnTime;

	void Start(){
		Init ();
		nextSpawnTime = Time.time;
	}
	
	void OnMouseDown(){
		// Strict comparison: a click in the same instant as the last spawn is rejected even when
		// cooldown is 0.
		if (nextSpawnTime < Time.time) {
			for (int i = 0; i < amountPerSpawn; i++) {
				SpawnFeed ();
			}

			nextSpawnTime = Time.time + cooldown;
		}
	}
}
