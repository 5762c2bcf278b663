/*
 * Converts between longitude/latitude, slippy-map tile coordinates and spherical Mercator plane
 * positions, and holds the asset paths for the map tile art. TileToDist chains TileToCoords into
 * CoordsToDist, so a tile position goes straight to a plane position.
 */
using UnityEngine;
using System;

namespace NC.Map {

    public static class MapUtils {

        public static readonly string tiles_directory    = "Assets/Art/Map/Tiles";
        public static readonly string map_tile_asset     = $"{tiles_directory}/map_tiles.asset";

        public static Vector2 WorldToTilePos(float lon, float lat, int zoom) {

            Vector2 pos;

            // With n = 2^zoom (1 << zoom), x maps longitude from [-180, 180] onto [0, n], and y
            // applies the Mercator latitude formula, which grows southward. For example, lon 0,
            // lat 0 and zoom 1 give (1, 1).
            pos.x = (float) ((lon + 180.0) / 360.0 * (1 << zoom));
            pos.y = (float) ((1 - Mathf.Log(Mathf.Tan(lat * Mathf.PI / 180.0f) + 1 / Mathf.Cos(lat * Mathf.PI / 180.0f)) / Mathf.PI) / 2 * (1 << zoom));

            return pos;
        }
        
        public static Vector2 TileToCoords(float tile_x, float tile_y, int zoom) {
            // Inverse of WorldToTilePos: n is the Mercator angle for tile_y, and atan(sinh(n))
            // turns it back into latitude in degrees, so tile (1, 1) at zoom 1 gives (0, 0).
            var n = System.Math.PI - 2.0 * System.Math.PI * tile_y / System.Math.Pow(2.0, zoom);
            Vector2 coords;

            coords.x = (float) (tile_x / System.Math.Pow(2.0, zoom) * 360.0 - 180.0);
            coords.y = (float) (180.0 / System.Math.PI * System.Math.Atan(System.Math.Sinh(n)));

            return coords;
        }

        public static Vector2 TileToCoords(Vector2 tile_pos, int zoom) {

            return TileToCoords(tile_pos.x, tile_pos.y, zoom);
        }

        public static Vector2 CoordsToDist(Vector2 coords) {

            // 0.017453292 is π/180, turning degrees into radians. The y factor is half the x
            // factor, so y equals the x factor times ln(tan(π/4 + φ/2)).
            float x = 6378137.0f * coords.x * 0.017453292f;
            float y = coords.y * 0.017453292f;

            y = 3189068.5f * Mathf.Log((1.0f + Mathf.Sin(y)) / (1.0f - Mathf.Sin(y)));

            return new Vector2(x, y);
        }

        public static Vector2 TileToDist(Vector2 tile_pos, int zoom) {
            Vector2 coords = TileToCoords(tile_pos, zoom);

            return CoordsToDist(coords);
        }
    }

}
