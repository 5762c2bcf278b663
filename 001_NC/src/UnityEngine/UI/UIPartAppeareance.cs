/*
 * UI mesh effect for an Image. It gives each vertex a second UV normalized to the mesh bounds and
 * drives the shader's _Ratio from appear_ratio. Start gives the image its own material copy, so
 * setting _Ratio affects only this image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class UIPartAppeareance : BaseMeshEffect
    {
        public float appear_ratio = 0f;

        Image _image;

        protected UIPartAppeareance()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
            base.Start();
            _image = GetComponent<Image>();
            _image.material = new Material(_image.material);
        }

        // Update is called once per frame
        private void Update()
        {
            if (Application.isPlaying)
            {
                // appear_ratio is clamped to 0..1 and pushed only in play mode, even though the
                // component also runs in the editor.
                _image.material.SetFloat("_Ratio", Mathf.Clamp(appear_ratio, 0f, 1f));
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
                return;

            int vertex_count = vh.currentVertCount;

            UIVertex vertex = new UIVertex();
            Vector2 min = Vector2.one * -1f;
            Vector2 max = Vector2.one * -1f;
            // -1 marks a corner as unset. The first vertex fills both corners; after that, min
            // moves only to a vertex at or below-left of it and max only to one at or above-right.
            for (int i = 0; i < vertex_count; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);

                // top left. min = bottom left
                if (min.x == -1 || (min.x >= vertex.position.x && min.y >= vertex.position.y))
                    min = vertex.position;

                // bottom right. max = top right
                if (max.x == -1 || (max.x <= vertex.position.x && max.y <= vertex.position.y))
                    max = vertex.position;
            }

            Vector2 boundings = max - min;

            for (int i = 0; i < vertex_count; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);

                // Set normalized UV
                vertex.uv1 = new Vector2(vertex.position.x, vertex.position.y) - min;
                vertex.uv1.x /= boundings.x;
                vertex.uv1.y /= boundings.y;
                vh.SetUIVertex(vertex, i);
            }
        }
    }
}
