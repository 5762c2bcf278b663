/*
 * Animates the car's interior lighting as if the car were passing street lights, and prepares
 * passenger character sprites to receive that light. UpdatePassingLights advances a phase by frame
 * time scaled by the car's speed ratio. Update turns that phase into left and right light amounts
 * between 0 and 1 and pushes them to the directional light, the god-ray renderers, the car
 * interior material and two shared passenger material copies. UpdateCharacter assigns those copies
 * to a character's sprites and sets per-sprite rim distances read from bone names, so each frame's
 * Update reaches every prepared character through the shared copies.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class CarLightsController : MonoBehaviour {
    /// <summary>
    /// Phase in radians of the passing-light cycle. It only grows, and Update feeds it to cosine,
    /// so one full light pass takes 2π of phase.
    /// </summary>
    private float _passing_light;

    private bool initialized;

    public Material PassengerMaterial;
    public Material PassengerLitMaterial;

    /// <summary>
    /// Created once, on the first UpdateCharacter call, and shared by every prepared sprite; Update
    /// animates these copies rather than the assigned asset materials.
    /// </summary>
    private Material passengerMaterialCopy;
    private Material passengerLitMaterialCopy;

    public Transform[] PassengersAnchors;

    public Light DirectionLight;
    public MeshRenderer GodRayLeft;
    public MeshRenderer GodRayRight;

    public MeshRenderer CarInternals;

    [Range(0f, 1.0f)]
    public float LeftLightAmount;
    [Range(0f, 1.0f)]
    public float RightLightAmount;

    private Quaternion normalLightRotation;
    public Vector3 litLightRotation;

    public float MaxRimDistance = 0.007f;

    public float CharacterShadowStrenghtMin = 0.2f;
    public float CharacterShadowStrenghtMax = 1f;

    void Start() {
        normalLightRotation = DirectionLight.transform.rotation;
    }

    /// <summary>
    /// Only sprites whose material name matches one of the two asset materials are changed. Those
    /// whose parent bone name contains _RIM get the lit copy, and the rest get the plain copy.
    /// </summary>
    public void UpdateCharacter(MM.SkeletalSystem.UnitySkeleton character) {
        List<MM.SkeletalSystem.UnitySkeletonSprite> charSprites = new List<MM.SkeletalSystem.UnitySkeletonSprite>();
        character.GetSkeletonSprites(charSprites);
        character.CastShadows = true;

        if (passengerLitMaterialCopy == null) {
            passengerLitMaterialCopy = new Material(PassengerLitMaterial);
        }

        if (passengerMaterialCopy == null) {
            passengerMaterialCopy = new Material(PassengerMaterial);
        }

        foreach (MM.SkeletalSystem.UnitySkeletonSprite child in charSprites) {
            string childName = child.Bone.Parent.name.ToUpper();

            if (child.sharedMaterial.name == PassengerLitMaterial.name || child.sharedMaterial.name == PassengerMaterial.name) {
                if (childName.Contains("_RIM")) {
                    child.sharedMaterial = passengerLitMaterialCopy;

                    bool leftLitUsed = false;
                    bool rightLitUsed = false;

                    float leftLit = 1f;
                    float rightLit = 1f;

                    // Number tags are read from the upper-cased parent bone name. Example:
                    // "ARM_RIML0.5_" matches only the _RIML pattern, so leftLit becomes 0.5 and
                    // the left distance is 0.5 × MaxRimDistance = 0.0035 with the default; the
                    // right colour is cleared while the right distance keeps the factor 1.
                    Regex leftLitFinder = new Regex(@"_RIMR([0-9]*\.?[0-9]+)_");
                    Regex rightLitFinder = new Regex(@"_RIML([0-9]*\.?[0-9]+)_");
                    Regex bothLitFinder = new Regex(@"_RIM([0-9]*\.?[0-9]+)_");

                    Match match = leftLitFinder.Match(childName);

                    if (match.Success) {
                        // The parse uses the invariant culture, so "0.5" reads the same in any
                        // locale.
                        rightLit = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        rightLitUsed = true;
                    }

                    match = rightLitFinder.Match(childName);

                    if (match.Success) {
                        leftLit = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        leftLitUsed = true;
                    }

                    // A plain _RIM<n>_ tag is checked last, so it overrides both sides. The digit
                    // required right after _RIM keeps it from matching _RIML or _RIMR tags.
                    match = bothLitFinder.Match(childName);

                    if (match.Success) {
                        leftLit = rightLit = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        leftLitUsed = true;
                        rightLitUsed = true;
                    }

                    // Per-sprite values go through the sprite's property block, so all rim sprites
                    // can keep sharing one material copy.
                    if (!rightLitUsed) {
                        child.Block.SetColor("_RLightColor", Color.clear);
                    }

                    if (!leftLitUsed) {
                        child.Block.SetColor("_LLightColor", Color.clear);
                    }

                    child.Block.SetFloat("_RLightDistance", rightLit * MaxRimDistance);
                    child.Block.SetFloat("_LLightDistance", leftLit * MaxRimDistance);
                } else {
                    child.sharedMaterial = passengerMaterialCopy;
                }
            }
        }
    }

    void Update() {
        // A cosine above 0.5 is rescaled to 0–1 and the rest is clamped to 0, so each light is on
        // for a third of the cycle. Example: phase 0 gives left 1 and right Clamp01((cos 2 − 0.5)
        // × 2) = 0; the right peak comes 2 radians of phase before the left one.
        LeftLightAmount = Mathf.Clamp01((Mathf.Cos(_passing_light) - 0.5f) * 2);
        RightLightAmount = Mathf.Clamp01((Mathf.Cos(_passing_light + 2f) - 0.5f) * 2);

        // Only the left amount moves the light: it turns from its Start rotation toward
        // litLightRotation (Euler degrees), and the shadow strength rises from the min to the max.
        DirectionLight.transform.rotation = normalLightRotation * Quaternion.Euler(Vector3.Slerp(Vector3.zero, litLightRotation, LeftLightAmount));
        DirectionLight.shadowStrength = Mathf.Lerp(CharacterShadowStrenghtMin, CharacterShadowStrenghtMax, LeftLightAmount);

        if (CarInternals != null) {
            CarInternals.material.SetFloat("_RimL", LeftLightAmount);
            CarInternals.material.SetFloat("_RimR", RightLightAmount);
        }

        if (GodRayLeft != null) {
            // Strength runs from 0.5 to 1, while visibility already reaches 1 at an amount of 0.5.
            GodRayLeft.material.SetFloat("_Strength", 0.5f + (0.5f * LeftLightAmount));
            GodRayLeft.material.SetFloat("_Visibility", Mathf.Clamp01(2 * LeftLightAmount));
        }

        if (GodRayRight != null) {
            GodRayRight.material.SetFloat("_Strength", 0.5f + (0.5f * RightLightAmount));
            GodRayRight.material.SetFloat("_Visibility", Mathf.Clamp01(2 * RightLightAmount));
        }

        if (passengerMaterialCopy) {
            passengerMaterialCopy.SetFloat("_LInnerFadeIntensity", LeftLightAmount * 0.5f);
            passengerMaterialCopy.SetFloat("_RInnerFadeIntensity", RightLightAmount * 0.5f);
        }

        if (passengerLitMaterialCopy) {
            passengerLitMaterialCopy.SetFloat("_LInnerFadeIntensity", LeftLightAmount * 0.5f);
            passengerLitMaterialCopy.SetFloat("_LLightAmount", LeftLightAmount);
            passengerLitMaterialCopy.SetFloat("_RInnerFadeIntensity", RightLightAmount * 0.5f);
            passengerLitMaterialCopy.SetFloat("_RLightAmount", RightLightAmount);
        }
    }

    public void UpdatePassingLights(float speed_ratio) {
        // A speed ratio of 0 freezes the cycle, so a stopped car keeps its current lighting.
        _passing_light += ELLEDEX.Utils.TimeManager.instance.delta_time * speed_ratio;
    }
}
