/*
 * Lets the pet eat the feed it touches. The trigger collider is on only between the manager's
 * feeding-start and feeding-end events. Each feed-layer object entered during FEEDING is fed to
 * the pet, then pooled or destroyed.
 */
using UnityEngine;

public class SlingPetTrigger : MonoBehaviour
{
	public LayerMask feedLayer;
	
	void Awake()
	{
		SlingGameManager.instance.OnFeedingStart += OnFeedingStart;
		SlingGameManager.instance.OnFeedingEnd += OnFeedingEnd;

		// Disable at first
		collider2D.enabled = false;
	}

	void OnDestroy()
	{
		SlingGameManager.instance.OnFeedingStart -= OnFeedingStart;
		SlingGameManager.instance.OnFeedingEnd -= OnFeedingEnd;
	}

	void OnFeedingStart() 
	{
		collider2D.enabled = true;
	}
	
	void OnFeedingEnd() 
	{
		collider2D.enabled = false;
	}
	
	void OnTriggerEnter2D(Collider2D collision)
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING)
		{
			// This is exact equality, so it matches only when the mask holds just that one layer.
			// A mask with several layers matches nothing.
			if (1 << collision.gameObject.layer == feedLayer.value)
			{
				FeedObject feedObj = collision.gameObject.GetComponent<FeedObject>();
				if (feedObj != null)
				{
					SlingGameManager.instance.FeedPet(feedObj);
					feedObj.SpawnEffect();
				}

				if (collision.gameObject.GetComponent<Rigidbody2D>() != null)
				{
					// Deactivate the GameObject instead of destroying Rigidbody2Ds
					ObjectPool.instance.PoolObject(collision.gameObject);
				}
				else
				{
					Destroy(collision.gameObject);
				}
			}
		}
	}
}
