/*
 * Draws two page assets on the front and back faces of a page mesh. Each face uses its own copy of
 * a base material, so pages can change textures independently. Start builds these materials and
 * must run before any UpdatePage call, which writes into them.
 */
using UnityEngine;

namespace NC.Notebook
{
	[RequireComponent( typeof( Renderer ) )]
	public class NotebookPage : MonoBehaviour
	{
		[SerializeField] private NoteBookPageScript _page_recto_def;
		[SerializeField] private NoteBookPageScript _page_verso_def;

		[SerializeField] private Material _mat;

		private Material _recto_mat;
		private Material _verso_mat;

		private Renderer _mesh_rdr;

		public NoteBookPageScript recto { get { return _page_recto_def; } }
		public NoteBookPageScript verso { get { return _page_verso_def; } }

		void Start ()
		{
			_mesh_rdr = GetComponent<SkinnedMeshRenderer>();

			// The copies keep SetTexture from changing the shared _mat asset.
			_recto_mat = new Material( _mat );
			_verso_mat = new Material( _mat );

			_mesh_rdr = GetComponent<Renderer>();
			if ( _mesh_rdr == null )
			{
				Debug.LogError( "Mesh Renderer can't be null." );
			}

			// Slot order follows the mesh's submeshes: 0 is the back, copied from the renderer's
			// first material, 1 is the recto and 2 is the verso.
			_mesh_rdr.sharedMaterials = new Material[]
			{
				new Material( _mesh_rdr.sharedMaterials[0] ), // back
				_recto_mat,
				_verso_mat
			};

			UpdatePageDef( _page_recto_def, _page_verso_def );
		}
		void Update ()
		{
		}

		public void UpdatePageDef ( NoteBookPageScript new_recto_def, NoteBookPageScript new_verso_def )
		{
			UpdatePageRectoDef( new_recto_def );
			UpdatePageVersoDef( new_verso_def );
		}

		public void UpdatePageVersoDef ( NoteBookPageScript new_verso_def )
		{
			_page_verso_def = new_verso_def;
			// The given asset must be non-null; its texture goes to the _MainTex slot.
			_verso_mat.SetTexture( "_MainTex", _page_verso_def.texture );
		}

		public void UpdatePageRectoDef ( NoteBookPageScript new_recto_def )
		{
			_page_recto_def = new_recto_def;
			_recto_mat.SetTexture( "_MainTex", _page_recto_def.texture );
		}
	}
}
