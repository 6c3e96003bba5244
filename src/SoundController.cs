using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBTANEX.DSound;
using OBTANEX.Lib;

/// <summary>
/// Plays the game's BGM and sound effects by name; res/data/sound maps each name to a clip path.
/// Made disabled by MainBehaviour: only its static calls drive it, and delays and fades run as
/// coroutines of MainBehaviour.
/// </summary>
public class SoundController : MonoBehaviour
{
	private const float FADE_STEP = 0.05f;

	public static VolumeItem BGMVolume = new VolumeItem();
	public static VolumeItem EffVolume = new VolumeItem();

	private static Dictionary<string, AudioClip> _Clips = new Dictionary<string, AudioClip>();
	private static List<SoundItem> _Sounds = new List<SoundItem>();
	private static GameObject _Owner;
	private static AudioSource _EffSource;

	/// <summary>Loads the clips of the sound table; called at each start of the game's data.</summary>
	public void Init()
	{
		if (_Owner != this.gameObject)
		{
			// A new player object: what played on the old one is gone.
			_Sounds.Clear();
			_Owner = this.gameObject;
			_EffSource = _Owner.AddComponent<AudioSource>();
		}
		_Clips.Clear();
		Hash table = Hash.loadHashResource("res/data/sound");
		foreach (string key in table.Keys)
		{
			_Clips[key] = Resources.Load(table[key] as string) as AudioClip;
		}
	}

	/// <summary>Plays the effect once over what plays already; it cannot fade.</summary>
	public static void EffPlay(string key, float delay = 0, float fade = 0)
	{
		AudioClip clip = _Clip(key);
		if (clip == null) return;
		MainBehaviour.Singleton.StartCoroutine(_PlayOnce(clip, delay));
	}

	/// <summary>Plays the BGM in a loop; any other BGM fades out meanwhile.</summary>
	public static void BGMPlay(string key, float delay, float fade)
	{
		foreach (SoundItem item in _Sounds.ToArray())
		{
			if (item.Key != key) BGMStop(item.Key, 0, fade);
		}
		if (IsPlaying(key)) return;
		_Play(key, delay, fade);
	}

	/// <summary>Fades the BGM out over fade seconds after delay, then stops it.</summary>
	public static void BGMStop(string key, float delay, float fade)
	{
		foreach (SoundItem item in _Sounds.ToArray())
		{
			if (item.Key != key) continue;
			_Sounds.Remove(item);
			MainBehaviour.Singleton.StartCoroutine(_FadeOut(item, delay, fade));
		}
	}

	public static bool IsPlaying(string key)
	{
		return _Sounds.Exists(item => item.Key == key);
	}

	/// <summary>Sets the volume of the BGM that plays to the current setting.</summary>
	public static void Refresh()
	{
		foreach (SoundItem item in _Sounds)
		{
			item.Source.volume = BGMVolume.Value;
		}
	}

	private static AudioClip _Clip(string key)
	{
		AudioClip clip;
		if (_Owner == null || !_Clips.TryGetValue(key, out clip) || clip == null)
		{
			Debug.LogWarning("sound not found: " + key);
			return null;
		}
		return clip;
	}

	private static void _Play(string key, float delay, float fade)
	{
		AudioClip clip = _Clip(key);
		if (clip == null) return;
		SoundItem item = new SoundItem();
		item.Key = key;
		item.Source = _Owner.AddComponent<AudioSource>();
		item.Source.clip = clip;
		item.Source.loop = true;
		_Sounds.Add(item);
		MainBehaviour.Singleton.StartCoroutine(_FadeIn(item, delay, fade));
	}

	private static IEnumerator _PlayOnce(AudioClip clip, float delay)
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		_EffSource.PlayOneShot(clip, EffVolume.Value);
	}

	private static IEnumerator _FadeIn(SoundItem item, float delay, float fade)
	{
		item.Source.volume = fade > 0 ? 0 : BGMVolume.Value;
		if (delay > 0) yield return new WaitForSeconds(delay);
		item.Source.Play();
		for (float t = FADE_STEP; t < fade; t += FADE_STEP)
		{
			yield return new WaitForSeconds(FADE_STEP);
			item.Source.volume = BGMVolume.Value * t / fade;
		}
		item.Source.volume = BGMVolume.Value;
	}

	private static IEnumerator _FadeOut(SoundItem item, float delay, float fade)
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		float start = item.Source.volume;
		for (float t = FADE_STEP; t < fade; t += FADE_STEP)
		{
			yield return new WaitForSeconds(FADE_STEP);
			item.Source.volume = start * (1 - t / fade);
		}
		item.Source.Stop();
		Object.Destroy(item.Source);
	}
}
