/*
 * Stores the zoom levels of the tiled map as an ordered list of ZoomDefinition entries, each with
 * its tiles, grid size and placement data, and steps between them. The first entry is the
 * reference: ref_position, ref_mercator_distance and ref_zoom read it, and fall back to zero or -1
 * when the list is empty. The next and previous lookups clamp at the ends and return the first
 * entry for null or unknown input.
 */
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Utils;

namespace NC.Map {
	[System.Serializable]
	public class ZoomDefinition {
		public int 				zoom;
		public List<Sprite>		tiles;
		public Vector2 			array_size;
		public float 			mercator_distance;

	    public Vector2      	world_top_left_pos;
	    public Vector2      	origin_offset;

	    public BottomLeftRect 	game_rect;
    	public BottomLeftRect 	world_rect;

    	public Vector2      	camera_extent_min;
    	public Vector2      	camera_extent_max;
    	public float        	zoom_factor;

		/// <summary>
		/// Starts with an empty tile list; the placement fields keep their defaults until set.
		/// </summary>
		public ZoomDefinition (int zoom, Vector2 array_size, float mercator_distance) {
			this.zoom = zoom;
			this.array_size = array_size;
			this.mercator_distance = mercator_distance;
			this.tiles = new List<Sprite>();
		}
	}

	public class ZoomLayersProperties : ScriptableObject {

		public List<ZoomDefinition> zooms; 
		public Vector2 world_map_center;
        public Vector2 game_map_center;
		
		public Vector2 ref_position {
			get {
				return zooms == null || zooms.Count == 0 ? Vector2.zero : zooms[0].world_top_left_pos;
			}
		}

		public float ref_mercator_distance {
			get {
				return zooms == null || zooms.Count == 0 ? -1 : zooms[0].mercator_distance;
			}
		}

		public int ref_zoom {
			get {
				return zooms == null || zooms.Count == 0 ? -1 : zooms[0].zoom;
			}
		}

		/// <summary>
		/// Twenty values, each half of the one before.
		/// </summary>
		public float[] mercator_distances = new float[] { 
            156543.03f, 78271.516f, 39135.758f, 19567.879f, 9783.939f, 
            4891.9697f, 2445.9849f, 1222.9924f, 611.4962f, 305.7481f, 
            152.87405f, 76.43703f, 38.218513f, 19.109257f, 9.554629f, 
            4.777314f, 2.388657f, 1.194329f, 0.597164f, 0.29858214f };

        public float[] osm_rect = new float[] { 
            -20037508.0f, -19994080.0f, 20037508.0f, 20037508.0f, 
        };

		public ZoomDefinition GetNextZoomDefinition(ZoomDefinition current_zoom = null){
			if (zooms == null || zooms.Count == 0)
				return null;

			// For null, send the first zoom
			if (current_zoom == null){
				return zooms[0];
			}

			// IndexOf compares ZoomDefinition by reference, since the class does not override
			// Equals, so a copy with equal fields counts as unknown.
			int index = zooms.IndexOf(current_zoom);

			// For unknown zoom, send the first there
			if (index == -1){
				return zooms[0];
			}

			// Last zoom point to itself
			if (index == zooms.Count-1){
				// The last entry returns itself, so repeated calls stop at the end of the list.
				return current_zoom;
			}

			return zooms[index + 1];
		}

		public ZoomDefinition GetPreviousZoomDefinition(ZoomDefinition current_zoom = null){
			if (zooms == null || zooms.Count == 0)
				return null;

			// For null, send the first zoom
			if (current_zoom == null){
				return zooms[0];
			}

			int index = zooms.IndexOf(current_zoom);

			// For unknown or first zoom, send the first there
            if (index == -1 || index == 0){
                return zooms[0];
            }
            
			return zooms[index - 1];
		}

		/// <summary>
		/// Returns the entry's list index, so the first entry, null and unknown input all give 0.
		/// </summary>
		public float GetZoomScaleFactor (ZoomDefinition current_zoom) {

			if (current_zoom == null) {
				return 0;
			}

			int index = zooms.IndexOf (current_zoom);
			if (index == -1) return 0;
			return index;
		}
	}
}
