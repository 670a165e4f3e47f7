/*
 * Once canSpawn is set, spawns amountPerSpawn feeds at repeating intervals of delay plus a random
 * extra of up to delayRandomness seconds.
 */
using UnityEngine;

public class TimedSpawner : BaseSpawner {

	public float delay, delayRandomness;
	
	private float nextSpawnTime;

	void Start(){
		Init ();
		nextSpawnTime = 0;
		canSpawn = false;
		// With a delay of zero or less, nextSpawnTime stays 0 and Update never spawns.
		if (delay > 0) {
			nextSpawnTime = Time.time + delay + UnityEngine.Random.value * delayRandomness;
		}
	}

	void Update () {
		if (canSpawn && nextSpawnTime != 0 && Time.time > nextSpawnTime) {
			for(int i = 0; i < amountPerSpawn; i++){
				SpawnFeed();
			}

			// Example: delay 2 and delayRandomness 1 give a next spawn 2 to 3 seconds from now.
			nextSpawnTime = Time.time + delay + UnityEngine.Random.value * delayRandomness;
		}
	}
}
