/*
 * Scrolls a material's texture horizontally by adding uAnimationRate per second to its u offset,
 * while v stays fixed at vValue.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour 
{
	public int materialIndex = 0;
    public float vValue;
    private float uOffset;
	public float uAnimationRate = 1f;
	public string textureName = "_MainTex";

	void LateUpdate() 
	{
        uOffset += uAnimationRate * Time.deltaTime;

        if (renderer.enabled)
        {
            renderer.materials[materialIndex].SetTextureOffset(textureName, new Vector2(uOffset, vValue));
        }
	}
}
