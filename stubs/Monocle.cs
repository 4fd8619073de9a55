// Stand-in for the Monocle engine that hosts the mod: entities, components, scenes, timing,
// collision of plain rectangles and an atlas of the art files. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Component {
    public Entity Entity;
    public Vector2 Position;
    public bool Active = true;

    public virtual void Update() {
    }

    public virtual void Render() {
    }

    public void RemoveSelf() {
        Entity?.Remove(this);
    }
}

public class Entity {
    public Scene Scene;
    public Vector2 Position;
    public float Width;
    public float Height;
    public int Depth;
    public bool Active = true;
    public bool Visible = true;
    public bool Collidable = true;
    private List<Component> components = new();

    public Entity() {
    }

    public Entity(Vector2 position) {
        Position = position;
    }

    public float X => Position.X;
    public float Y => Position.Y;
    public float Right => X + Width;
    public float Bottom => Y + Height;
    public Vector2 Center => Position + new Vector2(Width / 2f, Height / 2f);

    public virtual void Added(Scene scene) {
        Scene = scene;
    }

    public virtual void Awake(Scene scene) {
    }

    public virtual void Removed(Scene scene) {
        Scene = null;
    }

    public virtual void SceneEnd(Scene scene) {
    }

    public virtual void Update() {
        foreach (Component component in components.ToArray()) {
            if (component.Active) {
                component.Update();
            }
        }
    }

    public virtual void Render() {
        foreach (Component component in components.ToArray()) {
            component.Render();
        }
    }

    public void Add(Component component) {
        components.Add(component);
        component.Entity = this;
    }

    public void Remove(Component component) {
        components.Remove(component);
        component.Entity = null;
    }

    public void RemoveSelf() {
        Scene?.Remove(this);
    }

    public T SceneAs<T>() where T : Scene => Scene as T;

    /// <summary>
    /// True when the two rectangles overlap; touching edges do not.
    /// </summary>
    public bool CollideCheck(Entity other) {
        return X < other.Right && other.X < Right && Y < other.Bottom && other.Y < Bottom;
    }

    public bool CollideCheck<T>() where T : Entity {
        return Scene.Entities.Any(entity => entity != this && entity is T && entity.Collidable && CollideCheck(entity));
    }
}

public class Scene {
    public List<Entity> Entities = new();
    public Tracker Tracker;
    public float TimeActive;
    public bool Paused;
    private List<Entity> toAdd = new();
    private List<Entity> toRemove = new();

    public Scene() {
        Tracker = new(this);
    }

    public void Add(Entity entity) {
        toAdd.Add(entity);
    }

    public void Remove(Entity entity) {
        toRemove.Add(entity);
    }

    /// <summary>
    /// One frame: queued entities join or leave, the time advances, then each active entity updates.
    /// </summary>
    public void Update() {
        while (toAdd.Count > 0 || toRemove.Count > 0) {
            Entity[] adding = toAdd.ToArray();
            toAdd.Clear();
            Entities.AddRange(adding);
            foreach (Entity entity in adding) {
                entity.Added(this);
            }
            foreach (Entity entity in adding) {
                entity.Awake(this);
            }

            Entity[] removing = toRemove.ToArray();
            toRemove.Clear();
            foreach (Entity entity in removing) {
                if (Entities.Remove(entity)) {
                    entity.Removed(this);
                }
            }
        }

        // TimeActive grows every frame here even when Paused is set, while Monocle's Scene
        // advances it only while not paused.
        TimeActive += Engine.DeltaTime;
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Active) {
                entity.Update();
            }
        }
    }

    public void Render() {
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Visible) {
                entity.Render();
            }
        }
    }

    public void End() {
        foreach (Entity entity in Entities.ToArray()) {
            entity.SceneEnd(this);
        }
    }

    public bool OnInterval(float interval) {
        return (int) ((TimeActive - Engine.DeltaTime) / interval) < (int) (TimeActive / interval);
    }
}

public class Tracker {
    private Scene scene;

    public Tracker(Scene scene) {
        this.scene = scene;
    }

    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();
}

public static class Engine {
    /// <summary>
    /// Fixed at one 60th of a second here, while Monocle's Engine computes DeltaTime each frame
    /// from the elapsed time and the time rate.
    /// </summary>
    public static float DeltaTime = 1f / 60f;
    public static Pooler Pooler = new();
}

public class Pooler {
    /// <summary>
    /// Makes a new object on every call, while Monocle's Pooler hands back a pooled instance.
    /// </summary>
    public T Create<T>() where T : new() => new();
}

public static class Calc {
    public static Random Random = new();

    public static Color HexToColor(string hex) {
        int value = Convert.ToInt32(hex, 16);
        return new Color((value >> 16) & 0xff, (value >> 8) & 0xff, value & 0xff);
    }

    public static T Choose<T>(Random random, List<T> choices) => choices[random.Next(choices.Count)];

    public static int Range(Random random, int min, int max) => random.Next(min, max + 1);

    public static Vector2 Range(Random random, Vector2 min, Vector2 max) {
        return min + (max - min) * new Vector2(random.NextSingle(), random.NextSingle());
    }

    public static float Approach(float value, float target, float maxMove) {
        return value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
    }

    public static float Angle(Vector2 vector) => MathF.Atan2(vector.Y, vector.X);

    public static Vector2 SafeNormalize(this Vector2 vector, float length = 1f) {
        return vector == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(vector) * length;
    }

    public static Vector2 Perpendicular(this Vector2 vector) => new(-vector.Y, vector.X);
}

public static class Ease {
    public delegate float Easer(float t);

    public static readonly Easer Linear = t => t;
    public static readonly Easer SineIn = t => 1f - MathF.Cos(MathHelper.PiOver2 * t);
}

public class Tween : Component {
    public enum TweenMode {
        Oneshot
    }

    public Action<Tween> OnUpdate;
    public float Eased;
    private Ease.Easer easer;
    private float duration;
    private float timeLeft;

    /// <summary>
    /// A Oneshot tween: each update moves it on by DeltaTime, and it removes itself at the end.
    /// </summary>
    public static Tween Create(TweenMode mode, Ease.Easer easer, float duration, bool start) {
        return new() { easer = easer, duration = duration, timeLeft = duration, Active = start };
    }

    public override void Update() {
        timeLeft -= Engine.DeltaTime;
        float percent = timeLeft <= 0f ? 1f : 1f - timeLeft / duration;
        Eased = easer(percent);
        OnUpdate?.Invoke(this);
        if (percent >= 1f) {
            RemoveSelf();
        }
    }
}

public class Coroutine : Component {
    private IEnumerator enumerator;
    private float waitTimer;

    public Coroutine(IEnumerator functionCall) {
        enumerator = functionCall;
    }

    /// <summary>
    /// Steps the enumerator once a frame; a yielded float waits that many seconds.
    /// </summary>
    public override void Update() {
        // A yielded IEnumerator is not run as a nested routine here as Monocle's Coroutine runs
        // it. Only a yielded float changes what happens.
        if (waitTimer > 0f) {
            waitTimer -= Engine.DeltaTime;
        } else if (enumerator.MoveNext()) {
            if (enumerator.Current is float wait) {
                waitTimer = wait;
            }
        } else {
            RemoveSelf();
        }
    }
}

public class ParticleType {
    public enum FadeModes {
        Late
    }

    public Color Color;
    public FadeModes FadeMode;
    public float SpeedMin;
    public float SpeedMax;
    public float SpeedMultiplier;
    public float Size;
    public float LifeMin;
    public float LifeMax;
    public float DirectionRange;
}

public class ParticleSystem {
    /// <summary>
    /// Emits nothing, while Monocle's ParticleSystem adds particles of the type at that point.
    /// </summary>
    public void Emit(ParticleType type, Vector2 position, float direction) {
    }
}

public class MTexture {
    /// <summary>
    /// Both overloads draw nothing here, and so does Draw.Line below.
    /// </summary>
    public void DrawCentered(Vector2 position, Color color, Vector2 scale, float rotation = 0f) {
    }

    public void DrawCentered(Vector2 position, Color color, float scale, float rotation) {
    }
}

/// <summary>
/// The PNG files under a folder, keyed by their path from it without extension.
/// </summary>
public class Atlas {
    private Dictionary<string, MTexture> textures = new();

    public Atlas(string folder) {
        foreach (string file in Directory.EnumerateFiles(folder, "*.png", SearchOption.AllDirectories)) {
            string path = Path.ChangeExtension(Path.GetRelativePath(folder, file), null).Replace('\\', '/');
            textures[path] = new();
        }
    }

    public MTexture this[string path] => textures[path];
}

public static class Draw {
    public static void Line(Vector2 start, Vector2 end, Color color) {
    }
}

public class TileGrid : Component {
    public float Alpha = 1f;
    public int VisualExtend;
}

public class VirtualMap<T> {
}

public class VirtualButton {
    public float BufferTime = 0.08f;
}

public class StateMachine {
    public int State;
}
