namespace OBTANEX.DSound
{
	/// <summary>
	/// 音量アイテム
	/// </summary>
	public class VolumeItem
	{
		/// <summary>
		/// Volume level written by ConfData, from 0.0 up to 1.0.
		/// </summary>
		public float Value;
	}
}
