// The start: does the host's part as the game and its loader would, through the stand-in in stubs/,
// and prints what the mod's code computes. Entity values can be given as key=value arguments, and
// state= names the player's state for the dash, for example: amount=0.3 dash=false canDash=false
// respawnTime=2 state=RedDash.
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ForestHelper;
using Microsoft.Xna.Framework;
using Monocle;

// Register fills the module's settings, session and save data from the types the module declares
// and then calls Load, so all three are set before this line prints their types.
Everest.Register(new ForestHelperModule());
Console.WriteLine($"Loaded the module: {ForestHelperModule.Settings.GetType().Name}, {ForestHelperModule.Session.GetType().Name}, {ForestHelperModule.SaveData.GetType().Name}");

EntityData triggerData = new() { Name = "ForestHelper/ExtendInputBufferTrigger", ID = 1, Width = 16, Height = 16, Values = { ["amount"] = 0.25f, ["dash"] = true } };
// The block spans x 64 to 88 and y 0 to 16, with one node 48 pixels below. Its respawnTime of 3 s
// is shorter than the five seconds that the loop further down watches.
EntityData blockData = new() {
    Name = "ForestHelper/ReformDashBlock", ID = 2, Position = new(64f, 0f), Width = 24, Height = 16, Nodes = [new(64f, 48f)],
    Values = { ["tiletype"] = '3', ["canDash"] = true, ["respawnTime"] = 3f }
};
string dashState = "Normal";
// Each argument is split at its first '=', and pair[1] is read in both branches, so every argument
// needs an '='. A key the trigger data already holds (amount, dash) overrides it, and any other
// key lands in the block's values as a string, which EntityData's Float and Bool convert, so
// respawnTime=2 becomes 2f.
foreach (string argument in args) {
    string[] pair = argument.Split('=', 2);
    if (pair[0] == "state") {
        dashState = pair[1];
    } else {
        (triggerData.Values.ContainsKey(pair[0]) ? triggerData : blockData).Values[pair[0]] = pair[1];
    }
}

// Add and LoadEntity only queue entities, and the Run(1) below lets them join the level. The
// player starts at x -40, clear of the trigger (0 to 16) and of the block.
Level level = new();
Player player = new(new(-40f, 0f));
level.Add(player);
level.LoadEntity(triggerData, Vector2.Zero);
ReformDashBlock block = (ReformDashBlock) level.LoadEntity(blockData, Vector2.Zero);
Run(1);
Console.WriteLine($"Placed the block: {block.Width}x{block.Height} at {block.Position}, collidable {block.Collidable}");

// At (4, 2) the 8 by 11 player overlaps the 16 by 16 trigger, so the player's update in the next
// frame calls OnEnter. At x 30 it is past the trigger's right edge, so OnLeave follows.
player.Position = new(4f, 2f);
Run(1);
Console.WriteLine($"Walked into the trigger: jump buffer {Input.Jump.BufferTime}, dash buffer {Input.Dash.BufferTime}");
player.Position = new(30f, 2f);
Run(1);
Console.WriteLine($"Walked out: jump buffer {Input.Jump.BufferTime}, dash buffer {Input.Dash.BufferTime}");

// Normal maps to 0, and any other name is read by reflection as a Player constant, so RedDash
// gives StRedDash (1). A name with no such constant makes GetField return null and GetValue throw.
player.StateMachine.State = dashState == "Normal" ? 0 : (int) typeof(Player).GetField("St" + dashState).GetValue(null);
DashCollisionResults result = block.OnDashCollide(player, Vector2.UnitX);
Console.WriteLine($"Dashed into the block in state {dashState}: {result}, collidable {block.Collidable}");
player.StateMachine.State = 0;
// Each step is 30 frames of 1/60 s, which is half a second, for five seconds in all.
for (int step = 1; step <= 10; step++) {
    Run(30);
    Console.WriteLine($"  after {step * 0.5f:0.0} s: position {block.Position}, collidable {block.Collidable}");
}

player.StateMachine.State = Player.StDreamDash;
player.Speed = new(240f, 0f);
player.DashDir = Vector2.UnitX;
// The player is put inside the broken block's area while in the dream dash state, and the block
// reacts during the next frame's update.
player.Position = block.Position + new Vector2(4f, 2f);
Run(1);
Console.WriteLine($"Dream dashed into it: speed {player.Speed}, dash direction {player.DashDir}, collidable {block.Collidable}");
level.Render();
Console.WriteLine("Rendered the broken block with its spore textures");

// The session's DoNotLoad then holds this block's ID, so the LoadEntity call in the next print
// returns null.
block.RemoveAndFlagAsGone();
Run(1);
Console.WriteLine($"Removed for good: in the level {level.Entities.Contains(block)}, DoNotLoad [{string.Join(", ", level.Session.DoNotLoad)}], loaded again: {level.LoadEntity(blockData, Vector2.Zero) != null}");

player.Position = new(4f, 2f);
Run(1);
// End calls SceneEnd on every entity while the player is still inside the trigger, a case where
// OnLeave never runs.
level.End();
Console.WriteLine($"Scene ended with the player inside the trigger: jump buffer {Input.Jump.BufferTime}, dash buffer {Input.Dash.BufferTime}");

void Run(int frames) {
    for (int frame = 0; frame < frames; frame++) {
        level.Update();
    }
}
