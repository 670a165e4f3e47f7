/*
 * Asks every listed spawner for feed each time an object named SlingPetObject enters this trigger
 * collider.
 */
using UnityEngine;

public class SpawnOnTrigger : MonoBehaviour
{
	public BaseSpawner[] spawners;

	void OnTriggerEnter2D(Collider2D collision)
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
