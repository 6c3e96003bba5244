using UnityEngine;

namespace OBTANEX.DSound
{
	/// <summary>
	/// 再生中のBGM: its key and the source it plays on. Types tells BGM from effects in requests.
	/// </summary>
	public class SoundItem
	{
		public enum Types
		{
			BGM,
			Eff,
		}

		public string Key;
		public AudioSource Source;
	}
}
