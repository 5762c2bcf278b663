// Stand-in for the Standard Assets image effects (UnityStandardAssets.ImageEffects, part of the renderer): the base of the camera effects; effects are always supported and render nothing.
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		public virtual bool CheckResources() { return isSupported; }

		protected bool CheckSupport(bool needDepth) { isSupported = true; return true; }

		/// <summary>The given material if it already uses the shader, else a new material of it; none (and the effect disabled) without a shader.</summary>
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (s == null) { enabled = false; return null; }
			if (m2Create != null && m2Create.shader == s) return m2Create;
			return new Material(s) { hideFlags = HideFlags.DontSave };
		}

		protected void ReportAutoDisable() { Debug.LogWarning("Image effect disabled (not supported): " + name); }
	}
}
