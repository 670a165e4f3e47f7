/*
 * Each frame, pulls every live particle of this object's particle system toward the target in x
 * and y, leaving z unchanged. Particles are copied out, moved and written back.
 */
using UnityEngine;

public class ParticleMoveToScript : MonoBehaviour {

	public GameObject target;
	public float followX = 1f;
	public float followY = 1f;

	void LateUpdate ()
	{
		ParticleSystem.Particle[] p = new ParticleSystem.Particle[particleSystem.particleCount];
		int l = particleSystem.GetParticles(p);
		
		for (int i=0; i<l; ++i)
		{
			float distanceToTarget = Vector2.Distance(p[i].position, target.transform.position);
			// Within 1 unit the follow factor is used as it is; farther away it is divided by the
			// distance, so at distance 4 with followX 1 the factor is 0.25.
			float modifierX = distanceToTarget < 1.0f ? followX : followX / distanceToTarget;
			float modifierY = distanceToTarget < 1.0f ? followY : followY / distanceToTarget;
			// The interpolation amount is factor times frame time, for example 0.25 times 0.02
			// equals 0.005 of the gap closed in this frame; Lerp caps the amount at 1.
			float posX = Mathf.Lerp(p[i].position.x, target.transform.position.x, modifierX * Time.deltaTime);
			float posY = Mathf.Lerp(p[i].position.y, target.transform.position.y, modifierY * Time.deltaTime);

			p[i].position = new Vector3(posX, posY, p[i].position.z);
		}
		
		particleSystem.SetParticles(p, l);
	}

	void OnDestroy(){
		target = null;
	}
}
