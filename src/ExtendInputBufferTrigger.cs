using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using static Celeste.Mod.ForestHelper.ForestHelperModule;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ForestHelper;

// a custom trigger where, when you enter the trigger,
// the jump (and dash) input buffer time gets increased, so late jumps/dashes are more forgiving.
[CustomEntity("ForestHelper/ExtendInputBufferTrigger")]
public class ExtendInputBufferTrigger : Trigger {
    /// <summary>
    /// Buffer time in seconds applied to the jump input, and to dash when dash is set, while the
    /// player is inside.
    /// </summary>
    private float amount;
    private bool dash;

    public ExtendInputBufferTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        amount = data.Float("amount");
        dash = data.Bool("dash");
    }

    public override void OnEnter(Player player) {
        base.OnEnter(player);
        Input.Jump.BufferTime = amount;
        if (dash) {
            Input.Dash.BufferTime = amount;
        }
    }

    public override void OnLeave(Player player) {
        base.OnLeave(player);
        // Entering sets the buffer, so leaving must put it back or the longer buffer stays for the
        // rest of the level.
        Input.Jump.BufferTime = 0.08f;
        if (dash) {
            Input.Dash.BufferTime = 0.08f;
        }
    }

    public override void SceneEnd(Scene scene) {
        base.SceneEnd(scene);
        // Also reset when the scene ends, since OnLeave may not run if the player is still inside
        // when the level unloads.
        Input.Jump.BufferTime = 0.08f;
        if (dash) {
            Input.Dash.BufferTime = 0.08f;
        }
    }

    public override void Removed(Scene scene) {
        base.Removed(scene);
        // The room reloading after a death removes the trigger without OnLeave or SceneEnd.
        Input.Jump.BufferTime = 0.08f;
        if (dash) {
            Input.Dash.BufferTime = 0.08f;
        }
    }
}
