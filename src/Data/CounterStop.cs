/*
 * Loads eight integer values from the sys/sysdata/counter_stop resource into static fields shared
 * by the whole program. They stay 0 until Read runs.
 */
using OBTANEX.Lib;

namespace OBTANEX.Data
{
	public class CounterStop
	{
		public static int gold;
		public static int mat;
		public static int chr_lv;
		public static int sce_lv;
		public static int sce_exp;
		public static int item_store;
		public static int item_type;
		public static int item_num;

		/// <summary>
		/// 読み込み
		/// </summary>
		public static void Read()
		{
			// Each entry is converted to text and parsed, so a non-integer entry makes int.Parse
			// throw and leaves the fields after it at their earlier values.
			Hash hash		= Hash.loadHashResource("sys/sysdata/counter_stop", true, "data", true);
			gold			= int.Parse(hash.get("gold").ToString());
			mat				= int.Parse(hash.get("mat").ToString());
			chr_lv			= int.Parse(hash.get("chr_lv").ToString());
			sce_lv			= int.Parse(hash.get("sce_lv").ToString());
			sce_exp			= int.Parse(hash.get("sce_exp").ToString());
			item_store		= int.Parse(hash.get("item_store").ToString());
			item_type		= int.Parse(hash.get("item_type").ToString());
			item_num		= int.Parse(hash.get("item_num").ToString());
		}
	}

}
