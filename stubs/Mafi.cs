// A plain stand-in for the game, which can't be had here. It holds only the members that the mod
// calls, written from the mod's calls, so that the mod builds and the example can load it as the
// game would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Core.Economy;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Entities.Validators;
using Mafi.Core.Maintenance;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace Mafi {
  public readonly record struct Vector2i(int X, int Y) {
    public static Vector2i operator +(Vector2i a, Vector2i b) => new Vector2i(a.X + b.X, a.Y + b.Y);
  }

  public readonly record struct Option<T>(bool HasValue, T Value) {
    public static Option<T> Some(T value) => new Option<T>(true, value);
  }

  public static class Log {
    public static void Info(string message) => Console.WriteLine(message);
    public static void Error(string message) => Console.Error.WriteLine(message);
  }

  public sealed class DependencyResolver { }
}

namespace Mafi.Base {
  public static class Ids {
    public static class Buildings {
      public static readonly StaticEntityProto.ID FarmT1 = new("FarmT1");
      public static readonly StaticEntityProto.ID FarmT2 = new("FarmT2");
      public static readonly StaticEntityProto.ID FarmT3 = new("FarmT3");
      public static readonly StaticEntityProto.ID FarmT4 = new("FarmT4");
    }

    public static class Research {
      public static readonly ResearchNodeProto.ID BasicFarming = new("BasicFarming");
      public static readonly ResearchNodeProto.ID FarmingT2 = new("FarmingT2");
      public static readonly ResearchNodeProto.ID FarmingT3 = new("FarmingT3");
      public static readonly ResearchNodeProto.ID FarmingT4 = new("FarmingT4");
    }

    public static class Products {
      public static readonly ProductProto.ID Dirt = new("Dirt");
    }
  }
}

namespace Mafi.Base.Prototypes.Research {
  /// <summary>Research costs in months.</summary>
  public static class ResearchCosts {
    public const int BasicFarming = 2;
    public const int FarmingT2 = 4;
    public const int FarmingT3 = 8;
    public const int FarmingT4 = 12;
  }
}

namespace Mafi.Collections.ImmutableCollections {
  internal static class Placeholder { }
}

namespace Mafi.Serialization {
  internal static class Placeholder { }
}

namespace Mafi.Core.Prototypes {
  public abstract class Proto(Proto.ID id, Proto.Str strings) {
    public record ID(string Value);
    public sealed record Str(string Name, string DescShort);

    public abstract record Gfx {
      public static string GetGeneratedIconPathRoot(Proto proto) => "Assets/GeneratedIcons";
    }

    public ID Id { get; } = id;
    public Str Strings { get; } = strings;

    public static Str CreateStr(ID id, string name, string descShort) => new Str(name, descShort);
  }

  public sealed class ProductProto(ProductProto.ID id, Proto.Str strings) : Proto(id, strings) {
    public new sealed record ID(string Value) : Proto.ID(Value);
  }

  public sealed class ProtosDb {
    private readonly Dictionary<string, Proto> m_protos = new Dictionary<string, Proto>();

    public T GetOrThrow<T>(Proto.ID id) where T : Proto {
      if (m_protos.TryGetValue(id.Value, out Proto proto) && proto is T typed)
        return typed;
      throw new InvalidOperationException($"No proto '{id.Value}' of type {typeof(T).Name}.");
    }

    public T Add<T>(T proto) where T : Proto {
      m_protos.Add(proto.Id.Value, proto);
      return proto;
    }
  }
}

namespace Mafi.Core.Economy {
  public sealed record ProductQuantity(ProductProto Product, int Quantity);

  public sealed record AssetValue(IReadOnlyList<ProductQuantity> Products) {
    public static AssetValue FromProductId(ProductProto.ID productId, int quantity, ProtosDb db) =>
      new AssetValue(new[] { new ProductQuantity(db.GetOrThrow<ProductProto>(productId), quantity) });

    public AssetValue Add(AssetValue other) => new AssetValue(Products.Concat(other.Products)
      .GroupBy(q => q.Product)
      .Select(g => new ProductQuantity(g.Key, g.Sum(q => q.Quantity)))
      .ToArray());
  }
}

namespace Mafi.Core.Maintenance {
  public readonly struct MaintenanceCosts { }
}

namespace Mafi.Core.Entities {
  public sealed record EntityCosts(AssetValue Price, int Workers, int Electricity, MaintenanceCosts Maintenance) {
    public EntityCosts AddAllCosts(EntityCosts other) =>
      new EntityCosts(Price.Add(other.Price), Workers + other.Workers, Electricity + other.Electricity, Maintenance);
  }

  /// <summary>A request to place a building, on fertile ground or not.</summary>
  public sealed record LayoutEntityAddRequest(Proto Proto, bool IsOnFertileGround);
}

namespace Mafi.Core.Entities.Static {
  public abstract class StaticEntityProto(StaticEntityProto.ID id, Proto.Str strings) : Proto(id, strings) {
    public new sealed record ID(string Value) : Proto.ID(Value);
  }
}

namespace Mafi.Core.Entities.Static.Layout {
  public sealed record EntityLayout(string Pattern);
}

namespace Mafi.Core.Entities.Validators {
  public sealed record EntityValidationResult(bool IsSuccess, string Error) {
    public static readonly EntityValidationResult Success = new EntityValidationResult(true, null);
  }
}

namespace Mafi.Core.Buildings.Farms {
  public sealed class FarmProto(StaticEntityProto.ID id, Proto.Str strings, EntityLayout layout, EntityCosts costs,
      int waterCollectedPerDay, int fertilityReplenishPerDay, int yieldMultiplier, int demandsMultiplier,
      bool hasIrrigationAndFertilizerSupport, bool isGreenhouse, int waterEvaporationPerDay, FarmProto.Gfx graphics,
      int constructionDurationPerProduct) : StaticEntityProto(id, strings) {
    public new sealed record Gfx(string PrefabPath, Vector2i[] CropPositions, string SprinklerPrefabPath,
      string SprinklerSoundPath, Vector2i PrefabOrigin, Option<string> IconPath, string Color,
      bool HideBlockedPortsIcon, string[] VisualizedLayers, string[] Categories, bool UseInstancedRendering,
      bool UseSemiInstancedRendering, bool DisableEmptyChildrenStripping) : Proto.Gfx;

    public EntityLayout Layout { get; } = layout;
    public EntityCosts Costs { get; } = costs;
    public int WaterCollectedPerDay { get; } = waterCollectedPerDay;
    public int FertilityReplenishPerDay { get; } = fertilityReplenishPerDay;
    public int YieldMultiplier { get; } = yieldMultiplier;
    public int DemandsMultiplier { get; } = demandsMultiplier;
    public bool HasIrrigationAndFertilizerSupport { get; } = hasIrrigationAndFertilizerSupport;
    public bool IsGreenhouse { get; } = isGreenhouse;
    public int WaterEvaporationPerDay { get; } = waterEvaporationPerDay;
    public Gfx Graphics { get; } = graphics;
    public int ConstructionDurationPerProduct { get; } = constructionDurationPerProduct;
    public FarmProto NextTier { get; private set; }

    public void SetNextTier(FarmProto nextTier) => NextTier = nextTier;
  }

  /// <summary>The game's rule that a farm needs fertile ground.</summary>
  public sealed class FarmFertileGroundValidator {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EntityValidationResult CanAdd(LayoutEntityAddRequest addRequest) {
      if (addRequest.IsOnFertileGround)
        return EntityValidationResult.Success;
      return new EntityValidationResult(false, $"{addRequest.Proto.Id.Value} needs fertile ground.");
    }
  }
}

namespace Mafi.Core.Research {
  public sealed class ResearchNodeProto(ResearchNodeProto.ID id, Proto.Str strings, int costMonths,
      Vector2i gridPosition, IReadOnlyList<ResearchNodeProto> parents, IReadOnlyList<StaticEntityProto> unlockedEntities)
      : Proto(id, strings) {
    public new sealed record ID(string Value) : Proto.ID(Value);

    public int CostMonths { get; } = costMonths;
    public Vector2i GridPosition { get; } = gridPosition;
    public IReadOnlyList<ResearchNodeProto> Parents { get; } = parents;
    public IReadOnlyList<StaticEntityProto> UnlockedEntities { get; } = unlockedEntities;
  }

  public sealed class ResearchNodeProtoBuilder(ProtosDb db) {
    public State Start(string name, ResearchNodeProto.ID id, int costMonths, string translatorComment) =>
      new State(db, id, Proto.CreateStr(id, name, ""), costMonths);

    public sealed class State(ProtosDb db, ResearchNodeProto.ID id, Proto.Str strings, int costMonths) {
      private readonly List<ResearchNodeProto> m_parents = new List<ResearchNodeProto>();
      private readonly List<StaticEntityProto> m_unlocks = new List<StaticEntityProto>();
      private Vector2i m_gridPosition;

      public State AddLayoutEntityToUnlock(StaticEntityProto.ID entityId) {
        m_unlocks.Add(db.GetOrThrow<StaticEntityProto>(entityId));
        return this;
      }

      public State AddParents(params ResearchNodeProto[] parents) {
        m_parents.AddRange(parents);
        return this;
      }

      public State SetGridPosition(Vector2i position) {
        m_gridPosition = position;
        return this;
      }

      public ResearchNodeProto BuildAndAdd() =>
        db.Add(new ResearchNodeProto(id, strings, costMonths, m_gridPosition, m_parents, m_unlocks));
    }
  }
}

namespace Mafi.Core.Mods {
  public sealed record ModManifest(string Id);

  public sealed class ProtoRegistrator(ProtosDb db) {
    public ProtosDb PrototypesDb { get; } = db;
    public ResearchNodeProtoBuilder ResearchNodeProtoBuilder { get; } = new ResearchNodeProtoBuilder(db);
  }

  public abstract class DataOnlyMod(ModManifest manifest) {
    public ModManifest Manifest { get; } = manifest;

    public virtual void RegisterPrototypes(ProtoRegistrator registrator) { }

    public virtual void EarlyInit(DependencyResolver resolver) { }
  }
}

namespace Mafi.Localization {
  public sealed record LangInfo(string CultureInfoId);

  /// <summary>The game sets the language it runs in.</summary>
  public static class LocalizationManager {
    public static LangInfo CurrentLangInfo { get; set; } = new LangInfo(null);
  }
}
