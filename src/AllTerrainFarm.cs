/*
 * Adds four farm buildings that copy the game's four farm tiers, with a fixed amount of Dirt added
 * to their build cost, and registers one research node for each to unlock it. The copies are
 * linked into their own upgrade chain, and each research node sits under the matching base farming
 * research as its only parent. During early init, Harmony applies this assembly's patches once.
 * The patch intercepts the fertile-ground placement validator and reports success for the four
 * copied IDs, while every other building still goes through the normal check.
 */
using System;
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Research;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings.Farms;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Economy;
using Mafi.Core.Entities.Validators;
using Mafi.Core.Maintenance;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Localization;
using Mafi.Serialization;

namespace AllTerrainFarm {
  public sealed class AllTerrainFarmMod : DataOnlyMod {
    public const string HARMONY_ID = "com.seldabex.allterrainfarm";
    /// <summary>
    /// Added to each copy's construction cost and also interpolated into the descriptions, so the
    /// text shown to players always matches the real cost.
    /// </summary>
    public const int EXTRA_DIRT_COST = 250;

    /// <summary>
    /// Public so the validator patch can compare a placed prototype's ID string against these
    /// values.
    /// </summary>
    public static readonly StaticEntityProto.ID FarmT1AnyTerrain = new StaticEntityProto.ID("FarmT1_AnyTerrain");
    public static readonly StaticEntityProto.ID FarmT2AnyTerrain = new StaticEntityProto.ID("FarmT2_AnyTerrain");
    public static readonly StaticEntityProto.ID FarmT3AnyTerrain = new StaticEntityProto.ID("FarmT3_AnyTerrain");
    public static readonly StaticEntityProto.ID FarmT4AnyTerrain = new StaticEntityProto.ID("FarmT4_AnyTerrain");

    private static readonly ResearchNodeProto.ID ResearchFarmT1AnyTerrain = new ResearchNodeProto.ID("ResearchFarmT1AnyTerrain");
    private static readonly ResearchNodeProto.ID ResearchFarmT2AnyTerrain = new ResearchNodeProto.ID("ResearchFarmT2AnyTerrain");
    private static readonly ResearchNodeProto.ID ResearchFarmT3AnyTerrain = new ResearchNodeProto.ID("ResearchFarmT3AnyTerrain");
    private static readonly ResearchNodeProto.ID ResearchFarmT4AnyTerrain = new ResearchNodeProto.ID("ResearchFarmT4AnyTerrain");

    /// <summary>
    /// Static, so the patch guard holds across any number of mod instances. s_patched is set only
    /// after PatchAll returns, so a failed attempt is retried on the next EarlyInit.
    /// </summary>
    private static Harmony s_harmony;
    private static bool s_patched;

    public AllTerrainFarmMod(ModManifest manifest) : base(manifest) {
      Log.Info("AllTerrainFarm: constructed");
    }

    public override void RegisterPrototypes(ProtoRegistrator registrator) {
      ProtosDb db = registrator.PrototypesDb;

      // Each variant is read from the registered originals with GetOrThrow, so registration throws
      // if a base farm tier is absent from the database.
      FarmProto farmT1 = registerFarmVariant(db, Ids.Buildings.FarmT1, FarmT1AnyTerrain, tr("Farm (Any Terrain)", "Farm (beliebiger Untergrund)"), tr(
        $"A farm that can be built on any terrain, not just fertile ground. Costs {EXTRA_DIRT_COST} extra Dirt to build. Otherwise identical to the regular Farm.",
        $"Eine Farm, die sich auf jedem Untergrund bauen laesst, nicht nur auf fruchtbarem Boden. Kostet beim Bau {EXTRA_DIRT_COST} zusaetzliche Erde. Ansonsten identisch mit der normalen Farm."));
      FarmProto farmT2 = registerFarmVariant(db, Ids.Buildings.FarmT2, FarmT2AnyTerrain, tr("Irrigated Farm (Any Terrain)", "Bewaesserte Farm (beliebiger Untergrund)"), tr(
        $"An irrigated farm that can be built on any terrain, not just fertile ground. Costs {EXTRA_DIRT_COST} extra Dirt to build. Otherwise identical to the regular Irrigated Farm.",
        $"Eine bewaesserte Farm, die sich auf jedem Untergrund bauen laesst, nicht nur auf fruchtbarem Boden. Kostet beim Bau {EXTRA_DIRT_COST} zusaetzliche Erde. Ansonsten identisch mit der normalen Bewaesserten Farm."));
      FarmProto farmT3 = registerFarmVariant(db, Ids.Buildings.FarmT3, FarmT3AnyTerrain, tr("Greenhouse (Any Terrain)", "Gewaechshaus (beliebiger Untergrund)"), tr(
        $"A greenhouse that can be built on any terrain, not just fertile ground. Costs {EXTRA_DIRT_COST} extra Dirt to build. Otherwise identical to the regular Greenhouse.",
        $"Ein Gewaechshaus, das sich auf jedem Untergrund bauen laesst, nicht nur auf fruchtbarem Boden. Kostet beim Bau {EXTRA_DIRT_COST} zusaetzliche Erde. Ansonsten identisch mit dem normalen Gewaechshaus."));
      FarmProto farmT4 = registerFarmVariant(db, Ids.Buildings.FarmT4, FarmT4AnyTerrain, tr("Greenhouse II (Any Terrain)", "Gewaechshaus II (beliebiger Untergrund)"), tr(
        $"An upgraded greenhouse that can be built on any terrain, not just fertile ground. Costs {EXTRA_DIRT_COST} extra Dirt to build. Otherwise identical to the regular Greenhouse II.",
        $"Ein verbessertes Gewaechshaus, das sich auf jedem Untergrund bauen laesst, nicht nur auf fruchtbarem Boden. Kostet beim Bau {EXTRA_DIRT_COST} zusaetzliche Erde. Ansonsten identisch mit dem normalen Gewaechshaus II."));

      // The copies are chained only to each other, so an any-terrain farm upgrades to the next
      // any-terrain tier; T4 gets no next tier here.
      farmT1.SetNextTier(farmT2);
      farmT2.SetNextTier(farmT3);
      farmT3.SetNextTier(farmT4);

      // Research time reuses the base game's cost constant for the matching tier.
      registerResearchVariant(registrator, Ids.Research.BasicFarming, ResearchFarmT1AnyTerrain, FarmT1AnyTerrain,
        tr("Farming (Any Terrain)", "Landwirtschaft (beliebiger Untergrund)"), ResearchCosts.BasicFarming);
      registerResearchVariant(registrator, Ids.Research.FarmingT2, ResearchFarmT2AnyTerrain, FarmT2AnyTerrain,
        tr("Irrigated Farms (Any Terrain)", "Bewaesserte Farmen (beliebiger Untergrund)"), ResearchCosts.FarmingT2);
      registerResearchVariant(registrator, Ids.Research.FarmingT3, ResearchFarmT3AnyTerrain, FarmT3AnyTerrain,
        tr("Greenhouse (Any Terrain)", "Gewaechshaus (beliebiger Untergrund)"), ResearchCosts.FarmingT3);
      registerResearchVariant(registrator, Ids.Research.FarmingT4, ResearchFarmT4AnyTerrain, FarmT4AnyTerrain,
        tr("Greenhouse II (Any Terrain)", "Gewaechshaus II (beliebiger Untergrund)"), ResearchCosts.FarmingT4);
    }

    public override void EarlyInit(DependencyResolver resolver) {
      base.EarlyInit(resolver);
      applyPatchesOnce();
    }

    /// <summary>
    /// The choice is made once, when the strings are built at registration. Any culture ID starting
    /// with "de", such as "de-DE" or "de-AT", gets German; a null ID becomes empty and falls
    /// through to English.
    /// </summary>
    private static string tr(string en, string de) {
      string localeId = LocalizationManager.CurrentLangInfo.CultureInfoId ?? "";
      if (localeId.StartsWith("de", StringComparison.OrdinalIgnoreCase))
        return de;
      return en;
    }

    private static FarmProto registerFarmVariant(ProtosDb db, StaticEntityProto.ID originalId,
        StaticEntityProto.ID newId, string name, string descShort) {
      FarmProto original = db.GetOrThrow<FarmProto>(originalId);

      FarmProto.Gfx originalGfx = original.Graphics;
      // Points at the original's generated icon, for example root + "/LayoutEntity/FarmT1.png", so
      // each copy shows the same icon as its source.
      string iconPath = Proto.Gfx.GetGeneratedIconPathRoot(original) + "/LayoutEntity/" + originalId.Value + ".png";
      // Every graphics field is carried over unchanged except the icon path.
      FarmProto.Gfx gfx = new FarmProto.Gfx(
        originalGfx.PrefabPath,
        originalGfx.CropPositions,
        originalGfx.SprinklerPrefabPath,
        originalGfx.SprinklerSoundPath,
        originalGfx.PrefabOrigin,
        Option<string>.Some(iconPath),
        originalGfx.Color,
        originalGfx.HideBlockedPortsIcon,
        originalGfx.VisualizedLayers,
        originalGfx.Categories,
        originalGfx.UseInstancedRendering,
        originalGfx.UseSemiInstancedRendering,
        originalGfx.DisableEmptyChildrenStripping);

      // All other parts of this cost are zero or default, so AddAllCosts changes only the Dirt
      // amount in the original's costs.
      EntityCosts extraDirt = new EntityCosts(AssetValue.FromProductId(Ids.Products.Dirt, EXTRA_DIRT_COST, db), 0, 0, default(MaintenanceCosts));
      EntityCosts costs = original.Costs.AddAllCosts(extraDirt);

      // Layout, water, fertility, yield, demand and greenhouse settings come straight from the
      // original; only the ID, name, description and costs differ.
      FarmProto copy = new FarmProto(
        newId,
        Proto.CreateStr(newId, name, descShort),
        original.Layout,
        costs,
        original.WaterCollectedPerDay,
        original.FertilityReplenishPerDay,
        original.YieldMultiplier,
        original.DemandsMultiplier,
        original.HasIrrigationAndFertilizerSupport,
        original.IsGreenhouse,
        original.WaterEvaporationPerDay,
        gfx,
        original.ConstructionDurationPerProduct);

      // The prototype returned by Add is what RegisterPrototypes uses to set up the upgrade chain.
      return db.Add(copy);
    }

    private static void registerResearchVariant(ProtoRegistrator registrator,
        ResearchNodeProto.ID originalResearchId, ResearchNodeProto.ID newResearchId,
        StaticEntityProto.ID buildingToUnlock, string name, int costMonths) {
      ResearchNodeProto original = registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(originalResearchId);

      // Each new node is placed at a fixed offset of (0, 16) from the research node it branches
      // from.
      Vector2i gridPosition = original.GridPosition + new Vector2i(0, 16);

      // The last argument is a note for translators, not displayed text. With the original node as
      // its only parent, the new node opens once that original research is done.
      registrator.ResearchNodeProtoBuilder.Start(name, newResearchId, costMonths,
            "title of a research node in the research tree")
          .AddLayoutEntityToUnlock(buildingToUnlock)
          .AddParents(original)
          .SetGridPosition(gridPosition)
          .BuildAndAdd();
    }

    private static void applyPatchesOnce() {
      if (s_patched)
        return;
      // Errors are logged rather than rethrown, so the mod keeps loading. Without the patch, the
      // copied farms still fail the fertile-ground check.
      try {
        s_harmony = new Harmony(HARMONY_ID);
        s_harmony.PatchAll(typeof(AllTerrainFarmMod).Assembly);
        s_patched = true;
        Log.Info("AllTerrainFarm: Harmony patches applied.");
      }
      catch (Exception e) {
        Log.Error($"AllTerrainFarm: failed to apply Harmony patches: {e}");
      }
    }
  }

  /// <summary>
  /// Targets the validator's CanAdd method, which is called when a layout entity is about to be
  /// placed.
  /// </summary>
  [HarmonyPatch(typeof(FarmFertileGroundValidator), nameof(FarmFertileGroundValidator.CanAdd))]
  internal static class FarmFertileGroundValidatorPatch {
    [HarmonyPrefix]
    private static bool Prefix(LayoutEntityAddRequest addRequest, ref EntityValidationResult __result) {
      if (!isAnyTerrainFarmId(addRequest.Proto.Id.Value))
        return true;
      __result = EntityValidationResult.Success;
      return false;
    }

    /// <summary>
    /// IDs are compared by their string values, so only the four copied farms bypass the check; the
    /// base farms are unaffected.
    /// </summary>
    private static bool isAnyTerrainFarmId(string idValue) {
      return idValue == AllTerrainFarmMod.FarmT1AnyTerrain.Value ||
             idValue == AllTerrainFarmMod.FarmT2AnyTerrain.Value ||
             idValue == AllTerrainFarmMod.FarmT3AnyTerrain.Value ||
             idValue == AllTerrainFarmMod.FarmT4AnyTerrain.Value;
    }
  }
}
