using System;
using UnityEngine;

namespace OBTANEX
{
	/// <summary>
	/// A grid cell or an offset on a floor: X is the world x, Y the world z. Compared by value.
	/// </summary>
	public class DPoint
	{
		private const int NULL_VALUE = int.MinValue;

		public int X;
		public int Y;

		public DPoint(int x, int y)
		{
			X = x;
			Y = y;
		}

		public DPoint(DPoint p)
		{
			X = p.X;
			Y = p.Y;
		}

		/// <summary>A new "no position" point; it stops being null once both X and Y are set.</summary>
		public static DPoint getNull()
		{
			return new DPoint(NULL_VALUE, NULL_VALUE);
		}

		public bool isNull()
		{
			return X == NULL_VALUE || Y == NULL_VALUE;
		}

		// Unit steps; each call gives a new point, so callers may change it.
		public static DPoint Left { get { return new DPoint(-1, 0); } }
		public static DPoint Right { get { return new DPoint(1, 0); } }
		public static DPoint Forward { get { return new DPoint(0, 1); } }
		public static DPoint Back { get { return new DPoint(0, -1); } }

		/// <summary>Steps between two cells when moving in four directions.</summary>
		public static int GridLength(DPoint a, DPoint b)
		{
			return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
		}

		/// <summary>The cell under a world position.</summary>
		public static DPoint ToPoint(Vector3 v)
		{
			return new DPoint((int)Math.Round(v.x), (int)Math.Round(v.z));
		}

		public static DPoint operator +(DPoint a, DPoint b)
		{
			return new DPoint(a.X + b.X, a.Y + b.Y);
		}

		public static bool operator ==(DPoint a, DPoint b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(DPoint a, DPoint b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == (obj as DPoint);
		}

		public override int GetHashCode()
		{
			return X * 7919 + Y;
		}

		/// <summary>"X,Y": the key of the cell in the unit and trap maps.</summary>
		public override string ToString()
		{
			return X + "," + Y;
		}
	}
}
