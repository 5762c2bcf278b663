/*
 * Pooled sprite tile. Use shows a sprite at a local position and scale and marks the tile taken,
 * and Release hides it and frees it. Awake releases it, so every tile starts free.
 */
using UnityEngine;

namespace NC.Map.Visualizer {
    [RequireComponent(typeof(SpriteRenderer))]
    public class MapTile : MonoBehaviour {
        
        public bool  released { get; private set; }
        SpriteRenderer _sprite_rndr;

        void Awake(){
            _sprite_rndr = GetComponent<SpriteRenderer>();
            Release();
        }

        public void Use(Vector2 pos, Sprite spr, float scale = 1f) {
            _sprite_rndr.sprite = spr;
            transform.localPosition = pos;
            transform.localScale = Vector3.one * scale;
            released = false;
            _sprite_rndr.enabled = true;
        }

        public void Release(){
            released = true;
            _sprite_rndr.enabled = false;
            _sprite_rndr.sprite = null;
        }
    }
}
