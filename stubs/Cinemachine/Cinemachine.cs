// Stand-in for Cinemachine (part of the renderer): virtual cameras, noise and blend settings hold their values; the brain puts its camera where the live virtual camera is.
using System;
using UnityEngine;

namespace Cinemachine
{
	[Serializable]
	public struct LensSettings
	{
		public float FieldOfView;
	}

	public abstract class CinemachineComponentBase : MonoBehaviour { }

	public class NoiseSettings : ScriptableObject { }

	public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
	{
		public NoiseSettings m_NoiseProfile;
		public float m_FrequencyGain = 1f;
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour
	{
		public int Priority = 10;
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };

		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase { return GetComponent<T>(); }

		/// <summary>Replaces the component of that kind with a new one (its values back to their defaults).</summary>
		public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
		{
			T old = GetComponent<T>();
			if (old != null) DestroyImmediate(old);
			return gameObject.AddComponent<T>();
		}
	}

	/// <summary>The live camera is the enabled virtual camera of highest priority; each frame the brain's camera is put where it is (as after a blend).</summary>
	public class CinemachineBrain : MonoBehaviour
	{
		void LateUpdate()
		{
			CinemachineVirtualCameraBase live = ActiveVirtualCamera;
			if (live == null) return;
			transform.position = live.transform.position;
			transform.rotation = live.transform.rotation;
		}

		public CinemachineVirtualCameraBase ActiveVirtualCamera
		{
			get
			{
				CinemachineVirtualCameraBase best = null;
				foreach (CinemachineVirtualCameraBase cam in FindObjectsOfType<CinemachineVirtualCameraBase>())
					if (cam.enabled && (best == null || cam.Priority > best.Priority)) best = cam;
				return best;
			}
		}

		public bool IsBlending { get { return false; } }
	}

	[Serializable]
	public struct CinemachineBlendDefinition
	{
		public float m_Time;
	}

	public class CinemachineBlenderSettings : ScriptableObject
	{
		[Serializable]
		public struct CustomBlend
		{
			public CinemachineBlendDefinition m_Blend;
		}

		public CustomBlend[] m_CustomBlends;
	}
}
