/*
 * Renders a rain-drop particle system, through a separate camera, into a texture at a fixed pixel
 * height; the width follows the particle shape's Z/Y scale. Update rebuilds the texture on size
 * change, places this object one unit along the drops' right axis and sets the drop camera's
 * orthographic size to half the shape height. The two Get methods map the texture onto a quad
 * given by a transform. The image effect blits through shader pass 0.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class RainDropEffect : PostEffectsBase {

  public RenderTexture Texture {
    get;
    private set;
  }

  public int Height = 512;
  public Shader shader;
  private Material material;
  public Camera rainDropsCamera;
  public ParticleSystem rainDrops;
  private Transform cachedTransfom;
  private Transform dropsTransform;

  private float lastWidth = 0;
  private float lastHeight = 0;

  public override bool CheckResources() {
    CheckSupport(false);
    material = CheckShaderAndCreateMaterial(shader, material);

    if (!isSupported) {
      ReportAutoDisable();
    }
    return isSupported;
  }

  private void OnDisable() {
    if (material) {
      DestroyImmediate(material);
    }
  }

  // Update is called once per frame
  void Update() {
    if (cachedTransfom == null) {
      cachedTransfom = transform;
    }

    if(dropsTransform == null) {
      dropsTransform = rainDrops.transform;
    }

    int height = Height;
    // E.g. shape scale z 4 and y 2 with Height 512 gives a 1024x512 texture.
    int width = Mathf.RoundToInt((rainDrops.shape.scale.z / rainDrops.shape.scale.y) * height);

    if (Texture == null || width != lastWidth || height != lastHeight) {
      lastWidth = width;
      lastHeight = height;

      if(Texture != null) {
        Texture.Release();
        Texture = null;
      }
      Texture = new RenderTexture(width, height, 24);
      // A new texture is cleared to transparent before first use, and the previous active target
      // is restored afterwards.
      RenderTexture prev = RenderTexture.active;
      RenderTexture.active = Texture;
      GL.Clear(true, true, Color.clear);
      RenderTexture.active = prev;
    }

    if(rainDropsCamera.targetTexture != Texture) {
      rainDropsCamera.targetTexture = Texture;
    }


    cachedTransfom.position = dropsTransform.position + dropsTransform.right;

    rainDropsCamera.orthographicSize = rainDrops.shape.scale.y * 0.5f;
  }

  /// <summary>
  /// Quad size over drop-area size per axis; e.g. a 2-wide quad over a 4-wide drop area gives 0.5
  /// horizontally.
  /// </summary>
  public Vector2 GetTextureScale(float x, float y) {
    return new Vector2(x / rainDrops.shape.scale.z, y / rainDrops.shape.scale.y);
  }

  public Vector2 GetTextureOffset(Transform container) {
    Vector3 containerPosition = container.position;
    float containerWidth = container.localScale.x;
    float containerHeight = container.localScale.y;

    // The same corner formula is applied to the quad centre and to the drop area centre, so their
    // difference is the drop area's displacement.
    Vector3 containerTopLeft = containerPosition - 0.5f * (container.up * containerHeight - container.right * containerWidth);

    Vector3 dropsTopLeft = cachedTransfom.position - 0.5f * (container.up * rainDrops.shape.scale.y - container.right * rainDrops.shape.scale.z);

    Vector3 offset = dropsTopLeft - containerTopLeft;
    // Projects the displacement on the quad's right and up axes, divides by the quad size and
    // negates Y to match texture V. It reads cachedTransfom, so Update must have run first.
    Vector2 vecOffset = new Vector2(Vector3.Dot(offset, container.right) / containerWidth, -Vector3.Dot(offset, container.up) / containerHeight);

    Vector2 textureScale = GetTextureScale(containerWidth, containerHeight);

    return new Vector2(vecOffset.x * textureScale.x, vecOffset.y * textureScale.y);
  }

  private void OnRenderImage(RenderTexture source, RenderTexture destination) {
    if (CheckResources() == false) {
      Graphics.Blit(source, destination);
      return;
    }
    Graphics.Blit(source, destination, material, 0);
  }
}
