/*
 * Gives the scene one map settings asset through a static instance and converts between game,
 * world and map coordinates. Game and world space differ by one scale factor, the ratio of the two
 * rects' widths, plus the world rect's corner. Map space is world space shifted by origin.
 */
using UnityEngine;

namespace NC.Map
{
    public class MapSettings : MonoBehaviour
    {
        [SerializeField] private MapSettingsScript _settings;

        public MapSettingsScript settings => _settings;
        public static MapSettings instance { get; private set; }

        /// <summary>
        /// A second MapSettings removes only its own component and leaves the first instance in
        /// place.
        /// </summary>
        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;
        }
    }

    [CreateAssetMenu(fileName = "MapSettings", menuName = "Night Call/Map/Map Settings")]
    public class MapSettingsScript : ScriptableObject
    {
        public MapNetwork map_network;
        public SuperLoopData superloop_data;

        public ELLEDEX.Utils.BottomLeftRect top_wrect;
        public ELLEDEX.Utils.BottomLeftRect top_grect;

        public Vector2 origin;

        public Vector2 GameToWorldPosition(Vector2 game_position)
        {
            // Only the x widths set the scale, so both axes scale alike. Example: a 1000-wide
            // world rect, a 250-wide game rect and min (5, 5) map game point (10, 20) to (45, 85).
            float scale_fwg = top_wrect.size.x / top_grect.size.x;

            var world_pos = game_position * scale_fwg + top_wrect.min;

            return world_pos;
        }

        public Vector2 WorldToGamePosition(Vector2 world_position)
        {
            // Undoes GameToWorldPosition: subtracts the world corner, then applies the inverse
            // width ratio.
            float scale_fgw = top_grect.size.x / top_wrect.size.x;

            var temp = world_position - top_wrect.min;

            return temp * scale_fgw;
        }

        public Vector2 WorldToMapPosition(Vector2 world_position)
            => world_position - origin;
        public Vector2 MapToWorldPosition(Vector2 map_position)
            => map_position + origin;


        public Vector2 GameToMapPosition(Vector2 game_position)
            => WorldToMapPosition(GameToWorldPosition(game_position));


        public float WorldToGameSize(float size)
        {
            float scale_fgw = top_grect.size.x / top_wrect.size.x;
            return size * scale_fgw;
        }

        public float GameToWorldSize(float size)
        {
            float scale_fwg = top_wrect.size.x / top_grect.size.x;

            return size * scale_fwg;
        }

        /// <summary>
        /// Vector2 is a value type, so the caller's vector is left unchanged; both components use
        /// the x-based ratio.
        /// </summary>
        public Vector2 WorldToGameSize(Vector2 size)
        {
            size.x = WorldToGameSize(size.x);
            size.y = WorldToGameSize(size.y);
            return size;
        }
    }
}
