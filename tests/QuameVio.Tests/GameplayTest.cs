using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The gameplay scene's objects as its prefabs hold them (the scene files are not in the source): a
    /// shooter whose launcher prefab carries the queue and the firework launcher, a board, a bubble database. A test
    /// builds the shooter as the game does (instantiate, give it a board, Init, Load) from a level made in code.</summary>
    public abstract class GameplayTest : EngineTest
    {
        Transform m_prefabs;

        /// <summary>Holds the prefabs: inactive, so they never wake (their copies do), and kept across scene loads.</summary>
        protected Transform Prefabs
        {
            get
            {
                if (!m_prefabs)
                {
                    m_prefabs = new GameObject("Prefabs").transform;
                    m_prefabs.gameObject.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(m_prefabs.gameObject);
                }
                return m_prefabs;
            }
        }
        protected readonly BubbleDatabase Database = ScriptableObject.CreateInstance<BubbleDatabase>();
        /// <summary>The booster database the game ships, which the scene's objects share with the popups.</summary>
        protected static BoosterDatabase Boosters { get { return Resources.Load<BoosterDatabase>("BoosterDatabase"); } }
        readonly List<BubbleDatabase.BubbleTypePrefabPair> m_types = new List<BubbleDatabase.BubbleTypePrefabPair>();
        protected SmurfsBubbleShooter Shooter;

        protected GameplayTest()
        {
            ResetStatic(typeof(BaseGameInitializer), "s_levelConfiguration");
            ResetStatic(typeof(ABTesting), "m_instance");
            Set(Database, "m_bubblePrefabs", m_types.ToArray());
            Input.SetTouches();
            InputLocker.Reset();
        }

        Servers.StandInServers m_servers;

        /// <summary>The program launched over the stand-in servers (kept until the test ends).</summary>
        protected void Launched()
        {
            UseCdnIdentifier();
            m_servers = Servers();
            Launch();
        }

        public override void Dispose()
        {
            m_servers?.Dispose();
            Input.SetTouches();
            base.Dispose();
        }

        protected SmurfBoard Board { get { return (SmurfBoard)Shooter.Board; } }

        /// <summary>A pop effect prefab whose particles fly to a target, as the super meter's effects do.</summary>
        protected GameObject PopEffectPrefab()
        {
            var effect = Prefab("PopEffect", typeof(ParticleSystem), typeof(MivilinGenericPopEffectPoolable));
            var target = new GameObject("ParticleTarget");
            target.transform.SetParent(effect.transform, false);
            Set(effect.GetComponent<MivilinGenericPopEffectPoolable>(), "m_parentParticleSystem", effect.GetComponent<ParticleSystem>());
            Set(effect.GetComponent<MivilinGenericPopEffectPoolable>(), "m_particleTarget", target.AddComponent<ParticleTarget2>());
            return effect;
        }

        /// <summary>The super meter's HUD, with the orb its effects fly to.</summary>
        protected static void SuperMeterHud()
        {
            var hud = new GameObject("SuperMeterHud");
            hud.SetActive(false);
            var orb = new GameObject("Orb").AddComponent<UnityEngine.UI.Image>();
            orb.transform.SetParent(hud.transform, false);
            orb.transform.position = new Vector3(9f, -15f, 0f);
            Set(hud.AddComponent<Lannodex.SuperMeterHud>(), "m_meterOrbImage", orb);
            hud.SetActive(true);
        }

        /// <summary>Starts or ends a turn as the shooter's turn flow does, and waits for its event.</summary>
        protected void StartTurn()
        {
            bool started = false;
            Shooter.TurnStartEvent += () => started = true;
            Shooter.StartTurn();
            Assert.True(PlayerLoop.RunUntil(() => started, 10));
        }

        protected void EndTurn()
        {
            bool ended = false;
            Shooter.TurnEndEvent += () => ended = true;
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
        }

        protected BubbleQueue Queue { get { return Shooter.BubbleQueue; } }

        /// <summary>Sets a serialized (private) field of the game's object.</summary>
        protected static T Set<T>(T target, string field, object value)
        {
            FieldInfo f = null;
            for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value);
            return target;
        }

        protected static object Get(object target, string member)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
                var p = t.GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null) return p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        /// <summary>Runs a private method of the game's object, as the event or button it is bound to would.</summary>
        protected static object Call(object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m != null) return m.Invoke(m.IsStatic ? null : target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        /// <summary>An object of the prefabs with these components.</summary>
        protected GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Prefabs, false);
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        /// <summary>A bubble prefab of the database: the bubble's class and a collider of a cell's size.</summary>
        protected GameObject BubblePrefab<T>(int bubbleType) where T : BaseBubble
        {
            var prefab = Prefab(typeof(T).Name, typeof(T), typeof(CircleCollider2D));
            m_types.Add(new BubbleDatabase.BubbleTypePrefabPair { bubbleType = bubbleType, prefab = prefab });
            Set(Database, "m_bubblePrefabs", m_types.ToArray());
            Set(Database, "m_prefabsByType", null);
            return prefab;
        }

        /// <summary>The shooter prefab: launcher with queue (two spawn points under the board) and firework launcher,
        /// super manager, bubble and booster databases.</summary>
        protected GameObject ShooterPrefab(Type shooterClass = null)
        {
            if (Database.GetBubblePrefab(BubbleType.NormalColored) == null) BubblePrefab<ColoredBubble>(BubbleType.NormalColored);
            var launcher = Prefab("Launcher", typeof(BubbleLauncher), typeof(BubbleQueue), typeof(BubbleFireworkLauncher));
            launcher.transform.position = new Vector3(5.5f, -14f, 0f);
            var aim = new GameObject("AimLine");
            aim.transform.SetParent(launcher.transform, false);
            Set(launcher.GetComponent<BubbleLauncher>(), "aimLine", aim.AddComponent<AimLine>());
            var points = new[] { new Vector3(5.5f, -14f, 0f), new Vector3(4f, -14.5f, 0f) }.Select(p =>
            {
                var point = new GameObject("SpawnPoint").transform;
                point.SetParent(launcher.transform, false);
                point.position = p;
                return point;
            }).ToArray();
            var queue = launcher.GetComponent<BubbleQueue>();
            Set(queue, "m_bubbleDatabase", Database);
            Set(queue, "m_spawnPoints", points);
            Set(queue, "m_bubbleFireworkSpawnPoint", points[0]);

            var shooter = Prefab("BubbleShooter", shooterClass ?? typeof(SmurfsBubbleShooter), typeof(SuperManager));
            var smurfs = shooter.GetComponent<SmurfsBubbleShooter>();
            Set(smurfs, "m_bubbleDatabase", Database);
            Set(smurfs, "m_bubbleLauncherPrefab", launcher.GetComponent<BubbleLauncher>());
            Set(smurfs, "m_superManager", shooter.GetComponent<SuperManager>());
            Set(smurfs, "m_boosterDatabase", Boosters);
            foreach (var effect in new[] { "m_moreBubblesAnimationPrefab", "m_streakVerticalZapBoosterAnimPrefab", "m_streakHorizontalZapBoosterAnimPrefab",
                "m_streakSuperFillBoosterAnimPrefab", "m_starBubbleIntroVFXPrefab" })
                Set(smurfs, effect, Prefab(effect.Substring(2)));
            return shooter;
        }

        /// <summary>The board prefab: an 11-column SmurfBoard with its ceiling.</summary>
        protected GameObject BoardPrefab()
        {
            var board = Prefab("Board", typeof(SmurfBoard));
            var ceiling = new GameObject("Ceiling");
            ceiling.transform.SetParent(board.transform, false);
            ceiling.AddComponent<SpriteRenderer>().material = new Material((Shader)null);
            var smurfBoard = board.GetComponent<SmurfBoard>();
            Set(smurfBoard, "m_ceiling", ceiling.transform);
            var marker = Prefab("RowMarker");
            new GameObject("Number").AddComponent<UnityEngine.UI.Text>().transform.SetParent(marker.transform, false);
            Set(smurfBoard, "m_rowMarkerPrefab", marker);
            var animParent = new GameObject("SmurfAnim");
            animParent.transform.SetParent(board.transform, false);
            Set(smurfBoard, "m_smurfAnimParent", animParent.transform);
            JsonUtility.FromJsonOverwrite("{\"m_smurfs\":[" + string.Join(",", new[] { ("Bomb", "HeftySmurf"), ("North", "Smurfette"), ("Bounce", "ClumsySmurf"), ("V Split", "BrainySmurf") }
                .Select(s => "{\"superType\":\"" + s.Item1 + "\",\"animResourcePath\":\"SuperAnims/" + s.Item2 + "\",\"sfxWin\":{\"locationClips\":[{}]},\"sfxSuper\":{\"locationClips\":[{}]}}")) + "]}", smurfBoard);
            return board;
        }

        /// <summary>The gameplay scene's initializer as the scene holds it (game prefab with the shooter prefab and its
        /// databases, board prefab, the scene's heart service); it starts the game the next frame.</summary>
        protected SmurfGameInitializer GameplayScene()
        {
            var game = Prefab("Game", typeof(SmurfsActualGame)).GetComponent<SmurfsActualGame>();
            Set(game, "m_bubbleShooterPrefab", ShooterPrefab().GetComponent<SmurfsBubbleShooter>());
            var smurfs = ScriptableObject.CreateInstance<SmurfDatabase>();
            smurfs.decorationDataCollection = new List<DecorationData>();
            Set(game, "m_smurfDatabase", smurfs);
            Set(game, "m_boosterDatabase", Boosters);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var scene = new GameObject("GameInitializer");
            scene.SetActive(false);
            var initializer = scene.AddComponent<SmurfGameInitializer>();
            Set(initializer, "gamePrefab", game);
            var testGame = Prefab("TestGame", typeof(SmurfsTestGame)).GetComponent<SmurfsTestGame>();
            Set(testGame, "m_bubbleShooterPrefab", Get(game, "m_bubbleShooterPrefab"));
            Set(initializer, "testPrefab", testGame);
            Set(initializer, "m_boardPrefab", BoardPrefab().GetComponent<SmurfBoard>());
            Set(initializer, "m_starShowerBackgroundAnimator", new GameObject("StarShowerBackground").AddComponent<Animator>());
            Set(initializer, "m_monoHeartService", Hearts = new GameObject("HeartService").AddComponent<QuameVio.ExampleProject.HeartService>());
            scene.SetActive(true);
            return initializer;
        }

        protected QuameVio.ExampleProject.HeartService Hearts;

        /// <summary>Runs frames until the game the scene started waits for the first shot.</summary>
        protected SmurfsActualGame WaitForGame()
        {
            Xunit.Assert.True(PlayerLoop.RunUntil(() => (Shooter = UnityEngine.Object.FindObjectOfType<SmurfsBubbleShooter>()) != null && Shooter.InputEnabled, 600), "the game did not start");
            return UnityEngine.Object.FindObjectOfType<SmurfsActualGame>();
        }

        /// <summary>A level made in code: rows of colours written as letters (r, y, g, b, p, t; '.' for none; odd
        /// rows are one cell shorter), a bubble count, all six colours weighted alike.</summary>
        protected static SmurfsLevelData Level(short bubbleCount, params string[] rows)
        {
            var level = new SmurfsLevelData { bubbleCount = bubbleCount, rowCount = rows.Length, GameMode = "PopBubbles", targetWinRate = 50 };
            level.SmurfsData.SuperType = "Bomb";
            level.SmurfsData.SuperColor = "red";
            level.SmurfsData.SuperBubblesRequired = 10;
            level.bubbles = new List<BubbleTypeBubbleDataPair>();
            for (int row = 0; row < rows.Length; row++)
                for (int col = 0; col < rows[row].Length; col++)
                    if (rows[row][col] != '.')
                        level.bubbles.Add(Colored(col, row, Color(rows[row][col])));
            return level;
        }

        protected static BubbleTypeBubbleDataPair Colored(int col, int row, BubbleColorMask color, int type = BubbleType.NormalColored)
        {
            return Bubble(type, col, row, ("colorMask", color.ToString()));
        }

        protected static BubbleTypeBubbleDataPair Bubble(int type, int col, int row, params (string key, object value)[] data)
        {
            var d = new Dictionary<string, object> { { "col", (long)col }, { "row", (long)row } };
            foreach (var (key, value) in data) d[key] = value;
            return new BubbleTypeBubbleDataPair { bubbleType = type, bubbleData = d };
        }

        protected static BubbleColorMask Color(char letter)
        {
            int i = "rygbpt".IndexOf(letter);
            return i < 0 ? BubbleColorMask.colorless : (BubbleColorMask)(1 << i);
        }

        /// <summary>The shooter as the game makes it for a level (SmurfsActualGame.InitializeBubbleShooter): an
        /// instance of the prefab given a board of its own, initialised, then loaded with the level.</summary>
        protected SmurfsBubbleShooter Play(ILevelData level, int levelIndex = 20, bool testing = false)
        {
            if (UnityEngine.EventSystems.EventSystem.current == null) new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Shooter = UnityEngine.Object.Instantiate(ShooterPrefab()).GetComponent<SmurfsBubbleShooter>();
            Shooter.Board = UnityEngine.Object.Instantiate(BoardPrefab()).GetComponent<SmurfBoard>();
            Shooter.Init();
            Shooter.Load(level, levelIndex, testing);
            return Shooter;
        }

        /// <summary>The bubble at a cell of the board's first layer.</summary>
        protected IBubble At(int col, int row)
        {
            return Board.GetCell(col, row, 0);
        }

        /// <summary>The board as rows of colour letters (as Level takes them), '.' for an empty cell.</summary>
        protected string[] Rows()
        {
            var rows = new List<string>();
            for (int row = 0; row <= Board.lastOccupiedRow; row++)
                rows.Add(new string(Enumerable.Range(0, row % 2 == 0 ? Board.colCount : Board.colCount - 1).Select(col =>
                {
                    var b = At(col, row);
                    return b == null ? '.' : b.bubbleColorMask == BubbleColorMask.colorless ? '?' : "rygbpt"[(int)Math.Log2((int)b.bubbleColorMask)];
                }).ToArray()).TrimEnd('.'));
            return rows.ToArray();
        }

        /// <summary>A bubble of the type and colour from the pool, as the queue makes one.</summary>
        protected IBubble NewBubble(BubbleColorMask color, int type = BubbleType.NormalColored)
        {
            var bubble = PoolManager.GetInstance(Database.GetBubblePrefab(type)).GetComponent<IBubble>();
            bubble.board = Board;
            bubble.bubbleType = type;
            bubble.bubbleColorMask = color;
            return bubble;
        }

        /// <summary>Lands the bubble at the cell, as the launcher reports the end of a shot.</summary>
        protected IBubble Land(IBubble bubble, int col, int row)
        {
            bubble.gameObject.transform.position = Board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row));
            Call(Shooter, "OnBubbleLauncherFinishedThrow", bubble, null);
            return bubble;
        }

        /// <summary>Lands the bubble where its flight ended, a world point.</summary>
        protected IBubble LandAt(IBubble bubble, Vector2 point)
        {
            bubble.gameObject.transform.position = point;
            Call(Shooter, "OnBubbleLauncherFinishedThrow", bubble, null);
            return bubble;
        }

        protected IBubble Land(BubbleColorMask color, int col, int row)
        {
            return Land(NewBubble(color), col, row);
        }

        /// <summary>Waits for the shooter to take a shot, aims at the world point with a finger and lets go, as a
        /// player shoots.</summary>
        protected void Shoot(Vector2 target)
        {
            Xunit.Assert.True(PlayerLoop.RunUntil(() => Shooter.InputEnabled && !Queue.isAnimating, 300), "no shot taken");
            var touch = new Touch { fingerId = 0, position = target, phase = TouchPhase.Moved };
            Input.SetTouches(touch);
            PlayerLoop.Frame();
            touch.phase = TouchPhase.Ended;
            Input.SetTouches(touch);
            PlayerLoop.Frame();
            Input.SetTouches();
        }

        protected Vector2 CellPosition(int col, int row)
        {
            return Board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row));
        }

        /// <summary>The side walls of the gameplay scene (layer 11) along the board's edges, and water (layer 12) above
        /// it.</summary>
        protected void Walls()
        {
            foreach (var (x, y, w, h, layer) in new[] { (-0.5f, -10f, 1f, 40f, 11), (11.5f, -10f, 1f, 40f, 11), (5.5f, 3f, 13f, 1f, 12) })
            {
                var wall = new GameObject(layer == 11 ? "Wall" : "Water") { layer = layer };
                wall.transform.position = new Vector3(x, y, 0f);
                wall.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
            }
        }

        /// <summary>Fills the queue and lets the player shoot, as the game's turn does.</summary>
        protected void ReadyToShoot(int shots)
        {
            Queue.bubbleCount = shots;
            while (Queue.bubbles.Length < Queue.size && Queue.bubbles.Length < shots && Queue.GenerateNextBubble()) { }
            Queue.Reposition();
            Shooter.InputEnabled = true;
        }

        /// <summary>Runs frames until no bubble of the board waits to pop or is still falling.</summary>
        protected void Settle()
        {
            Xunit.Assert.True(PlayerLoop.RunUntil(() => !Board.cells.Any(b => b.isScheduledToPop) && !Shooter.BubblesAreDropping, 600));
        }
    }
}
