/*
 * Holds an id, an integer rank and two lists of item enchantments.
 */
using System.Collections.Generic;

namespace OBTANEX.Explore {
	public class ItemModifier {
		public ItemModifier() {}
		
		public string id;
		public int rank;
		public List<ItemEnchant> efx_w;
		public List<ItemEnchant> efx_b;
	}
}
