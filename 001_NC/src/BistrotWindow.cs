/*
 * Sets window, interior and character lighting each frame from how close the car is to the window
 * centre. It also turns a reflection light according to how far the car's direction from the
 * window has swung away from its starting direction. LateUpdate writes the outside scene's edge,
 * in outside-camera viewport coordinates, into the post-processing limit. Awake records the
 * starting offset and rotation that Update compares against.
 */
using UnityEngine;

public class BistrotWindow : MonoBehaviour {

  public Material Window;
  public Material Bistrot;
  public Material Character;
  public Transform Car;
  public Transform CenterWindow;

  public float MaxCarReflexLightRotationOffset = 20.0f;
  public Camera OutsideCamera;
  public Transform OutsideSceneLimit;
  public ViewportPostProcessingLimit CameraLimit;

  public float MaxInternShadowStrength = 0.75f;

  public Light InternLight;
  public Light CarReflexLight;
  public Transform CarReflexLightTransform;

  private Vector3 carReflexLightStartRotation;
  private Vector3 initialDistance;

  void Awake() {
    initialDistance = CenterWindow.position - Car.position;
    carReflexLightStartRotation = CarReflexLightTransform.localRotation.eulerAngles;
  }

  void LateUpdate() {
    CameraLimit.minX = OutsideCamera.WorldToViewportPoint(OutsideSceneLimit.position).x;
  }

  // Update is called once per frame
  void Update () {
    Vector3 delta = (CenterWindow.position - Car.position);
    float distance = delta.magnitude;
    // Falls off with distance and is clamped to 0..1; e.g. distance 1 gives 0.9 and carLighting
    // 0.81, and around distance 8 the scale reaches 0.
    float carScale = Mathf.Clamp01(1.0f - 0.1f * (Mathf.Pow(distance, 1.1f)));
    float carLighting = Mathf.Clamp01(carScale * carScale);

    Window.SetVector("_CarPosition", Car.position);
    Bistrot.SetFloat("_Rim", carLighting);
    Character.SetFloat("_LightAmount", carLighting * 1.5f);

    Quaternion newTransform = CarReflexLightTransform.localRotation;
    // lambert w.r.t the initial position
    float lambert = 0.5f * (1.0f - Vector3.Dot(initialDistance.normalized, delta.normalized));
    newTransform.eulerAngles = carReflexLightStartRotation + Vector3.up * MaxCarReflexLightRotationOffset * lambert * (1.0f - 0.5f * carLighting);
    CarReflexLightTransform.localRotation = newTransform;

    CarReflexLight.intensity = carLighting;
    CarReflexLight.enabled = carLighting > 0.01f;

    InternLight.shadowStrength = MaxInternShadowStrength * (1.0f - carLighting);
  }
}
