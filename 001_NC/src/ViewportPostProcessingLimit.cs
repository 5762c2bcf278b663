/*
 * Before this camera renders, sets the global shader vector _ViewportPPLimit to (minX, maxX, minY,
 * maxY). A command buffer run after everything on the camera resets the vector to zero, so
 * rendering later in the frame sees no limit. The buffer is added on enable and removed and
 * released on disable.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class ViewportPostProcessingLimit : MonoBehaviour {

  [Range(0, 1)]
  public float minX;
  [Range(0, 1)]
  public float maxX;
  [Range(0, 1)]
  public float minY;
  [Range(0, 1)]
  public float maxY;

  // shader parameter name
  const string ViewportPPLimit = "_ViewportPPLimit";

  CommandBuffer before;
  CommandBuffer after;


  void OnEnable() {
    after = new CommandBuffer();
    after.SetGlobalVector(ViewportPPLimit, new Vector4(0, 0, 0, 0));

    GetComponent<Camera>().AddCommandBuffer(CameraEvent.AfterEverything, after);
  }

  void OnDisable() {
    GetComponent<Camera>().RemoveCommandBuffer(CameraEvent.AfterEverything, after);

    after.Release();
  }

  void OnPreRender() {
    Shader.SetGlobalVector(ViewportPPLimit, new Vector4(minX, maxX, minY, maxY));
  }
}
