/*
 * Renders a second camera into an offscreen texture and draws it over this camera's screen band
 * before this camera renders. LateUpdate rebuilds the texture when the screen size changes,
 * capping its width at maxWidth while keeping the aspect, and points the outside camera at it.
 * OnPreCull shifts this camera's projection vertically by yOffset and draws the texture as a quad
 * over the same band, shifted by the same amount.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OutsideCameraOutputMerger : MonoBehaviour
{
    public Camera outsideCamera;
    private Camera insideCamera;
    private RenderTexture temp;
    private float lastScreenWidth, lastScreenHeight;
    public float yOffset;
    Material mat;
    public float maxWidth = 1280;

    void Awake()
    {
        this.insideCamera = this.GetComponent<Camera>();
    }

    void LateUpdate()
    {
        int width = Screen.width;
        int height = Screen.height;

        if (this.temp == null
            || width != this.lastScreenWidth
            || height != this.lastScreenHeight)
        {
            this.lastScreenWidth = width;
            this.lastScreenHeight = height;
            if (temp != null)
            {
                temp.Release();
                temp = null;
            }

            // A 1920x1080 screen with maxWidth 1280 gives a ratio of 0.667 and a 1280x720 texture.
            // Screens at most 1280 wide keep a ratio of 1.
            var ratio = Mathf.Min(width, maxWidth) / width;
            this.temp = new RenderTexture(
                Mathf.RoundToInt(width * ratio),
                Mathf.RoundToInt(height * ratio),
                24);
        }

        if (outsideCamera.targetTexture != this.temp)
        {
            outsideCamera.targetTexture = this.temp;
        }
    }

    public void OnPreCull()
    {
        if (!mat)
        {
            var shader = Shader.Find("Hidden/BlitCopy");
            mat = new Material(shader);
            mat.hideFlags = HideFlags.HideAndDontSave;
            mat.SetInt("_Cull", 0);
            mat.SetInt("_ZWrite", 0);
            mat.SetInt("_ZTest", 0);
        }

        var t = insideCamera.rect.yMax;
        var b = insideCamera.rect.yMin;

        // Resetting first keeps the translation from piling up across frames.
        insideCamera.ResetProjectionMatrix();
        var projectionMatrix = insideCamera.projectionMatrix;
        // Clip space is two units tall, so yOffset in viewport units is doubled and divided by the
        // rect's height: with a 0.5-tall rect, 0.1 moves clip y by 0.4.
        projectionMatrix = Matrix4x4.Translate(new Vector3(0, 2 * yOffset / Mathf.Abs(t - b), 0)) * projectionMatrix;
        insideCamera.projectionMatrix = projectionMatrix;

        mat.SetTexture("_MainTex", this.temp);

        GL.PushMatrix();
        GL.Viewport(new Rect(0f, 0f, Screen.width, Screen.height));
        GL.LoadOrtho();

        mat.SetPass(0);
        GL.Begin(GL.QUADS);
        // Texture rows b to t match the camera band, and the vertices are raised by yOffset in the
        // 0 to 1 orthographic space.
        GL.TexCoord2(0f, b);
        GL.Vertex3(0f, b + yOffset, 0.0f);
        GL.TexCoord2(1f, b);
        GL.Vertex3(1f, b + yOffset, 0.0f);
        GL.TexCoord2(1f, t);
        GL.Vertex3(1f, t + yOffset, 0.0f);
        GL.TexCoord2(0f, t);
        GL.Vertex3(0f, t + yOffset, 0.0f);
        GL.End();
        GL.PopMatrix();
    }

}
