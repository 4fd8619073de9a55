// Stand-in for the game that hosts the mod: the level, its player, solids and triggers, loading
// entities from their data, and the game's art, sound and input, which do nothing here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public readonly record struct EntityID(string Level, int ID);

public class EntityData {
    public string Name;
    public int ID;
    public Vector2 Position;
    public int Width;
    public int Height;
    public Vector2[] Nodes = [];
    public Dictionary<string, object> Values = new();

    public char Char(string key, char defaultValue) {
        return Values.TryGetValue(key, out object value) ? value.ToString()[0] : defaultValue;
    }

    public bool Bool(string key, bool defaultValue = false) {
        return Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value) : defaultValue;
    }

    public float Float(string key, float defaultValue = 0f) {
        return Values.TryGetValue(key, out object value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    }
}

public class MapData {
    public Rectangle TileBounds;
}

public class Session {
    public string Level = "a";
    public MapData MapData = new();
    public HashSet<EntityID> DoNotLoad = new();
}

public class Level : Scene {
    public Session Session = new();
    public VirtualMap<char> SolidsData = new();
    public DisplacementRenderer Displacement = new();
    public ParticleSystem Particles = new();
    public ParticleSystem ParticlesBG = new();

    /// <summary>
    /// Creates the entity whose [CustomEntity] id is the data's name, from a registered mod, and
    /// adds it; null when its id is in DoNotLoad.
    /// </summary>
    public Entity LoadEntity(EntityData data, Vector2 offset) {
        EntityID id = new(Session.Level, data.ID);
        if (Session.DoNotLoad.Contains(id)) {
            return null;
        }

        Type type = Everest.Modules.SelectMany(module => module.GetType().Assembly.GetTypes())
            .First(candidate => candidate.GetCustomAttribute<CustomEntityAttribute>()?.ID == data.Name);
        ConstructorInfo withID = type.GetConstructor([typeof(EntityData), typeof(Vector2), typeof(EntityID)]);
        Entity entity = (Entity) (withID != null ? withID.Invoke([data, offset, id]) : Activator.CreateInstance(type, data, offset));
        Add(entity);
        return entity;
    }

    /// <summary>
    /// Does nothing here, while the game's Level.Shake shakes the camera.
    /// </summary>
    public void Shake() {
    }
}

public class Player : Entity {
    public const int StRedDash = 1, StSummitLaunch = 2, StDreamDash = 3;

    public StateMachine StateMachine = new();
    public Vector2 Speed;
    public Vector2 DashDir;

    public Player(Vector2 position) : base(position) {
        Width = 8f;
        Height = 11f;
    }

    /// <summary>
    /// Tells each trigger that the player has started or stopped overlapping it.
    /// </summary>
    public override void Update() {
        base.Update();
        foreach (Trigger trigger in Scene.Entities.OfType<Trigger>().ToArray()) {
            bool inside = CollideCheck(trigger);
            if (inside && !trigger.PlayerIsInside) {
                trigger.OnEnter(this);
            } else if (!inside && trigger.PlayerIsInside) {
                trigger.OnLeave(this);
            }
        }
    }
}

public class Trigger : Entity {
    public bool PlayerIsInside;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Width = data.Width;
        Height = data.Height;
    }

    public virtual void OnEnter(Player player) {
        PlayerIsInside = true;
    }

    public virtual void OnLeave(Player player) {
        PlayerIsInside = false;
    }
}

public enum DashCollisionResults {
    Bounce,
    Rebound
}

public class Solid : Entity {
    public Func<Player, Vector2, DashCollisionResults> OnDashCollide;
    public int SurfaceSoundIndex;
    public bool StopPlayerRunIntoAnimation;
    private float shakeTimer;
    private Vector2 shakeOffset;

    public Solid(Vector2 position, float width, float height, bool safe) : base(position) {
        Width = width;
        Height = height;
    }

    /// <summary>
    /// While shaking, OnShake gets the change of a small random offset each frame, and a last call
    /// brings it back to zero.
    /// </summary>
    public override void Update() {
        base.Update();
        if (shakeTimer > 0f) {
            shakeTimer -= Engine.DeltaTime;
            Vector2 offset = shakeTimer > 0f ? new(Calc.Random.Next(-1, 2), Calc.Random.Next(-1, 2)) : Vector2.Zero;
            OnShake(offset - shakeOffset);
            shakeOffset = offset;
        }
    }

    public void StartShaking(float time) {
        shakeTimer = time;
    }

    public virtual void OnShake(Vector2 amount) {
    }

    public bool HasPlayerRider() {
        Player player = Scene.Tracker.GetEntity<Player>();
        return player != null && player.Bottom == Y && player.Right > X && player.X < Right;
    }

    /// <summary>
    /// Only sets Position here, while the game's Solid.MoveTo also carries riding actors and pushes
    /// those in its way.
    /// </summary>
    public void MoveTo(Vector2 position) {
        Position = position;
    }

    /// <summary>
    /// This method and the next do nothing here, while the game's Solid turns the static movers
    /// attached to it on and off.
    /// </summary>
    public void EnableStaticMovers() {
    }

    public void DisableStaticMovers() {
    }
}

public static class SurfaceIndex {
    public static Dictionary<char, int> TileToIndex = "123456789".ToDictionary(tile => tile, tile => tile - '0');
}

public static class GFX {
    public static Atlas Game = new(Path.Combine(AppContext.BaseDirectory, "Graphics", "Atlases", "Gameplay"));
    public static Autotiler FGAutotiler = new();
}

public class Autotiler {
    public struct Generated {
        public TileGrid TileGrid;
        public AnimatedTiles SpriteOverlay;
    }

    /// <summary>
    /// Returns empty components whatever the tile and size, while the game's Autotiler builds the
    /// tiles for the box.
    /// </summary>
    public Generated GenerateBox(char id, int tilesX, int tilesY) {
        return new() { TileGrid = new(), SpriteOverlay = new() };
    }

    public Generated GenerateOverlay(char id, int x, int y, int tilesX, int tilesY, VirtualMap<char> mapData) {
        return GenerateBox(id, tilesX, tilesY);
    }
}

public class AnimatedTiles : Component {
    public float Alpha = 1f;
}

public class Debris : Entity {
    /// <summary>
    /// Init ignores the tile type and the sound, and BlastFrom leaves the debris still, while the
    /// game's Debris takes its look from the tile type and flies away from the given point.
    /// </summary>
    public Debris Init(Vector2 position, char tileType, bool playSound) {
        Position = position;
        return this;
    }

    public Debris BlastFrom(Vector2 from) {
        return this;
    }
}

public class BloomPoint : Component {
    public float Alpha;

    public BloomPoint(Vector2 position, float alpha, float radius) {
        Position = position;
        Alpha = alpha;
    }
}

public class VertexLight : Component {
    public float Alpha;

    public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) {
        Position = position;
        Alpha = alpha;
    }
}

public class EffectCutout : Component {
}

public class TileInterceptor : Component {
    public TileInterceptor(TileGrid tiles, bool highPriority) {
    }
}

public class DisplacementRenderer {
    public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha) {
    }
}

public static class ZipMover {
    public static ParticleType P_Sparks = new();
}

public class SoundSource : Component {
    public void Play(string path) {
    }
}

public static class Audio {
    /// <summary>
    /// Plays nothing here, while the game's Audio.Play starts the sound event at that path.
    /// </summary>
    public static void Play(string path, Vector2 position = default) {
    }
}

public enum RumbleStrength {
    Light,
    Medium
}

public enum RumbleLength {
    Short,
    Medium
}

public static class Input {
    public static VirtualButton Jump = new();
    public static VirtualButton Dash = new();

    /// <summary>
    /// Does nothing here, while the game vibrates the controller.
    /// </summary>
    public static void Rumble(RumbleStrength strength, RumbleLength length) {
    }
}
