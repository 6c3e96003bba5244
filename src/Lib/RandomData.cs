namespace OBTANEX.Lib
{
	/// <summary>
	/// A range of floats, such as an animation speed, drawn anew each time outside the game's
	/// seeded sequence.
	/// </summary>
	public class RandomData
	{
		private float _Min;
		private float _Max;

		public RandomData(float min, float max)
		{
			_Min = min;
			_Max = max;
		}

		public float GetRandom()
		{
			return UnityEngine.Random.Range(_Min, _Max);
		}
	}
}
