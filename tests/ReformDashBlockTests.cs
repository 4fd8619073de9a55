/*
 * Exercises the dash block through a level with one player: loading it, breaking it by dash or
 * dream dash, and reforming after respawnTime. It also covers travelling to a node while ridden
 * and being flagged so the level never loads it again. Most cases start from Host.Place, whose
 * block spans x 0 to 24 and y 0 to 16 with the player away at x -40, so each test moves the player
 * or calls OnDashCollide itself.
 */
using Celeste;
using Celeste.Mod.ForestHelper;
using Microsoft.Xna.Framework;
using Xunit;

namespace ForestHelper.Tests;

[Collection("Host")]
public class ReformDashBlockTests {
    /// <summary>
    /// One node 48 pixels straight below the block's start.
    /// </summary>
    private static readonly Vector2 node = new(0f, 48f);

    [Fact]
    public void Loaded_block_is_solid_at_its_size_and_offset() {
        Level level = Host.NewLevel(out _);
        ReformDashBlock block = (ReformDashBlock) level.LoadEntity(Host.Block(), new(100f, 8f));
        level.Update();
        Assert.Contains(block, level.Entities);
        Assert.True(block.Collidable);
        Assert.Equal(new Vector2(100f, 8f), block.Position);
        Assert.Equal((24f, 16f), (block.Width, block.Height));
    }

    [Fact]
    public void Block_placed_over_the_player_is_gone_after_the_first_frame() {
        Level level = Host.NewLevel(out Player player);
        // The 8 by 11 player at (100, 4) lies inside the block's area of x 96 to 120 and y 0 to
        // 16.
        player.Position = new(100f, 4f);
        ReformDashBlock block = (ReformDashBlock) level.LoadEntity(Host.Block(), new(96f, 0f));
        level.Update();
        Assert.DoesNotContain(block, level.Entities);
    }

    [Fact]
    public void Dash_breaks_it_and_rebounds() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block());
        Assert.Equal(DashCollisionResults.Rebound, block.OnDashCollide(player, Vector2.UnitX));
        level.Update();
        Assert.False(block.Collidable);
        Assert.Contains(level.Entities, entity => entity is Debris);
    }

    [Fact]
    public void Without_canDash_a_plain_dash_bounces_and_a_red_dash_breaks_it() {
        (_, Player player, ReformDashBlock block) = Host.Place(Host.Block(canDash: false));
        Assert.Equal(DashCollisionResults.Bounce, block.OnDashCollide(player, Vector2.UnitX));
        Assert.True(block.Collidable);

        // In StRedDash the same call breaks the block even though canDash is false.
        player.StateMachine.State = Player.StRedDash;
        Assert.Equal(DashCollisionResults.Rebound, block.OnDashCollide(player, Vector2.UnitX));
        Assert.False(block.Collidable);
    }

    [Fact]
    public void Reforms_once_respawnTime_has_passed() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block());
        block.OnDashCollide(player, Vector2.UnitX);
        // Host.Block's respawnTime defaults to 1 s. After 0.9 s (54 frames) the block is still
        // broken, and 0.2 s more makes 66 frames, past that time.
        level.Run(0.9f);
        Assert.False(block.Collidable);
        level.Run(0.2f);
        Assert.True(block.Collidable);
    }

    [Fact]
    public void Waits_to_reform_while_the_player_or_a_solid_is_inside() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block());
        block.OnDashCollide(player, Vector2.UnitX);
        // At (4, 2) the player overlaps the block's area, so 1.5 s, past the 1 s respawnTime,
        // still leaves it broken.
        player.Position = new(4f, 2f);
        level.Run(1.5f);
        Assert.False(block.Collidable);

        player.Position = new(-40f, 0f);
        Solid solid = new(new(8f, 0f), 8f, 8f, safe: false);
        level.Add(solid);
        level.Run(0.1f);
        Assert.False(block.Collidable);

        // RemoveSelf only queues the solid, and the next Update removes it before the entities
        // update, so the block reforms in that same frame.
        solid.RemoveSelf();
        level.Update();
        Assert.True(block.Collidable);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Dream_dash_into_it_reverses_the_player_and_breaks_it(bool tunnel) {
        // After the export, the module's imported dream tunnel state returns 25, so both states in
        // the theory count as dream dashes. The export is static and is not undone.
        Host.ExportDreamTunnelDashState();
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block());
        player.StateMachine.State = tunnel ? DashStates.DreamTunnelDashState : Player.StDreamDash;
        player.Speed = new(240f, -60f);
        player.DashDir = new(0.8f, -0.6f);
        player.Position = new(4f, 2f);
        level.Update();
        // Both vectors are negated, so speed (240, -60) becomes (-240, 60).
        Assert.Equal(new Vector2(-240f, 60f), player.Speed);
        Assert.Equal(new Vector2(-0.8f, 0.6f), player.DashDir);
        Assert.False(block.Collidable);
    }

    [Fact]
    public void Ridden_block_travels_to_its_node_and_back_with_its_path_renderer() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block(nodes: node));
        // The three entities are the player, the block and its path renderer.
        Assert.Equal(3, level.Entities.Count);
        // The player's bottom, -11 + 11 = 0, equals the block's top, and x 4 to 12 lies within it,
        // so the block has a rider for this frame.
        player.Position = new(4f, -11f);
        level.Update();
        player.Position = new(-40f, 0f);
        level.Run(0.7f);
        Assert.Equal(node, block.Position);
        level.Run(2.6f);
        Assert.Equal(Vector2.Zero, block.Position);

        block.RemoveSelf();
        level.Update();
        // Removing the block also took its path renderer out, leaving only the player.
        Assert.Same(player, Assert.Single(level.Entities));
    }

    [Fact]
    public void A_break_during_a_trip_starts_no_second_trip() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block(respawnTime: 0.2f, nodes: node));
        // After this break the block reaches the node 0.7 s later, and respawnTime 0.2 s lets it
        // reform on the way.
        block.OnDashCollide(player, Vector2.UnitY);
        level.Run(0.7f);
        Assert.Equal(node, block.Position);

        // A second break at the node. After 3.7 s more the block is back at its start rather than
        // setting out again.
        block.OnDashCollide(player, Vector2.UnitY);
        level.Run(3.7f);
        Assert.Equal(Vector2.Zero, block.Position);
    }

    [Fact]
    public void RemoveAndFlagAsGone_keeps_the_level_from_loading_it_again() {
        EntityData data = Host.Block();
        (Level level, _, ReformDashBlock block) = Host.Place(data);
        block.RemoveAndFlagAsGone();
        level.Update();
        Assert.DoesNotContain(block, level.Entities);
        // The entry pairs the session's level name with the data's ID 7.
        Assert.Contains(new EntityID(level.Session.Level, data.ID), level.Session.DoNotLoad);
        Assert.Null(level.LoadEntity(data, Vector2.Zero));
    }

    [Fact]
    public void Broken_block_renders_with_its_spore_textures_and_cogs() {
        (Level level, Player player, ReformDashBlock block) = Host.Place(Host.Block(nodes: node));
        block.OnDashCollide(player, Vector2.UnitX);
        level.Update();
        // The test has no assertion, so it passes if rendering the broken block throws nothing.
        // That needs every texture the block asks GFX.Game for to exist as a PNG under
        // Graphics/Atlases/Gameplay.
        level.Render();
    }
}
