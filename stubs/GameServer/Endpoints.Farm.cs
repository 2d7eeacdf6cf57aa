// Stand-in for the game's server: the endpoints of the farm (home screen) and its shop, storage and
// lab, each answering in the shape FarmController's callbacks read, from data/farm.json (the item,
// pest-control and golem catalog) and the player's "home" in the Player record, which is what the
// client changes and reads back through home/home-status.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		private const string FARM_TIME = "yyyy-MM-dd HH:mm:ss";

		partial void RegisterFarm()
		{
			RegisterLab();

			// FarmController.HomeStatusRequest: the player's home, with every catalog item (unowned ones with "uhi": null)
			Handle("home/home-status", r => Known(r) ? Home().DeepClone() : Unknown());

			// FarmController.DoSendHarvestedGolem: param {"ugcs": [{ugcId, status, type, pos, lastCropDate}]}; each harvested
			// golem gives its yield, counts in the golem list and is replanted; the items in use wear down.
			Handle("home/harvest", r => {
				if (!Known(r)) return Unknown();
				var home = Home();
				var currents = home["userGolemCurrents"].AsArray();
				var my = Player.Record["my"];
				var golemList = Player.Record["golemList"].AsArray();
				var param = JsonNode.Parse(r.Get("param", "{}"));
				var ugcs = param is JsonArray a ? a : param["ugcs"]?.AsArray() ?? new JsonArray();
				var planted = new JsonArray();
				var newGolemIds = new JsonArray();
				foreach (var ugc in ugcs)
				{
					var current = currents.FirstOrDefault(c => (int)c["ugcId"] == (int)ugc["ugcId"]);
					if (current == null) return Error("収穫できるゴーレムがいません。");
					if (DateTime.Parse((string)current["times"]["4"]) > DateTime.Now) return Error("まだ収穫できません。");
					var golem = current["golem"];
					// a strength golem (prop 2) counts in my.strGo under its type, the others give their yield in mana
					string strGo = ((int)golem["type"]).ToString();
					if ((int)golem["prop"] == 2) my["strGo"][strGo] = ((int?)my["strGo"][strGo] ?? 0) + (int)golem["p"];
					else my["m"] = Math.Min((int)my["m"] + (int)golem["p"], (int)my["mxm"]);
					var entry = golemList.FirstOrDefault(g => (int)g["id"] == (int)golem["id"]);
					if (entry == null)
					{
						golemList.Add(new JsonObject { ["id"] = (int)golem["id"], ["count"] = 0, ["atlas"] = (int)golem["atlas"],
							["prop"] = (int)golem["prop"], ["type"] = (int)golem["type"], ["r"] = (int)golem["r"], ["nm"] = (string)golem["nm"],
							["desc1"] = (string)golem["desc1"] ?? "" });
						entry = golemList[golemList.Count - 1];
						newGolemIds.Add((int)golem["id"]);
					}
					entry["count"] = (int)entry["count"] + 1;
					var next = Plant((int)current["pos"]);
					currents[currents.IndexOf(current)] = next;
					planted.Add(next.DeepClone());
				}
				int wear = (int)Data("farm")["itemWearPerHarvest"] * ugcs.Count;
				var inUse = new JsonArray();
				foreach (var item in home["homeItems"].AsArray().Where(i => i["uhi"] is JsonObject u && (bool)u["sF"]))
				{
					item["uhi"]["hp"] = Math.Max(0, (int)item["uhi"]["hp"] - wear);
					inUse.Add(item.DeepClone());
				}
				return new JsonObject {
					["userGolemCurrents"] = planted, ["newGolemIds"] = newGolemIds, ["homeItems"] = inUse,
					["golemList"] = golemList.DeepClone(), ["achieveClearFlg"] = false,
				};
			});

			// FarmController.SendPurchaseFarmItem: hiId (catalog id), paid in mana ("p"); the bought item is owned, not yet in use
			Handle("home/purchase-home-item", r => {
				if (!Known(r)) return Unknown();
				var item = HomeItems().FirstOrDefault(i => (int)i["id"] == r.GetInt("hiId"));
				if (item == null) return Error("アイテムがありません。");
				if (item["uhi"] != null) return Error("このアイテムはもう持っています。");
				if (!Pay("m", (int)item["p"])) return Error("マナが足りません。");
				int uhiId = HomeItems().Where(i => i["uhi"] != null).Max(i => (int)i["uhi"]["id"]) + 1;
				item["uhi"] = new JsonObject { ["id"] = uhiId, ["hp"] = (int)item["mH"], ["sF"] = false };
				return new JsonObject { ["homeItems"] = new JsonArray(item.DeepClone()), ["achieveClearFlg"] = false };
			});

			// FarmController.SendChangeFarmItem: uhiId; that item goes in use, the others of its type out of use
			Handle("home/set-home-item", r => {
				if (!Known(r)) return Unknown();
				var item = OwnedItem(r.GetInt("uhiId"));
				if (item == null) return Error("アイテムがありません。");
				var sameType = HomeItems().Where(i => (int)i["type"] == (int)item["type"]).ToList();
				foreach (var i in sameType.Where(i => i["uhi"] != null)) i["uhi"]["sF"] = i == item;
				return new JsonObject {
					["homeItems"] = new JsonArray(sameType.Select(i => i.DeepClone()).ToArray()),
					["userGolemCurrents"] = Home()["userGolemCurrents"].DeepClone(), ["achieveClearFlg"] = false,
				};
			});

			// FarmController.SendRefreshFarmItem: uhiId; restores the item's condition for its refresh price in mana ("cP")
			Handle("home/cure-home-item", r => {
				if (!Known(r)) return Unknown();
				var item = OwnedItem(r.GetInt("uhiId"));
				if (item == null) return Error("アイテムがありません。");
				if (!Pay("m", (int)item["cP"])) return Error("マナが足りません。");
				item["uhi"]["hp"] = (int)item["mH"];
				return new JsonObject { ["homeItems"] = new JsonArray(item.DeepClone()) };
			});

			// FarmController.SendPurchaseMoleItem: mId; paid in mana ("m") or cookies ("g"), in use until "umi.eAt"
			Handle("home/set-mole-item", r => {
				if (!Known(r)) return Unknown();
				var moles = Home()["moleItems"].AsArray();
				var mole = moles.FirstOrDefault(m => (int)m["id"] == r.GetInt("mId"));
				if (mole == null) return Error("アイテムがありません。");
				if ((int)mole["m"] > (int)Player.Record["my"]["m"] || (int)mole["g"] > (int)Player.Record["myExt"]["gold"]) return Error("購入に必要なものが足りません。");
				Pay("m", (int)mole["m"]);
				Pay("gold", (int)mole["g"]);
				foreach (var m in moles) m.AsObject().Remove("umi");
				mole["umi"] = new JsonObject { ["eAt"] = DateTime.Now.AddSeconds((int)mole["time"]).ToString(FARM_TIME) };
				return new JsonObject { ["moleItems"] = moles.DeepClone() };
			});

			// FarmController.SendStorageGrow: useGold must match the price ("fastHarvestItemGold"); every golem becomes harvestable
			Handle("home/fast-harvest-item", r => {
				if (!Known(r)) return Unknown();
				int cost = (int)Home()["fastHarvestItemGold"];
				if (r.GetInt("useGold") != cost) return new JsonObject { ["error"] = "価格が変わりました。", ["fastHarvestItemGold"] = cost };
				if (!Pay("gold", cost)) return new JsonObject { ["error"] = "クッキーが足りません。", ["fastHarvestItemGold"] = cost };
				string now = DateTime.Now.ToString(FARM_TIME);
				foreach (var current in Home()["userGolemCurrents"].AsArray())
				{
					foreach (string stage in new[] { "2", "3", "4" }) current["times"][stage] = now;
				}
				return new JsonObject { ["userGolemCurrents"] = Home()["userGolemCurrents"].DeepClone() };
			});
		}

		private void RegisterLab()
		{
			// FarmController.SendAchievementGetIncentive: uAchId; an achieved challenge's reward (its "exp" and "gold") is
			// received once, and the challenge is cleared (status 3). ShopController reads "clearIncentive", "levelUp" (null:
			// no rank-up) and the challenge's new state in "achievements".
			Handle("achievement/get-incentive", r => {
				if (!Known(r)) return Unknown();
				var lists = Player.Record["achievements"];
				var none = lists["none"].AsArray();
				var item = none.FirstOrDefault(a => (int)a["uAchId"] == r.GetInt("uAchId"));
				if (item == null || (int)item["status"] != 1) return Error("受け取れる報酬がありません。");
				item["status"] = 3;
				none.Remove(item);
				lists["clear"].AsArray().Add(item);
				var my = Player.Record["my"];
				my["exp"] = (int)my["exp"] + (int)item["exp"];
				Player.Record["myExt"]["gold"] = (int)Player.Record["myExt"]["gold"] + (int)item["gold"];
				// The exp that reaches the next level's (nExp) raises the player's level by one, with the level-up
				// step of data/farm.json: its cookies and the higher limits of chara exp (mxce) and mana (mxm).
				JsonObject levelUp = null, levelUpIncentive = null;
				if ((int)my["exp"] >= (int)my["nExp"])
				{
					var step = Data("farm")["levelUp"];
					levelUp = new JsonObject { ["beforeLevel"] = (int)my["lv"], ["afterLevel"] = (int)my["lv"] + 1 };
					levelUpIncentive = new JsonObject {
						["gold"] = (int)step["gold"], ["beforeMaxCE"] = (int)my["mxce"], ["afterMaxCE"] = (int)my["mxce"] + (int)step["mxce"],
						["beforeMaxM"] = (int)my["mxm"], ["afterMaxM"] = (int)my["mxm"] + (int)step["mxm"],
					};
					my["exp"] = (int)my["exp"] - (int)my["nExp"];
					my["lv"] = (int)levelUp["afterLevel"];
					my["mxce"] = (int)levelUpIncentive["afterMaxCE"];
					my["mxm"] = (int)levelUpIncentive["afterMaxM"];
					Player.Record["myExt"]["gold"] = (int)Player.Record["myExt"]["gold"] + (int)step["gold"];
				}
				return new JsonObject {
					["clearIncentive"] = new JsonObject { ["exp"] = (int)item["exp"], ["gold"] = (int)item["gold"] },
					["levelUp"] = levelUp, ["levelUpIncentive"] = levelUpIncentive, ["achievements"] = item.DeepClone(),
				};
			});

			// FarmController.SendUpgradeUnit: uuId; spends the next level's mana ("nut.mC") and strength golems of the unit's
			// type ("nut.goC", counted in my.strGo), and raises the level: the next level's stats become the current ones and
			// grow again by the same step. The reply carries "my" and "userUnit", as LabView.SetUnitData reads them.
			Handle("unit/upgrade-unit", r => {
				if (!Known(r)) return Unknown();
				var unit = Player.Record["userUnit"].AsArray().FirstOrDefault(u => (int)u["uuId"] == r.GetInt("uuId"));
				if (unit == null) return Error("ゴーレムがいません。");
				var my = Player.Record["my"];
				var next = unit["nut"];
				string type = ((int)unit["type"]).ToString();
				if ((int)my["m"] < (int)next["mC"] || (int)my["strGo"][type] < (int)next["goC"]) return Error("強化に必要なものが足りません。");
				my["m"] = (int)my["m"] - (int)next["mC"];
				my["strGo"][type] = (int)my["strGo"][type] - (int)next["goC"];
				unit["level"] = (int)unit["level"] + 1;
				foreach (string stat in new[] { "cHp", "atk", "hp" })
				{
					int step = (int)next[stat] - (int)unit["ut"][stat];
					unit["ut"][stat] = (int)next[stat];
					next[stat] = (int)next[stat] + step;
				}
				return new JsonObject { ["my"] = Player.Model("my"), ["userUnit"] = Player.Model("userUnit"), ["achieveClearFlg"] = false };
			});
		}

		/// <summary>The player's home; catalog items it lacks are added once, not owned ("uhi": null).</summary>
		private JsonObject Home()
		{
			var home = Player.Record["home"].AsObject();
			var items = home["homeItems"].AsArray();
			foreach (var item in Data("farm")["homeItems"].AsArray())
			{
				if (items.Any(i => (int)i["id"] == (int)item["id"])) continue;
				var copy = item.DeepClone().AsObject();
				copy["uhi"] = null;
				items.Add(copy);
			}
			var moles = home["moleItems"].AsArray();
			foreach (var mole in Data("farm")["moleItems"].AsArray())
			{
				if (!moles.Any(m => (int)m["id"] == (int)mole["id"])) moles.Add(mole.DeepClone());
			}
			return home;
		}

		private IEnumerable<JsonNode> HomeItems()
		{
			return Home()["homeItems"].AsArray();
		}

		private JsonNode OwnedItem(int uhiId)
		{
			return HomeItems().FirstOrDefault(i => i["uhi"] != null && (int)i["uhi"]["id"] == uhiId);
		}

		/// <summary>Takes mana ("m", from my) or cookies ("gold", from myExt); false when there is not enough.</summary>
		private bool Pay(string currency, int amount)
		{
			var holder = currency == "m" ? Player.Record["my"] : Player.Record["myExt"];
			if ((int)holder[currency] < amount) return false;
			holder[currency] = (int)holder[currency] - amount;
			return true;
		}

		/// <summary>A new golem drawn from the catalog at pos, with its growth times from now.</summary>
		private JsonObject Plant(int pos)
		{
			var farm = Data("farm");
			var golems = farm["golems"].AsArray();
			var times = new JsonObject();
			foreach (var (stage, minutes) in farm["cropMinutes"].AsObject())
			{
				times[stage] = DateTime.Now.AddMinutes((int)minutes).ToString(FARM_TIME);
			}
			int ugcId = Home()["userGolemCurrents"].AsArray().Select(c => (int)c["ugcId"]).DefaultIfEmpty(0).Max() + 1;
			return new JsonObject {
				["ugcId"] = ugcId, ["pos"] = pos, ["golem"] = golems[Random.Shared.Next(golems.Count)].DeepClone(), ["times"] = times,
			};
		}
	}
}
