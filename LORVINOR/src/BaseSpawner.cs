/*
 * Base for the feed spawners: it picks a prefab by weighted random choice, takes an instance from
 * the shared ObjectPool, places it at the spawner and pushes it out along the spawner's down axis.
 * Subclasses must call Init before the first spawn so the weight total is set. canSpawn is only a
 * flag that subclasses check.
 */
using System;
using UnityEngine;

public class BaseSpawner : MonoBehaviour {

	public FeedSpawn[] spawns;

	public float forceFactor = 1f;
	public int amountPerSpawn = 1;

	public bool canSpawn = false;
	
	protected float totalWeight = 0;

	/// <summary>
	/// Sums the weights once; SpawnFeed scales its random draw by this total, so weights are
	/// relative and need not add up to 1.
	/// </summary>
	protected void Init(){
		totalWeight = 0f;
		for (int i = 0; i < spawns.Length; i++) {
			totalWeight += spawns[i].weight;
		}
	}

	public virtual GameObject SpawnFeed(){
		// Cumulative weight pick: with weights 0.2, 0.5 and 0.3 and rand 0.6, the running total
		// reaches 0.7 at the second entry, which is greater than 0.6, so index 1 is chosen.
		float rand = UnityEngine.Random.value * totalWeight;
		int index = 0;
		float weightTotal = 0f;
		for (int i = 0; i < spawns.Length; i++) {

			weightTotal += spawns[i].weight;
			if(weightTotal > rand){
				break;
			}

			index++;
		}

		GameObject obj = ObjectPool.instance.GetObjectForType (spawns [index].feed.gameObject);
		obj.transform.position = transform.position;
		obj.transform.rotation = transform.localRotation;
		if (obj.rigidbody2D != null) {
			// The impulse points along the spawner's negative up axis, scaled by forceFactor.
			obj.rigidbody2D.AddForce(-transform.up * forceFactor, ForceMode2D.Impulse);
		}
		
		return obj;
	}
	
	[Serializable]
	public class FeedSpawn{

		public FeedObject feed;

		[Range(0, 1)]
		public float weight;
	}
}
