using UnityEngine;

namespace OBTANEX.DSound
{
	/// <summary>
	/// 再生中のサウンド: a clip on its own source, with the fade that changes its volume.
	/// </summary>
	public class SoundItem
	{
		public enum Types
		{
			BGM,
			Eff,
		}

		public string Key;
		public Types Type;
		public AudioSource Source;
	}
}
