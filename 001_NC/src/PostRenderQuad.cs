/*
 * Draws a full-screen quad after the camera renders. It uses a lazily built material whose blend
 * mode combines the quad with what is already on screen.
 */
using Prompter;
using UnityEngine;

public class PostRenderQuad : MonoBehaviour
{
    Material mat;

    public void OnPostRender()
    {
        if (!mat)
        {
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            mat = new Material(shader);
            mat.hideFlags = HideFlags.HideAndDontSave;
            // With source factor OneMinusDstColor and destination factor Zero, the result is
            // source × (1 − screen), so a white quad inverts the image.
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusDstColor);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            mat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            // No depth writes, a depth test that always passes and culling off let the quad cover
            // the whole view regardless of depth or winding.
            mat.SetInt("_ZWrite", 0);
            mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        }
 
        GL.PushMatrix();
        GL.LoadOrtho();
        mat.SetPass(0);
 
        GL.Begin(GL.QUADS);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(1, 0, 0);
        GL.Vertex3(1, 1, 0);
        GL.Vertex3(0, 1, 0);
        GL.End();
 
        GL.PopMatrix();
    }
}
