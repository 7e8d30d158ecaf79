// The example start: it does the game's part and no more. It fills a ProtosDb with the game's own
// protos that the mod copies, loads the mod as the game would and prints what the mod did.
using System;
using System.Linq;
using AllTerrainFarm;
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Farms;
using Mafi.Core.Economy;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Entities.Validators;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Localization;

namespace AllTerrainFarm.Example {
  public static class Program {
    public static readonly StaticEntityProto.ID[] GameFarms =
      { Ids.Buildings.FarmT1, Ids.Buildings.FarmT2, Ids.Buildings.FarmT3, Ids.Buildings.FarmT4 };
    public static readonly StaticEntityProto.ID[] AnyTerrainFarms = {
      AllTerrainFarmMod.FarmT1AnyTerrain, AllTerrainFarmMod.FarmT2AnyTerrain,
      AllTerrainFarmMod.FarmT3AnyTerrain, AllTerrainFarmMod.FarmT4AnyTerrain };
    public static readonly ResearchNodeProto.ID[] GameResearch =
      { Ids.Research.BasicFarming, Ids.Research.FarmingT2, Ids.Research.FarmingT3, Ids.Research.FarmingT4 };
    public static readonly ResearchNodeProto.ID[] AnyTerrainResearch =
      Enumerable.Range(1, 4).Select(tier => new ResearchNodeProto.ID($"ResearchFarmT{tier}AnyTerrain")).ToArray();

    /// <summary>Builds the game's protos, then loads the mod into them as the game does.</summary>
    public static ProtosDb LoadGameWithMod() {
      ProtosDb db = new ProtosDb();
      db.Add(new ProductProto(Ids.Products.Dirt, Proto.CreateStr(Ids.Products.Dirt, "Dirt", "")));
      ProductProto.ID partsId = new ProductProto.ID("ConstructionParts");
      db.Add(new ProductProto(partsId, Proto.CreateStr(partsId, "Construction parts", "")));
      FarmProto previous = null;
      for (int i = 0; i < 4; i++) {
        int tier = i + 1;
        EntityCosts costs = new EntityCosts(AssetValue.FromProductId(Ids.Products.Dirt, 100 * tier, db), 10 * tier, 0, default)
          .AddAllCosts(new EntityCosts(AssetValue.FromProductId(partsId, 20 * tier, db), 0, 50 * i, default));
        FarmProto.Gfx gfx = new FarmProto.Gfx($"Prefabs/Farm{tier}.prefab", new[] { new Vector2i(tier, 2) }, "Prefabs/Sprinkler.prefab",
          "Sounds/Sprinkler", new Vector2i(0, tier), default, "#40A040", false, new[] { "Crops" }, new[] { "Food" }, true, false, tier > 2);
        FarmProto farm = db.Add(new FarmProto(GameFarms[i], Proto.CreateStr(GameFarms[i], $"Farm T{tier}", ""),
          new EntityLayout($"[{tier}{tier}][{tier}{tier}]"), costs, 5 * tier, 10 + tier, 100 + 25 * i, 100 + 10 * i,
          tier > 1, tier > 2, tier, gfx, 3 + tier));
        previous?.SetNextTier(farm);
        previous = farm;
        db.Add(new ResearchNodeProto(GameResearch[i], Proto.CreateStr(GameResearch[i], $"Farming T{tier}", ""),
          2 * tier, new Vector2i(10 * tier, 4), new ResearchNodeProto[0], new StaticEntityProto[] { farm }));
      }
      AllTerrainFarmMod mod = new AllTerrainFarmMod(new ModManifest("AllTerrainFarm"));
      mod.RegisterPrototypes(new ProtoRegistrator(db));
      mod.EarlyInit(new DependencyResolver());
      return db;
    }

    public static int DirtCost(FarmProto farm) =>
      farm.Costs.Price.Products.Where(q => q.Product.Id.Value == Ids.Products.Dirt.Value).Sum(q => q.Quantity);

    public static void Main(string[] args) {
      LocalizationManager.CurrentLangInfo = new LangInfo(args.Length > 0 ? args[0] : null);
      ProtosDb db = LoadGameWithMod();
      Console.WriteLine();
      for (int i = 0; i < 4; i++) {
        FarmProto copy = db.GetOrThrow<FarmProto>(AnyTerrainFarms[i]);
        FarmProto original = db.GetOrThrow<FarmProto>(GameFarms[i]);
        Console.WriteLine($"{copy.Id.Value}: {copy.Strings.Name}; Dirt {DirtCost(copy)} (original {DirtCost(original)}); " +
          $"next tier {copy.NextTier?.Id.Value ?? "none"}; icon {copy.Graphics.IconPath.Value}");
      }
      foreach (ResearchNodeProto.ID id in AnyTerrainResearch) {
        ResearchNodeProto node = db.GetOrThrow<ResearchNodeProto>(id);
        Console.WriteLine($"{id.Value}: {node.Strings.Name}; {node.CostMonths} months; parent {node.Parents[0].Id.Value}; " +
          $"grid ({node.GridPosition.X}, {node.GridPosition.Y}); unlocks {node.UnlockedEntities[0].Id.Value}");
      }
      FarmFertileGroundValidator validator = new FarmFertileGroundValidator();
      foreach (StaticEntityProto.ID id in GameFarms.Concat(AnyTerrainFarms)) {
        EntityValidationResult result = validator.CanAdd(new LayoutEntityAddRequest(db.GetOrThrow<FarmProto>(id), false));
        Console.WriteLine($"{id.Value} on ground that isn't fertile: {(result.IsSuccess ? "allowed" : "refused: " + result.Error)}");
      }
    }
  }
}
