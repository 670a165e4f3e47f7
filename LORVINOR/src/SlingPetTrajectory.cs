using UnityEngine;
using System.Collections;

/// <summary>
/// Dotted preview of the launch arc. The dots are a fixed pool that is filled from a simulated
/// path.
/// </summary>
public class SlingPetTrajectory : MonoBehaviour
{
	public GameObject[] trajDots;

	public int steps = 2;
	
	public void DisableTrajectory()
	{
		for (int i = 0; i < trajDots.Length; i++)
		{
			trajDots[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// The path is simulated with constant-acceleration steps of fixedDeltaTime. Steps that fall
	/// inside bubbleRadius do not count and produce no dot.
	/// </summary>
	public void UpdateTrajectory(Vector2 startPos, Vector3 initialForce, float bubbleRadius)
	{
		float timeStep = Time.fixedDeltaTime; // 0.02 by default
		
		Vector2 gravityAccel =  Physics.gravity * SlingGameManager.instance.GetActivePet().Heavyness;
		
		Vector2 stepVelocity = startPos; // temp variable to keep track of current position of the pet
		Vector2 currentPoint = startPos;
		Vector2 currentVelocity = initialForce;

		// list of stored trajectory points
		ArrayList trajPoints = new ArrayList();

		// Example: 10 dots with steps 2 gives 20 counted steps. Every 2nd step becomes a dot.
		int trajNum = trajDots.Length * steps;

		for (int i = 1; i <= trajNum; )
		{
			// make sure the trajectory line starts outside bubble
			if (Vector2.Distance(startPos, stepVelocity) > bubbleRadius) 
			{				
				// The path is cut at the first wall or special collider, and a dot is placed at
				// the hit point.
				RaycastHit2D hit = Physics2D.Linecast (currentPoint, stepVelocity, (1 << LayerMask.NameToLayer("FeedLevelCollision")) + (1 << LayerMask.NameToLayer("FeedSpecialCollision")));
				if (hit.collider != null) {
					// make sure the trajectory ends when it hits the wall
					stepVelocity = hit.point;
					
					// add point to the list of trajectory points
					if (i % steps == 0)
					{
						trajPoints.Add(stepVelocity);
					}
					break;
				}
				
				// add point to the list of trajectory points
				if (i % steps == 0)
				{
					trajPoints.Add(stepVelocity);
				}
				
				i++;
			}
			
			// calculate next points
			currentPoint = stepVelocity;
			stepVelocity = stepVelocity + currentVelocity * timeStep + 0.5f * gravityAccel * timeStep * timeStep;
			currentVelocity = currentVelocity + gravityAccel * timeStep;
		}
	
		// scale the traj object
		float decrement = (initialForce.magnitude - currentVelocity.magnitude) / 80f;
		
		for (int k = 0; k < trajDots.Length; k++)
		{
			if (k < trajPoints.Count)
			{
				trajDots[k].SetActive(true);
				trajDots[k].transform.position = (Vector2)trajPoints[k];
				// Example: a force of magnitude 40 gives 40/80 = 0.5, the largest dot. Later dots
				// shrink by a share of the speed lost along the path, and no dot goes below 0.3.
				trajDots[k].transform.localScale = Vector3.one * Mathf.Clamp(initialForce.magnitude / 80f - (decrement*k)/(trajPoints.Count), 0.3f, 0.5f);
			}
			else
			{
				trajDots[k].SetActive(false);
			}
		}
	}
	
	void OnDestroy()
	{
		trajDots = null;
	}
}
