/*
 * Parses a colon-separated location definition into id, record count, an optional value pair, a
 * boss flag and coordinates.
 */
using UnityEngine;

namespace OBTANEX.Explore {
	public class LocateDefine {
		public LocateDefine() {}
		
		public string id;
		public int records;
		public int value;
		public int valrnd;
		public bool isBoss;
		public int x = int.MinValue;
		public int y = int.MinValue;
		
		public static LocateDefine init(string src) {
			string[] s = src.Split( ":".ToCharArray() );
			if (src.Length < 2) {
				return null;
			}
			
			var new_ld = new LocateDefine();
			// Format is 'id:records[:value+valrnd[:on[:x:y]]]'. x and y stay int.MinValue unless
			// six fields exist. Any parse or index failure, such as a value field without '+',
			// returns null.
			try {
				new_ld.id = s[0];
				new_ld.records = int.Parse(s[1]);
				if (s.Length >= 3) {
					string[] c = s[2].Split( "+".ToCharArray() );
					new_ld.value = int.Parse(c[0]);
					new_ld.valrnd = int.Parse(c[1]);
				}
				if (s.Length >= 4) {
					new_ld.isBoss = s[3].Equals("on");
				}
				if (s.Length >= 6) {
					new_ld.x = int.Parse(s[4]);
					new_ld.y = int.Parse(s[5]);
				}
				return new_ld;
			} catch {
				return null;
			}
		}
	}
}
