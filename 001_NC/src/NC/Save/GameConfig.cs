/*
 * Holds the player's settings as a serializable object: language, three volume levels, vsync, text
 * size and text speed. Init sets the defaults, and ApplyAll pushes language, audio, video and font
 * size into the running game. Each Apply method writes to its own target and skips a manager that
 * is not present, so it can run before that manager exists; ApplyAudio logs an error for a missing
 * manager only while the game is playing.
 */
using System;
using NC.Accessibility;
using NC.I18N;
using UnityEngine;

namespace NC.Save
{
	[Serializable]
	public class GameConfig
	{
		public eLanguage lang;
		public float master_volume;
		public float sfx_volume;
		public float music_volume;
		public bool vsync;
		public ETextSize text_size;
		public ETextSpeed text_speed;

		public GameConfig() {}

		public void Init()
		{
			lang = LocalizationManager.default_language;
			master_volume = 1.0f;
			sfx_volume = 1.0f;
			music_volume = 1.0f;
			vsync = true;
			text_size = ETextSize.Normal;
			text_speed = ETextSpeed.Normal;
		}

		public void ApplyAll()
		{
			ApplyGeneral();
			ApplyAudio();
			ApplyVideo();
			ApplyFontSize();
		}

		public void ApplyGeneral()
		{
			if (LocalizationManager.instance != null)
				LocalizationManager.instance.ChangeLang(lang);
		}

		public void ApplyVideo()
		{
			// vsync true sets vSyncCount to 1 and false sets it to 0.
			QualitySettings.vSyncCount = vsync ? 1 : 0;
		}

		public void ApplyAudio()
		{
			if (Music.MusicManager.instance != null)
			{
				Music.MusicManager.instance.volume_master = master_volume;
				Music.MusicManager.instance.volume_music = music_volume;
				Music.MusicManager.instance.volume_sfx = sfx_volume;
				Debug.LogFormat("Volumes - MASTER={0} SFX={1} MUSIC={2}", master_volume, sfx_volume, music_volume);
			}
			else if(Application.isPlaying)
				Debug.LogError("MusicManager not found: cannot apply music/sfx volumes ");
		}

		public void ApplyFontSize()
		{
			// Reapplies the text size to each UIAccessibility object found in the loaded scenes,
			// then stores it as a dialog variable.
			UIAccessibility[] entities = UnityEngine.Object.FindObjectsOfType<UIAccessibility>();
			foreach (UIAccessibility e in entities)
				e.Apply();
			SetFontSizeVariable();
		}

		public void SetFontSizeVariable()
		{
			// The dialog variable gets the enum's integer value, and it is set only while a save
			// is loaded.
			if (SaveManager.IsLoaded)
				SaveManager.instance.current_save.SetDialogVariableValue("_Font.Size", (int)text_size);
		}

	}
}
