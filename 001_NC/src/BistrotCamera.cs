/*
 * Renders the outside and rain cameras into one shared render texture and hands it, with the
 * rain-drop texture, to the pub window materials every frame. The texture's width is capped at
 * maxWidth. When the screen size changes, the texture is rebuilt and both cameras and both
 * materials are pointed at the new one. The component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BistrotCamera : MonoBehaviour {

  public Camera OutsideCamera;
  public Camera RainCamera;
  public Camera DropsCamera;
  public RainDropEffect dropEffect;
  public Transform WindowPanel;
  public Material PubWindowMaterial;
  public Material PubWindowLogoMaterial;

  public float maxWidth = 1280f;
  
  /// <summary>
  /// Shared target of OutsideCamera and RainCamera; released and replaced whenever the screen size
  /// changes.
  /// </summary>
  private RenderTexture outsideTemp;

  private float lastScreenWidth = 0;
  private float lastScreenHeight = 0;

  void LateUpdate() {
    int screenWidth = Screen.width;
    int screenHeight = Screen.height;

    if (!outsideTemp || screenWidth != lastScreenWidth || screenHeight != lastScreenHeight) {
      lastScreenWidth = screenWidth;
      lastScreenHeight = screenHeight;

      if (outsideTemp) {
        outsideTemp.Release();
        outsideTemp = null;
      }
      // Keeps the aspect ratio while capping the width; e.g. a 1920x1080 screen gives ratio
      // 1280/1920 and a 1280x720 texture, while narrower screens keep ratio 1.
      float ratio = Mathf.Min(screenWidth, maxWidth) / screenWidth;
      outsideTemp = new RenderTexture(Mathf.RoundToInt(screenWidth * ratio), Mathf.RoundToInt(screenHeight * ratio), 24);
    }
    
    if (OutsideCamera.targetTexture != outsideTemp) {
      OutsideCamera.targetTexture = outsideTemp;
    }

    if (RainCamera.targetTexture != outsideTemp) {
      RainCamera.targetTexture = outsideTemp;
    }

    PubWindowMaterial.SetTexture("_BackTex", outsideTemp);
    PubWindowLogoMaterial.SetTexture("_BackTex", outsideTemp);
    if (dropEffect.Texture != null) {
      RenderTexture dropTexture = dropEffect.Texture;
      PubWindowMaterial.SetTexture("_DropsTex", dropTexture);
      PubWindowMaterial.SetTextureOffset("_DropsTex", dropEffect.GetTextureOffset(WindowPanel));
      PubWindowMaterial.SetTextureScale("_DropsTex", dropEffect.GetTextureScale(WindowPanel.localScale.x, WindowPanel.localScale.y));
    }
  }
}
