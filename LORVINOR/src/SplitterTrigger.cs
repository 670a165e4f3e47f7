/*
 * When a collider on the feedLayer layer enters this trigger, its FeedObject, if any, is fed to
 * the game manager and spawns an effect. The object is then pooled if it has a Rigidbody2D and
 * destroyed otherwise.
 */
using UnityEngine;

public class SplitterTrigger : MonoBehaviour
{
    public LayerMask feedLayer;
    void OnTriggerEnter2D(Collider2D collision)
    {
        // This only matches when feedLayer holds exactly that single layer; a mask with two layers
        // never matches.
        if ((1 << collision.gameObject.layer) == feedLayer.value)
        {            
            FeedObject feed = collision.gameObject.GetComponent<FeedObject>();
            if (feed != null)
            {
                SlingGameManager.instance.FeedPet(feed);
                feed.SpawnEffect();
            }

            if(collision.gameObject.GetComponent<Rigidbody2D>() != null)
            {
                ObjectPool.instance.PoolObject(collision.gameObject);
            }
            else
            {
                GameObject.Destroy(collision.gameObject);
            }
        }
    }
}
