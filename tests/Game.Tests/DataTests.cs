/*
 * Checks the item, trap, character and start data through the game's own readers. Snapshot strings
 * from Chr, Item and Trap are wrapped in a root element, parsed by Hash and read back. Other tests
 * check that decimals survive a German culture and that every id named by the start data and
 * scenarios exists. They also check that prices follow enchantments and that PlayerData caps
 * stacks, gold and item kinds at CounterStop's limits.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using OBTANEX;
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using Xunit;

/// <summary>The item, trap and start data as the game's own readers and snapshot writers use them.</summary>
public class DataTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts from a reset Host with the
	/// databases and counter limits loaded again.
	/// </summary>
	public DataTests()
	{
		UnityEngine.Host.Reset();
		AG04Lib.init();
		CounterStop.Read();
	}

	/// <summary>
	/// The text goes through Hash.trimString before loading, and the value under the root key is
	/// returned, or null when that value is not a Hash.
	/// </summary>
	static Hash Read(string xml, string root)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Hash.trimString(xml, false));
		return Hash.xmlToHash(doc, root)[root] as Hash;
	}

	[Fact]
	public void ChrItemAndTrapSnapshotsReadBackThroughHash()
	{
		Chr player = Chr.read(Hash.loadHashResource("sys/advdata/player"));
		player.uid = "c0000000001";
		player.pos = new DPoint(3, 4);
		player.exp = 7;
		player.hp = 5;
		Chr chr = Chr.read(Read("<player_data>" + player.getSnapshotString(true, 0) + "</player_data>", "player_data"));
		// Level, attack and the other stats are compared with the source object, so the test holds
		// for whatever the player resource gives; only exp and hp are the values set above.
		Assert.Equal(new object[] { player.cid, player.lv, 7, 5, player.mhp, player.atk, player.def }, new object[] { chr.cid, chr.lv, chr.exp, chr.hp, chr.mhp, chr.atk, chr.def });
		Assert.Equal(player.pos, chr.pos);

		Item item = AG04Lib.itemDB["w02"].clone(true);
		item.uid = "i0000000002";
		item.modVal = 2;
		item.pos = new DPoint(1, 2);
		item.direction = AG04Lib.Dir.Left;
		item.enchant = new List<ItemEnchant> { ItemEnchant.read("s:atkup:2") };
		Trap trap = AG04Lib.trapDB["t01"].clone();
		trap.uid = "t0000000003";
		trap.pos = new DPoint(5, 6);
		trap.direction = AG04Lib.Dir.Right;
		trap.usedMat = new int[] { 1, 0, 2, 0 };
		// Item and trap snapshots are joined inside one unit element, and each is then found under
		// its own uid key.
		Hash unit = Read("<data><unit>\n" + item.getSnapshotString(true, 1) + trap.getSnapshotString(1) + "</unit></data>", "data")["unit"] as Hash;

		Item it = Item.readInstance("i0000000002", unit["i0000000002"] as Hash);
		Assert.Equal(new object[] { "w02", 2, new DPoint(1, 2), AG04Lib.Dir.Left, ItemEnchant.Type.atkup }, new object[] { it.id, it.modVal, it.pos, it.direction, it.enchant.Single().type });
		Trap tr = Trap.readInstance("t0000000003", unit["t0000000003"] as Hash);
		Assert.Equal(new object[] { "t01", new DPoint(5, 6), AG04Lib.Dir.Right }, new object[] { tr.cid, tr.pos, tr.direction });
		Assert.Equal(new[] { 1, 0, 2, 0 }, tr.usedMat);
	}

	[Fact]
	public void DecimalsReadTheSameWhereTheDeviceWritesACommaForThePoint()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE uses a comma as the decimal separator, so this checks that writing and reading the
		// scale do not depend on the current culture; the finally block restores the culture for
		// later tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Chr rat = Chr.read(Hash.loadHashResource("sys/chr/e01"));
			rat.uid = "c0000000001";
			rat.pos = new DPoint(1, 1);
			Chr back = Chr.read(Read("<player_data>" + rat.getSnapshotString(true, 0) + "</player_data>", "player_data"));
			Assert.Equal(new[] { 0.6f, 0.6f, 0.5f }, new[] { rat.scale, back.scale, EquipDefine.read("m,t,weapon,0.5,none").scale });
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void ShippedTablesHoldEveryIdTheGameNames()
	{
		foreach (string id in new[] { "gold" }.Concat(AG04Lib.ItemMaterialKeyList))
		{
			Assert.True(AG04Lib.itemDB.ContainsKey(id), id);
		}
		foreach (AG04Lib.Equip slot in new[] { AG04Lib.Equip.none, AG04Lib.Equip.weapon, AG04Lib.Equip.body, AG04Lib.Equip.arm, AG04Lib.Equip.amulet })
		{
			// Each shop slot must offer at least two shown items, not counting material ids.
			Assert.True(AG04Lib.itemDB.Values.Count(i => i.is_show_shop && i.eq_type == slot && !AG04Lib.ItemMaterialKeyList.Contains(i.id)) >= 2, slot.ToString());
		}
		Assert.True(AG04Lib.trapDB.Count >= 2);
		Assert.All(AG04Lib.trapDB.Values, t => Assert.NotNull(t.action));

		Hash start = Hash.loadHashResource("sys/sysdata/start_data");
		List<string> ids = new List<string>();
		// Entries take the form id:rest, so only the part before the first colon is checked; for
		// example, "p01:3" checks p01.
		ids.AddRange(((string[])start["item"]).Concat((string[])start["store"]).Select(s => s.Split(':')[0]));
		foreach (string path in (string[])Hash.loadHashResource("sys/scenario/scelist")["scenario"])
		{
			Hash info = Hash.loadHashResource(path)["info"] as Hash;
			foreach (string key in new[] { "reward_first", "reward_clear", "item" })
			{
				// Each scenario's reward and item fields are comma-separated lists of such
				// entries.
				ids.AddRange(((string)info[key]).Split(',').Select(s => s.Split(':')[0]));
			}
		}
		Assert.All(ids, id => Assert.True(AG04Lib.itemDB.ContainsKey(id), id));
		Assert.All((string[])start["trap"], id => Assert.True(AG04Lib.trapDB.ContainsKey(id), id));
	}

	[Fact]
	public void PricesFollowTheEnchantmentsAndSellForAQuarter()
	{
		Item plain = AG04Lib.itemDB["w01"].clone(true);
		Assert.Equal(plain.price, plain.getPrice());
		Assert.Equal(plain.price / 4, plain.getSellPrice());

		Item better = AG04Lib.itemDB["w01"].clone(true);
		better.enchant = new List<ItemEnchant> { ItemEnchant.read("s:atkup:3") };
		Assert.True(better.getPrice() > plain.getPrice());

		Item cheap = AG04Lib.itemDB["w01"].clone(true);
		cheap.price = 2;
		// With price 2, a quarter by integer division would be 0, yet 1 is expected, so the sell
		// price is kept at 1 or more.
		Assert.Equal(1, cheap.getSellPrice());
	}

	[Fact]
	public void PlayerDataKeepsItemsWithinTheCounterStops()
	{
		PlayerData data = new PlayerData();
		Item potion = AG04Lib.itemDB["p01"].clone(true);
		potion.stackNum = CounterStop.item_num;
		data.AddItem(potion);
		Item more = AG04Lib.itemDB["p01"].clone(true);
		// A full stack refuses more, and AddItem then keeps the count at the cap rather than going
		// past it.
		Assert.False(data.CheckAddItem(more));
		data.AddItem(more);
		Assert.Equal(CounterStop.item_num, data.GetItem("p01").stackNum);

		data.AddGold(CounterStop.gold + 10);
		// Gold above the cap is clipped to CounterStop.gold.
		Assert.Equal(CounterStop.gold, data.GetGold());

		// Moving 10 to the store splits the stack; moving them back merges them into the carried
		// stack and leaves the store empty.
		data.MoveStoreItem(potion, false, 10);
		Assert.Equal(CounterStop.item_num - 10, data.GetItem("p01").stackNum);
		Assert.Equal(10, data.StoreItems.Single().stackNum);
		data.MoveStoreItem(data.StoreItems.Single(), true, 10);
		Assert.Empty(data.StoreItems);
		Assert.Equal(CounterStop.item_num, data.GetItem("p01").stackNum);

		data.SubItem(data.GetItem("p01"), CounterStop.item_num);
		Assert.False(data.ContainsItem("p01"));
		// Fills the bag with w01 clones up to the kind limit; after that a new b01 is refused,
		// while gold is still accepted.
		while (data.Items.Count < CounterStop.item_type)
		{
			data.AddItem(AG04Lib.itemDB["w01"].clone(true));
		}
		Assert.False(data.CheckAddItem(AG04Lib.itemDB["b01"].clone(true)));
		Assert.True(data.CheckAddItem(AG04Lib.itemDB["gold"].clone(true)));
	}
}
