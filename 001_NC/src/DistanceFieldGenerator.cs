/*
 * Reads a scalar value at a point from the alpha channel of sprite textures. Every SampleValue
 * overload ends in the one taking a world position and a renderer list: map positions are set on
 * the XZ plane, and the serialized list is used when none is given. GetSpriteRenderers picks out
 * the renderers overlapping a box, giving callers a shorter list to sample against.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class DistanceFieldGenerator : MonoBehaviour
{
    [SerializeField]
    Bounds _boundaries;
    [SerializeField, Header("Output")]
    List<SpriteRenderer> srs = new List<SpriteRenderer>();

    public Bounds boundaries { get { return _boundaries; } }

	void Start()
	{
    }

    public float SampleValue(Vector2 mapPos)
    {
        return SampleValue(mapPos, srs);
    }

    public float SampleValue(Vector3 worldPos)
    {
        return SampleValue(worldPos, srs);
    }

    public float SampleValue(Vector2 mapPos, List<SpriteRenderer> spriteRenderers)
    {
        Vector3 worldPos = new Vector3(mapPos.x, 0, mapPos.y);
        return SampleValue(worldPos, spriteRenderers);
    }

    /// <summary>
    /// The first renderer whose sprite bounds hold the point, measured in that renderer's local
    /// space, decides the result; 0 is returned when none does.
    /// </summary>
    public float SampleValue(Vector3 worldPos, List<SpriteRenderer> spriteRenderers)
    {
        for (int i = 0; i < spriteRenderers.Count; i++)
        {
            SpriteRenderer sr = spriteRenderers[i];
            Bounds bounds = sr.sprite.bounds;
            Vector3 localWorldPos = sr.transform.InverseTransformPoint(worldPos);

            if (!bounds.Contains(localWorldPos))
                continue;
            
            Sprite sprite = sr.sprite;
            Rect textureRect = sprite.textureRect;
            Vector2 texelSize = sprite.texture.texelSize;
            // Pixel rect times texel size gives UVs: rect (64,0,64,64) on a 256x128 texture spans
            // u 0.25 to 0.5, so a point halfway across the sprite in x samples u 0.375.
            Rect uvRect = new Rect(textureRect.xMin * texelSize.x, textureRect.yMin * texelSize.y, textureRect.width * texelSize.x, textureRect.height * texelSize.y);

            float u = Mathf.Lerp(uvRect.xMin, uvRect.xMax, Mathf.InverseLerp(bounds.min.x, bounds.max.x, localWorldPos.x));
            float v = Mathf.Lerp(uvRect.yMin, uvRect.yMax, Mathf.InverseLerp(bounds.min.y, bounds.max.y, localWorldPos.y));
            return sprite.texture.GetPixelBilinear(u, v).a;
        }

        return 0;
    }

    /// <summary>
    /// Appends to spriteRenderers without clearing it first.
    /// </summary>
    public void GetSpriteRenderers(Bounds bounds, List<SpriteRenderer> spriteRenderers)
    {
        foreach(SpriteRenderer sr in srs)
        {
            if (!bounds.Intersects(sr.bounds))
                continue;

            spriteRenderers.Add(sr);
        }
    }
}
