/*
 * Camera effect that clears an optional render texture every frame. After the camera renders, it
 * draws a full-screen quad with a material built from the given shader. ExecuteInEditMode makes
 * both steps run in the editor too.
 */
using UnityEngine;
using Prompter;

namespace NC.Effects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class Overlay : MonoBehaviour
    {
        public Shader shader;
        [SerializeField]
        private Material _material;
        [SerializeField]
        private RenderTexture _render_texture;

        void Update()
        {
            if (_render_texture != null)
            {
                // The current target is saved and restored so the clear does not redirect other
                // rendering into this texture.
                RenderTexture active_render_texture = RenderTexture.active;
                RenderTexture.active = _render_texture;
                GL.Clear(true, true, Color.clear);
                RenderTexture.active = active_render_texture;
            }
        }

        void OnPostRender()
        {
            if (shader != null)
            {
                // A material set in the inspector is used as is; one is built from the shader only
                // when none exists. Nothing is drawn without a shader.
                if (_material == null)
                {
                    _material = new Material(shader);
                }

                GL.PushMatrix();
                _material.SetPass(0);
                // Ortho space runs from 0 to 1, so the four corners cover the whole viewport and
                // the texture coordinates match the positions.
                GL.LoadOrtho();
                GL.Begin(GL.QUADS);
                GL.TexCoord3(0.0f, 0.0f, 0.0f); GL.Vertex3(0.0f, 0.0f, 0.0f);
                GL.TexCoord3(0.0f, 1.0f, 0.0f); GL.Vertex3(0.0f, 1.0f, 0.0f);
                GL.TexCoord3(1.0f, 1.0f, 0.0f); GL.Vertex3(1.0f, 1.0f, 0.0f);
                GL.TexCoord3(1.0f, 0.0f, 0.0f); GL.Vertex3(1.0f, 0.0f, 0.0f);
                GL.End();
                GL.PopMatrix();
            }
        }
    }
}
