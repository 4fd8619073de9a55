using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ForestHelper;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;
using Xunit;

namespace ForestHelper.Tests;

/// <summary>
/// The loader registers the mod once at start-up, before any other mod has exported its dash states.
/// </summary>
public class LoadedMod {
    public Func<int> DreamTunnelDashStateAtStartUp;

    public LoadedMod() {
        Everest.Register(new ForestHelperModule());
        DreamTunnelDashStateAtStartUp = ForestHelperModule.CommunalHelperInterop.GetDreamTunnelDashState;
    }
}

// One collection, so that tests sharing the input buttons and the imported delegate never race.
[CollectionDefinition("Host", DisableParallelization = true)]
public class HostCollection : ICollectionFixture<LoadedMod> {
}

/// <summary>
/// Another mod exporting its dash states under the name the module imports.
/// </summary>
[ModExportName("CommunalHelper.DashStates")]
public static class DashStates {
    public const int DreamTunnelDashState = 25;

    public static int GetDreamTunnelDashState() => DreamTunnelDashState;
}

public static class Host {
    public static void ExportDreamTunnelDashState() {
        typeof(DashStates).ModInterop();
        ForestHelperModule.Instance.Load();
    }

    public static Level NewLevel(out Player player) {
        Level level = new();
        level.Add(player = new(new(-40f, 0f)));
        return level;
    }

    public static void Run(this Level level, float seconds) {
        for (int frame = 0; frame < Math.Round(seconds / Engine.DeltaTime); frame++) {
            level.Update();
        }
    }

    public static EntityData Block(bool canDash = true, float respawnTime = 1f, params Vector2[] nodes) {
        return new() {
            Name = "ForestHelper/ReformDashBlock", ID = 7, Width = 24, Height = 16, Nodes = nodes,
            Values = { ["tiletype"] = '3', ["canDash"] = canDash, ["respawnTime"] = respawnTime }
        };
    }

    /// <summary>
    /// A level with the player away from the block, after the frame in which the block joins it.
    /// </summary>
    public static (Level, Player, ReformDashBlock) Place(EntityData data) {
        Level level = NewLevel(out Player player);
        ReformDashBlock block = (ReformDashBlock) level.LoadEntity(data, Vector2.Zero);
        level.Update();
        return (level, player, block);
    }
}
