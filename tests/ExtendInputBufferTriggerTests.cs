/*
 * Checks that the trigger raises the jump buffer to its amount of 0.25 while the player overlaps
 * it, and raises the dash buffer too when its dash value is set. It also checks that both buffers
 * go back to the 0.08 default when the player leaves, when the scene ends and when the trigger is
 * removed. Every case starts from the helper below, which runs one frame so that the player's
 * update calls OnEnter.
 */
using Celeste;
using Celeste.Mod.ForestHelper;
using Microsoft.Xna.Framework;
using Xunit;

namespace ForestHelper.Tests;

[Collection("Host")]
public class ExtendInputBufferTriggerTests {
    private static Level LevelWithPlayerInside(bool dash, out Player player) {
        Level level = Host.NewLevel(out player);
        EntityData data = new() { Name = "ForestHelper/ExtendInputBufferTrigger", Width = 16, Height = 16, Values = { ["amount"] = 0.25f, ["dash"] = dash } };
        level.LoadEntity(data, Vector2.Zero);
        player.Position = new(4f, 2f);
        level.Update();
        return level;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Walking_in_sets_the_buffers_and_walking_out_puts_them_back(bool dash) {
        Level level = LevelWithPlayerInside(dash, out Player player);
        Assert.Equal(0.25f, Input.Jump.BufferTime);
        // With dash false the dash buffer keeps its 0.08 default even while the player is inside.
        Assert.Equal(dash ? 0.25f : 0.08f, Input.Dash.BufferTime);

        player.Position = new(-40f, 0f);
        level.Update();
        Assert.Equal(0.08f, Input.Jump.BufferTime);
        Assert.Equal(0.08f, Input.Dash.BufferTime);
    }

    [Fact]
    public void Scene_ending_with_the_player_inside_puts_the_buffers_back() {
        Level level = LevelWithPlayerInside(true, out _);
        level.End();
        Assert.Equal(0.08f, Input.Jump.BufferTime);
        Assert.Equal(0.08f, Input.Dash.BufferTime);
    }

    [Fact]
    public void Room_reloading_with_the_player_inside_puts_the_buffers_back() {
        Level level = LevelWithPlayerInside(true, out _);
        // Remove only queues the trigger, and the Update that follows takes it out of the level
        // and calls its Removed.
        level.Remove(level.Tracker.GetEntity<ExtendInputBufferTrigger>());
        level.Update();
        Assert.Equal(0.08f, Input.Jump.BufferTime);
        Assert.Equal(0.08f, Input.Dash.BufferTime);
    }
}
