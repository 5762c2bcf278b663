/*
 * Draws solid bars at the left and right of the camera image when the screen is wider than the
 * target ratio, before or after the camera renders depending on RenderBefore.
 */
using System.Linq;
using UnityEngine;


public class PillarboxCamera : MonoBehaviour
{
    // the color of the pillarbox. Default Color.black
    public Color color = Color.black;

    // set this to true if you want to render pillars some effects that you apply to the image (like motion blur)
    public bool RenderBefore;

    // the target aspect ratio = width / height
    public float targetRatio = 1.7777f;


    Material mat = null;


    public void OnPreRender()
    {
        if (RenderBefore == true) Render();
    }
    public void OnPostRender()
    {
        if (RenderBefore == false) Render();
    }


    void Render()
    {
        // The material is built once on first draw, with alpha blending, no culling and no depth
        // write or test, so the bars cover whatever is already on screen.
        if (!mat)
        {
            var shader = Shader.Find("Hidden/Internal-Colored");

            mat = new Material(shader);
            mat.hideFlags = HideFlags.HideAndDontSave;
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            mat.SetInt("_ZWrite", 0);
            mat.SetInt("_ZTest", 0);
        }


        var scrRatio = (float)Screen.width / (float)Screen.height;

        // Screens as wide as the target or narrower draw nothing. Example: 2560x1080 has ratio
        // about 2.37; the image width is 1080 × 1.7777 ≈ 1920, so each bar covers about 320/2560 =
        // 0.125 of the 0 to 1 width set by GL.LoadOrtho.
        if (targetRatio < scrRatio)
        {
			var scrW = Screen.height * targetRatio;
			var diff = Mathf.Max(0, Screen.width - scrW) * 0.5f / Screen.width;

            var x1 = diff;
            var x2 = 1f - diff;

            mat.SetColor("_Color", color);

            GL.PushMatrix();
            GL.LoadOrtho();
            mat.SetPass(0);

            GL.Begin(GL.QUADS);
            GL.Vertex3(0, 0, 0);
            GL.Vertex3(x1, 0, 0);
            GL.Vertex3(x1, 1, 0);
            GL.Vertex3(0, 1, 0);

            GL.Vertex3(x2, 1, 0);
            GL.Vertex3(1, 1, 0);
            GL.Vertex3(1, 0, 0);
            GL.Vertex3(x2, 0, 0);
            GL.End();

            GL.PopMatrix();
        }
    }
}
