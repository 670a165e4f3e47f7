/*
 * Keeps at most one spawned feed alive and replaces it after a delay once it is gone or inactive.
 * nextSpawnTime holds the scheduled time, and 0 means a feed has been spawned and the code is
 * waiting for it to disappear. Spawning only happens once another component sets canSpawn.
 */
using UnityEngine;

public class ReplacementSpawner : BaseSpawner
{

    public float delay = 0f;
    public bool spawnOnStart = true;
    private GameObject go = null;
    private float nextSpawnTime;

    void Start()
    {
        Init();
		canSpawn = false;
        if (spawnOnStart)
        {
            nextSpawnTime = Time.time;
        }
        else
        {
            nextSpawnTime = Time.time + delay;
        }
    }

    /// <summary>
    /// Spawns only when allowed and when no active feed exists, so repeated calls return the same
    /// object.
    /// </summary>
    public override GameObject SpawnFeed()
    {
        if (canSpawn)
        {
            if (go == null || !go.GetActive())
            {
                go = base.SpawnFeed();
                // Switches to the waiting state, so Update schedules the next spawn only after
                // this feed is gone.
                nextSpawnTime = 0;
            }
        }
        return go;
    }

    void Update()
    {
        if (canSpawn && nextSpawnTime != 0 && Time.time > nextSpawnTime)
        {
            go = SpawnFeed();
            nextSpawnTime = 0;
        }
        else if (go == null || !go.GetActive())
        {
            // The feed has vanished: the next spawn is scheduled delay seconds from now.
            if (nextSpawnTime == 0)
            {
                go = null;
                nextSpawnTime = Time.time + delay;
            }
        }
    }

    /// <summary>
    /// Re-enabling resets the schedule in the same way as Start.
    /// </summary>
    void OnEnable()
    {
        if (spawnOnStart)
        {
            nextSpawnTime = Time.time;
        }
        else
        {
            nextSpawnTime = Time.time + delay;
        }
    }
}
