/*
 * Variant of the part-appearance mesh effect with the same bounds-normalized uv1 and _Ratio
 * driving. It adds SetColors for the material's _LeftColor and _RightColor. The Image receives its
 * own material copy in Start, so values set here do not reach other images that share the original
 * material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class UIPartAppeareanceChoices : BaseMeshEffect
    {
        public float appear_ratio = 0f;

        Image _image;

        protected UIPartAppeareanceChoices()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
            base.Start();
            _image = GetComponent<Image>();
            // This must run before SetColors, because SetColors writes through _image.
            _image.material = new Material(_image.material);
        }

        // Update is called once per frame
        private void Update()
        {
            if (Application.isPlaying)
            {
                // The ratio is clamped to 0..1 on each play-mode frame; edit mode leaves _Ratio
                // untouched.
                _image.material.SetFloat("_Ratio", Mathf.Clamp(appear_ratio, 0f, 1f));
            }
        }

        public void SetColors(Color left, Color right)
        {
            // The colors go to this image's own material copy and stay there until set again.
            _image.material.SetColor("_LeftColor", left);
            _image.material.SetColor("_RightColor", right);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
                return;

            int vertex_count = vh.currentVertCount;

            UIVertex vertex = new UIVertex();
            Vector2 min = Vector2.one * -1f;
            Vector2 max = Vector2.one * -1f;
            // Both corners start at the -1 marker and the first vertex sets them. After that, min
            // moves only to vertices lower-left of it and max only to vertices upper-right.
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
