/*
 * Destroys this GameObject as soon as its particle system reports that it is no longer alive.
 */
using UnityEngine;

 [RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemDestroy : MonoBehaviour {

 	void LateUpdate () 
 	{
 		if(!particleSystem.IsAlive())
 			{
				Destroy(gameObject);
 			}
 	}
}
