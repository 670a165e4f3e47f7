/*
 * Asks every listed spawner for feed each time an object named SlingPetObject collides with this
 * one.
 */
using UnityEngine;

public class SpawnOnCollision : MonoBehaviour
{
	public BaseSpawner[] spawners;

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.gameObject.name == "SlingPetObject")
		{
			foreach (BaseSpawner spawner in spawners) {
				spawner.SpawnFeed();
			}
		}
	}

	void OnDestroy()
	{
		spawners = null;
	}
}
