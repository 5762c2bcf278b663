/*
 * Passes shader parameters to the material of this sprite. At Start it computes the sprite's
 * rectangle within its texture in 0-1 texture coordinates and sets it as _Rect. SetRatio and
 * SetMaskTexture then drive _Ratio and _AppearTex on the same material.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class PassengerMaskAppearance : MonoBehaviour
{
    SpriteRenderer _sprite_rdr;

    void Awake() {
        _sprite_rdr = GetComponent<SpriteRenderer>();
    }

    void Start() {
        if(_sprite_rdr.sprite != null) {
            Sprite sprite = _sprite_rdr.sprite;
            // Example: a sprite spanning x 256 to 512 in a 1024-wide texture gives 0.25 and 0.5.
            Vector4 textRect = new Vector4(
                                   sprite.textureRect.min.x / sprite.texture.width,
                                   sprite.textureRect.min.y / sprite.texture.height,
                                   sprite.textureRect.max.x / sprite.texture.width,
                                   sprite.textureRect.max.y / sprite.texture.height
                               );
            _sprite_rdr.material.SetVector("_Rect", textRect);
        } else {
            Debug.LogError("Passenger crop face sprite is not valid.");
        }
    }

    public void SetRatio(float ratio) {
        // The null check makes calls made before Awake do nothing.
        if(_sprite_rdr != null) {
            _sprite_rdr.material.SetFloat("_Ratio", ratio);
        }
    }

    public void SetMaskTexture(Texture2D tex2d) {
        if(_sprite_rdr != null) {
            _sprite_rdr.material.SetTexture("_AppearTex", tex2d);
        }
    }
}
