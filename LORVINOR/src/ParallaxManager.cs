/*
 * Vertical parallax: each listed layer is moved from its recorded start position by the camera's
 * vertical movement times that layer's factor. Awake finds the camera and records its position.
 * Start records each layer's start position. Update then places every layer again each frame, so
 * horizontal camera movement has no effect on the layers.
 */
using System;
using UnityEngine;

public class ParallaxManager : MonoBehaviour
{
    public ParallaxLayer[] backgrounds;
    public Camera levelCamera;
    private Vector3 levelCameraOriginalPos;
    private bool isReady;

    void Awake()
    {
        isReady = false;
        // The start position is recorded whether the camera is found here or assigned.
        if (levelCamera == null)
        {
            GameObject goCamera = GameObject.FindWithTag("MainCamera");
            if (goCamera != null)
            {
                levelCamera = goCamera.camera;
            }
        }
        if (levelCamera != null)
        {
            levelCameraOriginalPos = levelCamera.transform.position;
        }
    }

    void Start()
    {
        foreach (ParallaxLayer layer in backgrounds)
        {
            // The start position is stored in the layer entry, and Update always measures from it,
            // so offsets do not build up over frames.
            layer.StartPos = layer.layer.transform.position;
        }
        isReady = true;
    }

    void Update()
    {
        if (levelCamera != null)
        {
            // Example: if the camera has risen 10 units and yFactor is 0.5, the layer sits 5 units
            // above its start; a yFactor of -1 moves it 10 units down.
            Vector3 diff = levelCamera.transform.position - levelCameraOriginalPos;
            float yDiff = diff.y;
            foreach (ParallaxLayer layer in backgrounds)
            {
                layer.layer.transform.position =
                new Vector3(layer.StartPos.x, layer.StartPos.y + yDiff * layer.yFactor, layer.StartPos.z);
            }
        }
    }

    /// <summary>
    /// Clears the references when this object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        backgrounds = null;
        levelCamera = null;
    }
    /// <summary>
    /// One parallax entry holding the moved object, its factor and its runtime start position; the
    /// start position is private and so is not saved in the scene.
    /// </summary>
    [Serializable]
    public class ParallaxLayer {
        public GameObject layer;

        [Range(-1, 1)]
        public float yFactor = 0f;

        private Vector3 startPos = Vector3.zero;

        public Vector3 StartPos
        {
            get { return this.startPos; }
            set { this.startPos = value; }
        }
    }
}
