using System;
using System.Linq;
using AllTerrainFarm;
using AllTerrainFarm.Example;
using HarmonyLib;
using Mafi;
using Mafi.Base.Prototypes.Research;
using Mafi.Core.Buildings.Farms;
using Mafi.Core.Entities;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Localization;
using Xunit;

namespace AllTerrainFarm.Tests {
  // One class: the mod's patch state and the game's language are static.
  public class AllTerrainFarmTests {
    private static ProtosDb load(string cultureId = "en-US") {
      LocalizationManager.CurrentLangInfo = new LangInfo(cultureId);
      return Program.LoadGameWithMod();
    }

    [Fact]
    public void CopiesEachFarmWithItsValuesIconAndExtraDirt() {
      ProtosDb db = load();
      for (int i = 0; i < 4; i++) {
        FarmProto original = db.GetOrThrow<FarmProto>(Program.GameFarms[i]);
        FarmProto copy = db.GetOrThrow<FarmProto>(Program.AnyTerrainFarms[i]);
        Assert.Equal(original.Graphics with { IconPath = Option<string>.Some($"Assets/GeneratedIcons/LayoutEntity/FarmT{i + 1}.png") }, copy.Graphics);
        Assert.Equal(
          (original.Layout, original.WaterCollectedPerDay, original.FertilityReplenishPerDay, original.YieldMultiplier,
            original.DemandsMultiplier, original.HasIrrigationAndFertilizerSupport, original.IsGreenhouse,
            original.WaterEvaporationPerDay, original.ConstructionDurationPerProduct),
          (copy.Layout, copy.WaterCollectedPerDay, copy.FertilityReplenishPerDay, copy.YieldMultiplier,
            copy.DemandsMultiplier, copy.HasIrrigationAndFertilizerSupport, copy.IsGreenhouse,
            copy.WaterEvaporationPerDay, copy.ConstructionDurationPerProduct));
        Assert.Equal(Program.DirtCost(original) + AllTerrainFarmMod.EXTRA_DIRT_COST, Program.DirtCost(copy));
        Assert.Equal(original.Costs.Price.Products.Where(q => q.Product.Id.Value != "Dirt"),
          copy.Costs.Price.Products.Where(q => q.Product.Id.Value != "Dirt"));
        Assert.Equal((original.Costs.Workers, original.Costs.Electricity), (copy.Costs.Workers, copy.Costs.Electricity));
        Assert.NotEqual(original.Strings, copy.Strings);
      }
    }

    [Fact]
    public void ChainsUpgradesAmongTheCopies() {
      ProtosDb db = load();
      FarmProto[] copies = Program.AnyTerrainFarms.Select(id => db.GetOrThrow<FarmProto>(id)).ToArray();
      Assert.Equal(new[] { copies[1], copies[2], copies[3], null }, copies.Select(copy => copy.NextTier));
    }

    [Fact]
    public void AddsAResearchNodeBelowEachGameNode() {
      ProtosDb db = load();
      int[] months = { ResearchCosts.BasicFarming, ResearchCosts.FarmingT2, ResearchCosts.FarmingT3, ResearchCosts.FarmingT4 };
      for (int i = 0; i < 4; i++) {
        ResearchNodeProto parent = db.GetOrThrow<ResearchNodeProto>(Program.GameResearch[i]);
        ResearchNodeProto node = db.GetOrThrow<ResearchNodeProto>(Program.AnyTerrainResearch[i]);
        Assert.Equal(new[] { parent }, node.Parents);
        Assert.Equal(parent.GridPosition + new Vector2i(0, 16), node.GridPosition);
        Assert.Equal(months[i], node.CostMonths);
        Assert.Equal(new[] { db.GetOrThrow<FarmProto>(Program.AnyTerrainFarms[i]) }, node.UnlockedEntities);
      }
    }

    [Theory]
    [InlineData("de-DE", "Farm (beliebiger Untergrund)")]
    [InlineData("DE", "Farm (beliebiger Untergrund)")]
    [InlineData("en-GB", "Farm (Any Terrain)")]
    [InlineData(null, "Farm (Any Terrain)")]
    public void PicksTextsByTheGamesLanguage(string cultureId, string name) {
      ProtosDb db = load(cultureId);
      Assert.Equal(name, db.GetOrThrow<FarmProto>(AllTerrainFarmMod.FarmT1AnyTerrain).Strings.Name);
    }

    [Fact]
    public void OnlyTheCopiesSkipTheFertileGroundCheckAndPatchesApplyOnce() {
      load();
      ProtosDb db = load();
      FarmFertileGroundValidator validator = new FarmFertileGroundValidator();
      foreach (var id in Program.GameFarms)
        Assert.False(validator.CanAdd(new LayoutEntityAddRequest(db.GetOrThrow<FarmProto>(id), false)).IsSuccess);
      foreach (var id in Program.AnyTerrainFarms)
        Assert.True(validator.CanAdd(new LayoutEntityAddRequest(db.GetOrThrow<FarmProto>(id), false)).IsSuccess);
      Patches patches = Harmony.GetPatchInfo(typeof(FarmFertileGroundValidator).GetMethod(nameof(FarmFertileGroundValidator.CanAdd)));
      Assert.Equal(AllTerrainFarmMod.HARMONY_ID, Assert.Single(patches.Prefixes).owner);
    }

    [Fact]
    public void RegisterPrototypesThrowsWhenTheGamesFarmsAreMissing() {
      AllTerrainFarmMod mod = new AllTerrainFarmMod(new ModManifest("AllTerrainFarm"));
      Assert.Throws<InvalidOperationException>(() => mod.RegisterPrototypes(new ProtoRegistrator(new ProtosDb())));
    }
  }
}
