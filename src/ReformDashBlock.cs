/*
 * A solid tile block that breaks when dashed into, or when a dream dash overlaps it, and then
 * shows a grid of randomly chosen spore sprites until it reforms. Break hides the tiles, disables
 * static movers, starts respawnTimer and adds a tween that fades the spore tint, bloom and light
 * back up over the same respawn time. Update counts that timer down and calls Reform once the
 * space is free of other solids and the player. When the map gives it a node, it also acts like a
 * zip mover: a coroutine waits for a rider or a break, moves to the node and back, and a nested
 * path renderer draws the track and cogs. The coroutine and the renderer share the percent field.
 */
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using static Celeste.Mod.ForestHelper.ForestHelperModule;

namespace Celeste.Mod.ForestHelper;

[CustomEntity("ForestHelper/ReformDashBlock")]
public class ReformDashBlock : Solid {
    /// <summary>
    /// Colours the nested path renderer uses, the first for the two rails and the second for the
    /// moving tick marks.
    /// </summary>
    private static Color ropeColor = Calc.HexToColor("ff9fd5");
    private static Color ropeLightColor = Calc.HexToColor("855bc5");

    /// <summary>
    /// Particle type for the burst along the edges on reform; EmitParticles gives each particle an
    /// outward base direction.
    /// </summary>
    private static ParticleType P_Respawn = new ParticleType() {
        Color = Calc.HexToColor("e97dff"),
        FadeMode = ParticleType.FadeModes.Late,
        SpeedMin = 20f,
        SpeedMax = 50f,
        SpeedMultiplier = 0.1f,
        Size = 1f,
        LifeMin = 0.4f,
        LifeMax = 0.8f,
        DirectionRange = (float) Math.PI / 6f
    };

    private bool permanent;

    /// <summary>
    /// Identity that RemoveAndFlagAsGone adds to the session so the block does not load again.
    /// </summary>
    private EntityID id;
    private char tileType;
    private float width;
    private float height;
    private bool blendIn;
    private bool canDash;
    /// <summary>
    /// respawnTimer counts down from respawnTime after a break, and reform is only tried once it is
    /// zero or less.
    /// </summary>
    private float respawnTime;
    private float respawnTimer;

    private TileGrid tileGrid;

    /// <summary>
    /// start is the spawn position and target the first map node; the path renderer reads both to
    /// place the track.
    /// </summary>
    public Vector2 start;
    public Vector2 target;
    public AnimatedTiles AnimatedTiles;
    /// <summary>
    /// Set only when the map data has at least one node; it gates the path renderer and the
    /// movement coroutine.
    /// </summary>
    private bool isZipMover;

#pragma warning disable CS0414
    private float rotation;
#pragma warning restore CS0414
    /// <summary>
    /// 0 at rest, rising with eased progress toward the node and falling back on the return; drives
    /// the center spore's spin and the cog and tick animation.
    /// </summary>
    private float percent;

    private List<string> texturePaths = new();
    /// <summary>
    /// One list per 8-pixel tile row, each holding one texture per column, read as [y][x] in
    /// Render.
    /// </summary>
    private List<List<MTexture>> brokenTextures = new();
    private bool isBroken;
    /// <summary>
    /// textureOffset holds the latest shake offset, textureScale the pulsing size, and textureColor
    /// the tint that the break tween fades back to white.
    /// </summary>
    private Vector2 textureOffset = Vector2.Zero;
    private Vector2 textureScale = Vector2.One;
    private Color textureColor = Color.White;

    private BloomPoint bloom;
    private VertexLight light;

    private ReformBlockPathRenderer pathRenderer;

    private SoundSource sfx = new SoundSource();
    /// <summary>
    /// didBreak is set by Break when no trip is running and starts the next trip; isMoving covers
    /// the whole trip, so breaks during it do not queue another one.
    /// </summary>
    private bool didBreak;
    private bool isMoving;

    /// <summary>
    /// Width and height are in pixels. The constructor wires the dash handler, centers the sound,
    /// adds bloom and light sized from the block, builds the spore grid and starts the coroutine.
    /// </summary>
    public ReformDashBlock(Vector2 position, char tiletype, float width, float height, bool blendIn, bool permanent, bool canDash, float respawnTime, EntityID id)
        : base(position, width, height, safe: true) {
        Depth = -12999;
        this.id = id;
        this.permanent = false;
        this.width = width;
        this.height = height;
        this.blendIn = false;
        this.canDash = canDash;
        this.respawnTime = respawnTime;
        start = Position;
        tileType = tiletype;
        OnDashCollide = OnDashed;
        SurfaceSoundIndex = SurfaceIndex.TileToIndex[tileType];
        sfx.Position = new Vector2(Width, Height) / 2;

        Add(bloom = new BloomPoint(new Vector2(Width / 2f, Height / 2f), 1f, (Width + Height) / 2f));
        // The light fades between the smaller and the larger side; a 16×32 block fades from 16 to
        // 32 pixels.
        Add(light = new VertexLight(new Vector2(Width / 2f, Height / 2f), Calc.HexToColor("82daff"), 1f, (int) Math.Min(Width, Height), (int) Math.Max(Width, Height)));
        Add(sfx);

        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_a");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_b");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_c");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_d");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_e");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_f");
        texturePaths.Add("objects/ClockForest/galvevo/reformBlock/spore_g");
        // Runs after the base constructor has set Width and Height, because the grid size is taken
        // from them.
        SetupBrokenTextures();
        Add(new Coroutine(Sequence()));
    }

    /// <summary>
    /// tiletype defaults to '3' and respawnTime to 3 seconds; only the first node is used.
    /// </summary>
    public ReformDashBlock(EntityData data, Vector2 offset, EntityID id)
        : this(data.Position + offset, data.Char("tiletype", '3'), data.Width, data.Height, data.Bool("blendin"), data.Bool("permanent", true), data.Bool("canDash", true), data.Float("respawnTime", 3f), id) {
        if (data.Nodes.Length != 0) {
            target = data.Nodes[0] + offset;
            isZipMover = true;
        }
    }

    private void SetupBrokenTextures() {
        // Integer division drops partial tiles: a 20×12 block gives a 2×1 grid.
        int tilesX = (int) Width / 8;
        int tilesY = (int) Height / 8;

        for (int y = 0; y < tilesY; y++) {
            List<MTexture> row = new();
            for (int x = 0; x < tilesX; x++) {
                // Each cell picks one of the seven spore textures on its own, and the pick stays
                // for the life of the block.
                row.Add(GFX.Game[Calc.Choose(Calc.Random, texturePaths)]);
            }

            brokenTextures.Add(row);
        }
    }

    public override void Added(Scene scene) {
        base.Added(scene);

        // from zipmover
        if (isZipMover) {
            // The track is a separate scene entity with its own depth, so it can draw behind the
            // block; Removed takes it out again.
            scene.Add(pathRenderer = new ReformBlockPathRenderer(this));
        }
    }

    public override void Awake(Scene scene) {
        base.Awake(scene);
        if (!blendIn) {
            // The standalone path builds a tile box plus an animated overlay; Reform, Break and
            // OnShake later change both.
            Autotiler.Generated generated = GFX.FGAutotiler.GenerateBox(tileType, (int) width / 8, (int) height / 8);
            tileGrid = generated.TileGrid;
            tileGrid.VisualExtend = 1;
#pragma warning disable CS8907
            Add(AnimatedTiles = generated.SpriteOverlay);
#pragma warning restore CS8907
        } else {
            Level level = SceneAs<Level>();
            Rectangle tileBounds = level.Session.MapData.TileBounds;
            VirtualMap<char> solidsData = level.SolidsData;
            // Converts pixels to tile coordinates relative to the map's tile bounds: X = 80 with a
            // left bound of 2 gives tileX = 8.
            int tileX = (int) (X / 8f) - tileBounds.Left;
            int tileY = (int) (Y / 8f) - tileBounds.Top;
            int tilesX = (int) Width / 8;
            int tilesY = (int) Height / 8;
            tileGrid = GFX.FGAutotiler.GenerateOverlay(tileType, tileX, tileY, tilesX, tilesY, solidsData).TileGrid;
            Add(new EffectCutout());
            Depth = -10501;
        }

        Add(tileGrid);
        Add(new TileInterceptor(tileGrid, highPriority: true));

        // If the player overlaps the block when it wakes, the block removes itself rather than
        // trapping the player.
        if (CollideCheck<Player>()) {
            RemoveSelf();
        }
    }

    public override void Update() {
        base.Update();
        if (respawnTimer > 0f) {
            respawnTimer -= Engine.DeltaTime;
        }
        // Reform is retried every frame after the timer runs out, so a player standing in the
        // space only delays it.
        if (respawnTimer <= 0f && CheckCanReform()) {
            Reform();
        }

        // Runs every frame, so an overlapping dream dash breaks the block even with no dash
        // collision.
        CheckShouldBounce();
    }

    public override void Render() {
        base.Render();

        // An intact block draws only its components; the spore grid draws only while broken.
        if (!isBroken) return;

        int tilesX = (int) Width / 8;
        int tilesY = (int) Height / 8;

        for (int y = 0; y < tilesY; y++) {
            for (int x = 0; x < tilesX; x++) {
                // The scale is re-rolled on each 0.15 s tick while unpaused; between ticks, every
                // cell and the center sprite reuse the last value.
                if (Scene.OnInterval(0.15f) && !Scene.Paused) {
                    textureScale = Vector2.One * (1f + Calc.Range(Calc.Random, 1, 5) * 0.05f);
                }

                // Adding 4 pixels centers each texture in its 8-pixel cell.
                brokenTextures[y][x].DrawCentered(Position + new Vector2(x * 8, y * 8) + textureOffset + new Vector2(4f, 4f), textureColor, textureScale);
            }
        }

        // The center sprite turns one full circle as percent goes from 0 to 1.
        GFX.Game["objects/ClockForest/galvevo/reformBlock/spore_center"].DrawCentered(Center + textureOffset, textureColor, textureScale, percent * ((float) Math.PI) * 2f);
    }

    private void debugPrintTextures() {
        foreach (List<MTexture> row in brokenTextures) {
            foreach (MTexture texture in row) {
                Logger.Log(LogLevel.Info, "textre", texture.ToString());
            }
        }
    }

    /// <summary>
    /// Takes the track out with the block so it does not stay drawn after the block leaves the
    /// scene.
    /// </summary>
    public override void Removed(Scene scene) {
        if (isZipMover) {
            scene.Remove(pathRenderer);
            pathRenderer = null;
        }

        base.Removed(scene);
    }

    public override void OnShake(Vector2 amount) {
        base.OnShake(amount);
        // The shake offset builds up on the tile grid and overlay, while textureOffset keeps only
        // the latest amount for the spores.
        if (tileGrid != null) {
            tileGrid.Position += amount;
            AnimatedTiles.Position += amount;
            textureOffset = amount;
        }
    }

    private void Reform() {
        // Acts only while not collidable. It restores collision, tiles, depth and static movers in
        // one step, then shakes, plays the reappear sound, adds a distortion burst and emits
        // particles.
        if (!Collidable) {
            Collidable = true;
            isBroken = false;
            Depth = -12999;
            tileGrid.Alpha = 1f;
            AnimatedTiles.Alpha = 1f;
            EnableStaticMovers();

            StartShaking(0.1f);

            // like dash blocks from kevins city
            Audio.Play("event:/game/05_mirror_temple/redbooster_reappear");

            // The distortion burst's radius is the larger side of the block.
            SceneAs<Level>().Displacement.AddBurst(Center, 0.1f, 0f, Math.Max(Width, Height), 1f);
            EmitParticles();
        }
    }

    /// <summary>
    /// Emits one particle every 4 pixels on each edge, aimed outward: a 16×8 block gives 4 on top,
    /// 4 on the bottom, 2 on the left and 2 on the right.
    /// </summary>
    private void EmitParticles() {
        Level level = SceneAs<Level>();

        // top and bottom
        for (int i = 0; i < Width; i += 4) {
            level.Particles.Emit(P_Respawn, new Vector2(X + 2f + i + Calc.Range(Calc.Random, -1, 1), Y), -(float) Math.PI / 2f);
            level.Particles.Emit(P_Respawn, new Vector2(X + 2f + i + Calc.Range(Calc.Random, -1, 1), Bottom - 1f), (float) Math.PI / 2f);
        }

        // left and right
        for (int j = 0; j < Height; j += 4) {
            level.Particles.Emit(P_Respawn, new Vector2(X, Y + 2f + j + Calc.Range(Calc.Random, -1, 1)), (float) Math.PI);
            level.Particles.Emit(P_Respawn, new Vector2(Right - 1f, Y + 2f + j + Calc.Range(Calc.Random, -1, 1)), 0f);
        }
    }

    // from crystal debris class
    public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true) {
        // A break during a trip does not set didBreak, so it cannot start another trip.
        if (!isMoving) { didBreak = true; }

        if (playSound) {
            Audio.Play("event:/game/05_mirror_temple/redbooster_enter", Position);
            Audio.Play("event:/game/05_mirror_temple/redbooster_reappear", Position);
            Audio.Play("event:/game/general/crystalheart_bounce", Position);
        }

        SceneAs<Level>().Displacement.AddBurst(Center, 0.2f, 0f, Math.Max(Width, Height), 1f);
        StartShaking(0.2f);

        // shards
        for (int i = 0; i < 8; i++) {
            for (int j = 0; j < 8; j++) {
                int spacingX = (int) Width / 8;
                int spacingY = (int) Height / 8;
                if (spacingX < 8) {
                    spacingX = 8;
                }

                if (spacingY < 8) {
                    spacingY = 8;
                }

                int particleX = spacingX * i + 4;

                if (particleX > Width) {
                    break;
                }

                int particleY = spacingY * j + 4;

                if (particleY > Height) {
                    break;
                }

                Scene.Add(Engine.Pooler.Create<Debris>().Init(Position + new Vector2(particleX, particleY), tileType, playDebrisSound).BlastFrom(from));
            }
        }

        // update visuals
        Collidable = false;
        tileGrid.Alpha = 0f;
        AnimatedTiles.Alpha = 0f;

        // The dark tint is set first so that the tween below starts from it.
        textureColor = Calc.HexToColor("782560");

        // Bloom and light drop to zero, and those zeros become the tween's start values.
        bloom.Alpha = 0f;
        light.Alpha = 0f;

        isBroken = true;
        Depth = 100;
        DisableStaticMovers();
        // The tween below runs for the same time, so the tint reaches white about when reform
        // becomes possible.
        respawnTimer = respawnTime;

        // add tween to change the color
        var startColor = textureColor;
        var startBloom = bloom.Alpha;
        var startLight = light.Alpha;

        var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.Linear, respawnTime, true);
        tween.OnUpdate = t => {
            textureColor = Color.Lerp(startColor, Color.White, t.Eased);
            bloom.Alpha = MathHelper.Lerp(startBloom, 1f, t.Eased);
            light.Alpha = MathHelper.Lerp(startLight, 1f, t.Eased);
        };
        Add(tween);
    }

    /// <summary>
    /// Removes the block and adds its id to the session's DoNotLoad set, so it stays gone for the
    /// rest of the session.
    /// </summary>
    public void RemoveAndFlagAsGone() {
        RemoveSelf();
        SceneAs<Level>().Session.DoNotLoad.Add(id);
    }

    private DashCollisionResults OnDashed(Player player, Vector2 direction) {
        // With canDash off, ordinary dashes bounce off, but red booster dashes and summit launches
        // still break the block.
        if (!canDash && player.StateMachine.State != Player.StRedDash && player.StateMachine.State != Player.StSummitLaunch) {
            return DashCollisionResults.Bounce;
        }

        Break(player.Center, direction, true);
        // Rebound sends the player back off the block after it breaks.
        return DashCollisionResults.Rebound;
    }

    private bool CheckCanReform() {
        // Reform needs the block broken and its area clear of other solids and the player.
        return isBroken && !CollideCheck<Solid>() && !CollideCheck<Player>();
    }

    private void CheckShouldBounce() {
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player is null) return;

        // bounce back and break if special dash
        if (Collidable && CollideCheck<Player>()
            && (player.StateMachine.State == Player.StDreamDash || player.StateMachine.State == CommunalHelperInterop.GetDreamTunnelDashState?.Invoke())) {
            // Flips speed and dash direction on both axes so the player comes straight back out.
            player.Speed.X *= -1;
            player.DashDir.X *= -1;
            player.Speed.Y *= -1;
            player.DashDir.Y *= -1;
            Break(player.Center, Vector2.Zero, true);
        }
    }

    /// <summary>
    /// Three-argument form that always plays the debris sounds.
    /// </summary>
    public void Break(Vector2 from, Vector2 direction, bool playSound = true) {
        Break(from, direction, playSound, true);
    }

    private IEnumerator Sequence() {
        // Blocks with no node end the coroutine on its first step.
        if (!isZipMover) yield break;

        // Records the position on the first step as the return point.
        Vector2 start = Position;
        while (true) {
            // Idles one frame at a time until a player rides the block or a break sets didBreak.
            if (!HasPlayerRider() && !didBreak) {
                yield return null;
            }
            else {
                // Clears didBreak at the start of the trip, so a later trip needs a new break.
                didBreak = false;
                isMoving = true;
                sfx.Play("event:/new_content/game/10_farewell/zip_mover");

                // based on zipmover
                Input.Rumble(RumbleStrength.Light, RumbleLength.Short);
                StartShaking(0.1f);
                yield return 0.1f;

                StopPlayerRunIntoAnimation = false;
                float at = 0f;
                // On the way out, at rises by 2 per second, so the trip takes 0.5 s; SineIn starts
                // it slowly.
                while (at < 1f) {
                    yield return null;
                    at = Calc.Approach(at, 1f, 2f * Engine.DeltaTime);
                    percent = Ease.SineIn(at);

                    if (Scene.OnInterval(0.1f)) {
                        // Puts sparks at both ends every 0.1 s of travel; pathRenderer exists here
                        // because both depend on isZipMover.
                        pathRenderer.CreateSparks();
                    }

                    MoveTo(Vector2.Lerp(start, target, percent));
                }

                StartShaking(0.2f);
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                SceneAs<Level>().Shake();
                // StopPlayerRunIntoAnimation stays true for the 0.5 s pause at the node.
                StopPlayerRunIntoAnimation = true;
                yield return 0.5f;
                StopPlayerRunIntoAnimation = false;

                at = 0f;
                // On the way back, the rate is 0.5 per second, so the return takes 2 s; percent
                // runs from 1 down to 0, so the cogs turn back.
                while (at < 1f) {
                    yield return null;
                    at = Calc.Approach(at, 1f, 0.5f * Engine.DeltaTime);
                    percent = 1f - Ease.SineIn(at);
                    MoveTo(Vector2.Lerp(target, start, Ease.SineIn(at)));
                }

                StopPlayerRunIntoAnimation = true;
                StartShaking(0.2f);
                yield return 0.5f;

                // isMoving clears only after the 0.5 s rest at start, so breaks before then do not
                // queue a trip.
                isMoving = false;
            }
        }
    }

    // the stuff down here is just zipmover rendering code, based in part on the vertical zipmover and drawing more lines

    private class ReformBlockPathRenderer : Entity {
        /// <summary>
        /// The owning block, whose percent is read each frame to animate the ticks and cogs.
        /// </summary>
        public ReformDashBlock reformBlock;
        private MTexture cog;
        /// <summary>
        /// from and to are the block's centers at start and at the node, fixed at construction.
        /// </summary>
        private Vector2 from;
        private Vector2 to;
        /// <summary>
        /// A 5-pixel offset at right angles to the path, so sparks appear on both sides of each
        /// end.
        /// </summary>
        private Vector2 sparkAdd;
        private float sparkDirFromA;
        private float sparkDirFromB;
        private float sparkDirToA;
        private float sparkDirToB;

        public ReformBlockPathRenderer(ReformDashBlock reformBlock) {
            // Depth 5000 draws the track behind the block.
            Depth = 5000;
            this.reformBlock = reformBlock;
            from = reformBlock.start + new Vector2(reformBlock.Width / 2f, reformBlock.Height / 2f);
            to = reformBlock.target + new Vector2(reformBlock.Width / 2f, reformBlock.Height / 2f);
            sparkAdd = (from - to).SafeNormalize(5f).Perpendicular();
            float angle = Calc.Angle(from - to);
            // from - to points past the start end, and adding π points past the node end, so each
            // pair of sparks fans ±π/8 away from the track.
            sparkDirFromA = angle + (float) Math.PI / 8f;
            sparkDirFromB = angle - (float) Math.PI / 8f;
            sparkDirToA = angle + (float) Math.PI - (float) Math.PI / 8f;
            sparkDirToB = angle + (float) Math.PI + (float) Math.PI / 8f;
            cog = GFX.Game["objects/zipmover/cog"];
        }

        public void CreateSparks() {
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks, from + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromA);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks, from - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirFromB);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks, to + sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToA);
            SceneAs<Level>().ParticlesBG.Emit(ZipMover.P_Sparks, to - sparkAdd + Calc.Range(Calc.Random, -Vector2.One, Vector2.One), sparkDirToB);
        }

        public override void Render() {
            // A black copy one pixel lower is drawn first as a shadow, then the colored pass on
            // top.
            DrawCogs(Vector2.UnitY, Color.Black);
            DrawCogs(Vector2.Zero);
        }

        private void DrawCogs(Vector2 offset, Color? colorOverride = null) {
            Vector2 direction = (to - from).SafeNormalize();
            // The two rails sit 3 pixels to one side of the center line and 4 to the other.
            Vector2 ropeOffsetA = direction.Perpendicular() * 3f;
            Vector2 ropeOffsetB = -direction.Perpendicular() * 4f;
            float rotation = reformBlock.percent * ((float) Math.PI) * 2f;
            Draw.Line(from + ropeOffsetA + offset, to + ropeOffsetA + offset, colorOverride ?? ropeColor);
            Draw.Line(from + ropeOffsetB + offset, to + ropeOffsetB + offset, colorOverride ?? ropeColor);
            // Tick phase: with percent 0.1, 8π·0.1 ≈ 2.51, so the first tick sits at about 1.49;
            // the ticks are 4 pixels apart and move as the block travels.
            float tickDistance = 4f - reformBlock.percent * ((float) Math.PI) * 8f % 4f;
            for (; tickDistance < (to - from).Length(); tickDistance += 4f) {
                Vector2 tickA = from + ropeOffsetA + direction.Perpendicular() + direction * tickDistance;
                Vector2 tickB = to + ropeOffsetB - direction * tickDistance;
                Draw.Line(tickA + offset, tickA + direction * 2f + offset, colorOverride ?? ropeLightColor);
                Draw.Line(tickB + offset, tickB - direction * 2f + offset, colorOverride ?? ropeLightColor);
            }

            // Both cogs share one rotation, a full turn as percent goes from 0 to 1.
            cog.DrawCentered(from + offset, colorOverride ?? Color.White, 1f, rotation);
            cog.DrawCentered(to + offset, colorOverride ?? Color.White, 1f, rotation);
        }
    }
}
