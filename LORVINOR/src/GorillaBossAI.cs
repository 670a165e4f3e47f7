/*
 * Watches the sling's height each physics step; when it rises through jumpAttackThreshold, a
 * random countdown starts and then fires the animator's "gorilla_jump" trigger, unless the sling
 * drops back below the threshold first.
 */
using UnityEngine;


public class GorillaBossAI : MonoBehaviour {

	public Animator controller;

	private float currentDelay;
	
	private bool isJumping;
	
	private float previousHeight;
	
	public float jumpAttackThreshold = 14f;
	
	public float minJumpDelay = 0.5f;
	
	public float maxJumpDelay = 2f;

	private void Awake()
	{
		isJumping = false;
		previousHeight = 0f;
	}

	private void FixedUpdate()
	{
		if ((SlingGameManager.instance != null))
		{
			float _Height;
			
			//Get slingpet height
			_Height = SlingGameManager.instance.sling.transform.position.y;
			
			// Only an upward crossing starts a countdown: below the threshold last step, above it
			// now.
			if (!isJumping && previousHeight < jumpAttackThreshold && _Height > jumpAttackThreshold)
			{
				isJumping = true;
				// The delay is spread between the two limits; e.g. Random.value 0.5 with defaults
				// gives 0.5 + 1.5 × 0.5 = 1.25 s.
				currentDelay = (minJumpDelay + (maxJumpDelay - minJumpDelay) * Random.value);
			}
			
			if (isJumping)
			{
				//Cancel jump
				if (_Height < jumpAttackThreshold)
				{
					isJumping = false;
					currentDelay = 0f;
				} 
				else 
				{
					currentDelay -= Time.fixedDeltaTime;
					if (currentDelay <= 0f)
					{
						isJumping = false;
						currentDelay = 0f;
						controller.SetTrigger("gorilla_jump");
					}
				}
			}
			
			previousHeight = _Height;
		}
	}
}//End of Class
