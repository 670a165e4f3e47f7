/*
 * Fits the play field to the main camera's height, places the background and sling platform at
 * that scale, and controls which spawners run. Awake computes fieldScale, which Start then applies
 * to each instantiated object, so Awake must run first. StartSpawning first stops every spawner
 * and pools all spawns. It then enables either all spawners or, in tutorial mode, the contiguous
 * block of spawners that belongs to the current tutorial round.
 */
using UnityEngine;
using System.Collections.Generic;
using LORVINOR.Base;
using LORVINOR.Services;

public class SlingGameField : MonoBehaviour 
{
	public GameObject platformPrefab;
	public GameObject slingPos;
	public GameObject backgroundPos;
    public Renderer vertBound;
	public BaseSpawner[] spawners;
    public CameraPoints[] points;
    public GameObject backgroundObject;

    private float fieldScale;

    /// <summary>
    /// Set from the manager's tutorial state and used as an index into tutorialRounds.
    /// </summary>
    private int currentTutorial;            //to differentiate which tutorial is set to true
    public GameObject[] tutorialRounds;
    public int[] spawnerCountsPerRound; //store spawner count of tutorials 1-4, 5-6 will be counted the same as 4 so index range count
    /// <summary>
    /// Start fills this with the number of ReplacementSpawner children under each tutorial round,
    /// in tutorialRounds order.
    /// </summary>
    private List<int> spawnerCountPerRound = new List<int>();
    
	void Awake () 
	{
        // The bounds are captured before rescaling, so b keeps the unscaled extents and center
        // that the offset below scales itself.
        Bounds b = vertBound.bounds;

        Vector3 minPositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 maxPositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));

        float screenHeight = maxPositionWorld.y - minPositionWorld.y;
        // Dividing by 1.1 leaves a margin: with a screen height of 10 world units and a bound
        // height of 5, fieldScale is 10 / 5.5, about 1.82, so the bound fills about 91% of the
        // height.
        fieldScale = screenHeight / (vertBound.bounds.size.y * 1.1f);
        transform.localScale = transform.localScale * fieldScale;

        Vector3 v = transform.position;
        // With the screen bottom at -5, extents 4, center 0, scale 1 and v.y 0, this gives -1,
        // which puts the bound's bottom at -5.
        v.y = ((minPositionWorld.y +  b.extents.y * fieldScale) + (v.y - b.center.y * fieldScale));
        transform.position = v;

	}

    void Start()
    {
        // A test field uses the serialized backgroundObject; otherwise the prefab named by
        // levelData.background is loaded from a bundle with the same string as bundle and asset
        // name, and a failed load only logs and leaves no background.
        if (SlingGameManager.instance.testField != null && backgroundObject != null)
        {
            // FOR TESTING!!!!!!!
            GameObject temp = (GameObject)Instantiate(backgroundObject, backgroundPos.transform.position, transform.localRotation);
            SlingGameManager.instance.resetShader(temp);
            // The instance is scaled before parenting, and assigning transform.parent keeps world
            // scale, so it ends at fieldScale times its prefab size.
            temp.transform.localScale *= fieldScale;
            temp.transform.parent = backgroundPos.transform;

        }
        else if (SlingGameManager.instance.testField == null && backgroundPos != null)
        {
            string bgUri = SlingGameManager.instance.levelData.background;
            GameObject bundleResource = Singleton<BundleManager>.Instance.LoadResourceFromBundle<GameObject>(bgUri, bgUri);
        
            if (bundleResource != null)
            {
                backgroundObject = (GameObject)Instantiate(bundleResource, backgroundPos.transform.position, transform.localRotation);
                SlingGameManager.instance.resetShader(backgroundObject);
                backgroundObject.transform.localScale *= fieldScale;
                backgroundObject.transform.parent = backgroundPos.transform;
            } else
            {
                DLog.Log("Fail to download bg bundle: " + bgUri, DLogColor.MAGENTA);
            }
        }

		if (platformPrefab != null)
        {
            GameObject platform = (GameObject)Instantiate(platformPrefab, slingPos.transform.position, transform.localRotation);
            SlingGameManager.instance.resetShader(platform);
            platform.transform.localScale *= fieldScale;
            platform.transform.parent = slingPos.transform;
        }


        if (tutorialRounds != null && tutorialRounds.Length > 0)
        {
            //check spawner count per tutorial
            foreach (GameObject tutorial in tutorialRounds)
            {
                int countSpawnerPerRound = tutorial.transform.GetComponentsInChildren<ReplacementSpawner>().Length;
                spawnerCountPerRound.Add(countSpawnerPerRound);
            }
        }

	}

	/// <summary>
	/// Calls made between slings apply only in tutorial mode; otherwise they return before anything
	/// changes.
	/// </summary>
	public void StartSpawning( bool _isTriggeredBetweenSling = false)
	{

        if (!SlingGameManager.instance.isTutorialOn && _isTriggeredBetweenSling)
        {
            return;
        }

        //de-activate tutorial rounds
        foreach (GameObject tutorial in tutorialRounds)
        {
            // Every round is hidden so that only the current one is reactivated below.
            tutorial.SetActive(false);
        }

        int start = 0;
        int n = spawners.Length;

        StopSpawning();

        // Spawners are laid out in tutorial order: round k uses the slice after the counts of
        // rounds 0 to k-1, so counts [2,3,1] give round 1 the spawners 2 to 4 (start 2, n 5).
        if (SlingGameManager.instance.isTutorialOn && tutorialRounds != null  && tutorialRounds.Length > 0) 
        {
            currentTutorial = (int)(SlingGameManager.instance.aFIELD_TUTORIAL_STATE );
            
            // currentTutorial must be a valid index into tutorialRounds.
            tutorialRounds [currentTutorial].SetActive(true);
          
            if (currentTutorial < spawnerCountsPerRound.Length)
            {
                n = spawnerCountsPerRound [currentTutorial];
                for (int i = 0; i < currentTutorial; i++)
                {
                    start += spawnerCountsPerRound[i];
                }
                n += start;
            }
            else
            {
                // Rounds past the counted ones reuse the last slice, so with counts [2,3,1], round
                // 4 gets start 5 and n 6.
                n = spawnerCountsPerRound[spawnerCountsPerRound.Length - 1];

                for (int i = 0 ; i < spawnerCountsPerRound.Length - 1; i++)
                {
                    start += spawnerCountsPerRound[i];
                }
                n += start;

            }
        }

        // Outside tutorial mode, start is 0 and n is spawners.Length, so every spawner is enabled.
        for (int i = start; i < n; i++)
        {
            spawners[i].canSpawn = true;

            
            //Spawn initial objects if its tutorial round
            if (tutorialRounds != null)
            {
                // This runs whenever tutorialRounds is assigned, including outside tutorial mode.
                spawners[i].SpawnFeed();
            }
        }
	}

	/// <summary>
	/// Disables every spawner, then returns all active objects to the shared pool.
	/// </summary>
	public void StopSpawning()
	{
		for (int i = 0; i < spawners.Length; i++)
		{
			spawners[i].canSpawn = false;
        }

        DestroySpawns();
    }
   

    public void DestroySpawns()
    {
        ObjectPool.instance.PoolActiveObjects();
    }

    void OnDestroy()
    {
        platformPrefab = null;
        slingPos = null;
        backgroundPos = null;
        vertBound = null;
        spawners = null;
        points = null;
		backgroundObject = null;
    }
}
