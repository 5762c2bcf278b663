// Stand-in for the Unity engine (UnityEngine.Video): video clips and the video player. Not the engine; it lets the scripts run outside it: a player shows nothing but runs through its clip's length over the frames and raises its events.
using System;

namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

	/// <summary>A placeholder clip: a name and, if given, a length in seconds.</summary>
	public class VideoClip : Object
	{
		public double length { get; set; }
		public double frameRate { get; set; } = 30.0;
	}

	/// <summary>
	/// Prepare and Play finish preparing on the next frame (prepareCompleted), then playing raises started
	/// and advances time each frame; at the end of the clip (its length, 1 s if none) loopPointReached
	/// is raised and the player loops or stops. playOnAwake is read on the first frame after enabling.
	/// </summary>
	public class VideoPlayer : MonoBehaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		// Handlers are not copied by Instantiate.
		[field: NonSerialized] public event EventHandler prepareCompleted;
		[field: NonSerialized] public event EventHandler started;
		[field: NonSerialized] public event EventHandler loopPointReached;

		private const double DefaultLength = 1.0;
		private VideoClip m_Clip;
		private bool m_Preparing, m_StartedRaised, m_CheckPlayOnAwake;

		public bool playOnAwake { get; set; }
		public bool isLooping { get; set; }
		public Camera targetCamera { get; set; }
		public RenderTexture targetTexture { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public double time { get; set; }
		public double length { get { return m_Clip != null && m_Clip.length > 0 ? m_Clip.length : DefaultLength; } }
		private double frameRate { get { return m_Clip != null && m_Clip.frameRate > 0 ? m_Clip.frameRate : 30.0; } }
		public long frame { get { return (long)(time * frameRate); } set { time = value / frameRate; } }

		public VideoClip clip
		{
			get { return m_Clip; }
			set
			{
				if (m_Clip == value) return;
				Stop();
				m_Clip = value;
			}
		}

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

		public void Prepare() { m_Preparing = true; }

		public void Play()
		{
			if (!isPrepared) m_Preparing = true;
			if (!isPlaying) m_StartedRaised = false;
			isPlaying = true;
			isPaused = false;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			isPlaying = false;
			isPaused = true;
		}

		public void Stop()
		{
			isPlaying = isPaused = isPrepared = m_Preparing = false;
			time = 0;
		}

		private void OnEnable() { m_CheckPlayOnAwake = true; }

		private void OnDisable() { Stop(); }

		private void Update()
		{
			if (m_CheckPlayOnAwake)
			{
				m_CheckPlayOnAwake = false;
				if (playOnAwake && !isPlaying) Play();
			}
			if (m_Preparing)
			{
				m_Preparing = false;
				isPrepared = true;
				if (prepareCompleted != null) prepareCompleted(this);
			}
			if (!isPlaying || !isPrepared) return;
			if (!m_StartedRaised)
			{
				m_StartedRaised = true;
				if (started != null) started(this);
				return;
			}
			time += Time.deltaTime;
			if (time < length) return;
			if (isLooping) time %= length;
			else { isPlaying = false; time = 0; }
			if (loopPointReached != null) loopPointReached(this);
		}
	}
}
