/*
 * Scrolls a material's texture vertically by adding vAnimationRate per second to its v offset,
 * while u stays fixed at uValue.
 */
using UnityEngine;

public class ScrollUV_Y : MonoBehaviour 
{
	public int materialIndex = 0;
    public float uValue;
	private float vOffset;
	public float vAnimationRate = 1f;
	public string textureName = "_MainTex";

	void LateUpdate() 
	{
        vOffset += vAnimationRate * Time.deltaTime;

        if (renderer.enabled)
        {
            renderer.materials[materialIndex].SetTextureOffset(textureName, new Vector2(uValue, vOffset));
        }
	}
}
