/*
 * Bloom-style image effect. It downsamples the frame through the threshold pass, blurs that copy
 * in alternating vertical and horizontal passes, then combines it with the source in pass 0 as
 * _Bloom. The temporaries come from GetTemporary and are released after use. If the shader is not
 * supported, the frame is copied unchanged.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Solarize")]
public class SolarizeEffect : PostEffectsBase
{
	public enum Resolution
	{
		Low = 0,
		High = 1,
	}
	
	private Resolution resolution;
	public Shader solarizeShader;
	private Material solarizeMaterial = null;
	
	[Range(0.0f, 1.5f)]
	public float threshold = 0.25f;
	
	[Range(0.0f, 10.0f)]
	public float burn = 0.75f;
  
  
  [Range(1.0f, 10.0f)]
  public float cutOut = 0.25f;
	
	[Range(0.0f, 10.0f)]
	public float intensity = 1.0f;
	
	[Range(0.25f, 5.5f)]
	public float blurSize = 1.0f;
	
	[Range(1, 4)]
	public int blurIterations = 1;

	public override bool CheckResources () {
		CheckSupport (false);
		solarizeMaterial = CheckShaderAndCreateMaterial(solarizeShader, solarizeMaterial);
		
		if (!isSupported)
			ReportAutoDisable ();
		return isSupported;
	}
	
	void OnDisable () {
		if( solarizeMaterial )
			DestroyImmediate( solarizeMaterial );
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if (CheckResources() == false) {
			Graphics.Blit (source, destination);
			return;
		}

		// Low uses quarter-size buffers and halves the blur spread, while High uses half-size;
		// e.g. 1920x1080 at Low gives 480x270. The field's default is Low.
		int divider  = resolution == Resolution.Low ? 4 : 2;
		float widthMod = resolution == Resolution.Low ? 0.5f : 1.0f;
		
		solarizeMaterial.SetFloat("_Intensity", intensity);
    solarizeMaterial.SetFloat("_CutOut", cutOut);
    // Packs blur spread in x, threshold in z and burn in w for the shader passes.
    solarizeMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, 0.0f, threshold, burn));
		
		source.filterMode = FilterMode.Bilinear;
		
    int rtW = source.width / divider;
		int rtH = source.height / divider;

		// downsample
		RenderTexture rt = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
		rt.filterMode = FilterMode.Bilinear;
		Graphics.Blit (source, rt, solarizeMaterial, 1);
		
		// blur
		for(int i = 0; i < blurIterations; ++i) {
			// Each iteration widens the spread by one; e.g. blurSize 1 at Low gives 0.5, 1.5, 2.5
			// over three iterations.
			solarizeMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod + (i* 1.0f), 0.0f, threshold, burn));

			// vertical blur
			RenderTexture rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (rt, rt2, solarizeMaterial, 2);
			// Each input is released as soon as it is consumed, so at most two temporaries are
			// held at a time.
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;

			// horizontal blur
			rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (rt, rt2, solarizeMaterial, 3);
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;
		}

		solarizeMaterial.SetTexture ("_Bloom", rt);
		Graphics.Blit (source, destination, solarizeMaterial, 0);
		
		// Released only after the final blit, because the material still samples it as _Bloom.
		RenderTexture.ReleaseTemporary (rt);
	}
}
