/*
 * Runs one chain-reaction level at a time: pooled stones drift and bounce inside a fixed world
 * rectangle, a touch places the first explosion, and any stone inside a live explosion's current
 * radius is despawned and spawns a new explosion worth 50 more points. Update gates input and
 * per-frame work on MenuLogic's pause and black-screen flags, then calls either ProcessLogic while
 * play runs or EndLevel once no explosion is left after the shot. EndLevel either advances to the
 * next level through GameFadeOut, GameFadeIn and startLevel, or calls GameOver, after which Retry
 * and RetryFadeIn replay the level from its saved seed and score. The explosion size and timing
 * fields are set only by UpdateUpgrades, so it has to run before explosions are made; both the
 * Explosion constructor and ProcessLogic read them.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using DarkTonic.MasterAudio;
using PathologicalGames;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolbeLix
{
    /// <summary>
    /// Awake stores this component in the static instance, so a second copy in a scene would
    /// replace the first as the one reached through GameLogic.instance.
    /// </summary>
    public class GameLogic : MonoBehaviour
    {
        /// <summary>
        /// Touch positions are converted to world points through this camera's Camera component.
        /// </summary>
        [SerializeField] private GameObject GameCamera;
        /// <summary>
        /// Shows "exploded / needed" as two-digit counts, and its font briefly grows after each
        /// hit.
        /// </summary>
        [SerializeField] private TextMeshPro txtExplosions;
        [SerializeField] private TextMeshPro txtScore;
        [SerializeField] private TextMeshPro txtLevel;

        private static GameLogic _instance;
        /// <summary>
        /// Set by the first valid touch and cleared by startLevel; while it is set and no explosion
        /// is live, ProcessLogic starts the end of the level.
        /// </summary>
        private ObscuredBool shot;
        private ObscuredInt _score;
        /// <summary>
        /// Score at the start of the current level; Retry puts the score back to this value.
        /// </summary>
        private ObscuredInt scoreRetry;
        private ObscuredInt _levelNumber;
        /// <summary>
        /// Set only in StartNewGame from the power-up flag and cleared by the second touch, so it
        /// grants at most one extra touch per game, not per level.
        /// </summary>
        private ObscuredBool secondShotAvailable;
        /// <summary>
        /// Upper bound of the explosions slots that ProcessLogic, PauseGame and UnPauseGame scan;
        /// it grows when a new explosion lands at or beyond it and is reset to 0 by startLevel.
        /// </summary>
        private int maxExplosions;
        private ObscuredInt _retriesLeft;
        /// <summary>
        /// Environment.TickCount taken at a fresh level start; a retry seeds Random with it again
        /// so the stones get the same types, positions and directions.
        /// </summary>
        private ObscuredInt levelSeed;
        private ObscuredInt stonesNumber;
        private ObscuredInt stonesToExplodeNumber;
        private ObscuredInt stonesExploded;
        /// <summary>
        /// Copied from Time.deltaTime on every Update, even while paused, and used by stone
        /// movement, explosion timers and the end-of-level delay.
        /// </summary>
        private ObscuredFloat secondsThisFrame;

        /// <summary>
        /// Computed in GameOver from the level reached.
        /// </summary>
        private ObscuredInt _retryCost;
        /// <summary>
        /// Set by UpdateUpgrades to 1.0 plus 5% for each upgrade level above 1; passed to every new
        /// Explosion as its size and time multipliers.
        /// </summary>
        private ObscuredFloat explParticleSizeMult;
        private ObscuredFloat explParticleTimeMult;
        /// <summary>
        /// Thresholds on an explosion's timeLeft that split its life into grow, hold and shrink
        /// phases in ProcessLogic; the PU copies are 1.5 times longer for a powered-up touch
        /// explosion.
        /// </summary>
        private ObscuredFloat explTimeTotal;
        private ObscuredFloat explTimeLeft1;
        private ObscuredFloat explTimeLeft1Resto;
        private ObscuredFloat explTimeLeft2;
        private ObscuredFloat explTimeTotalPU;
        private ObscuredFloat explTimeLeft1PU;
        private ObscuredFloat explTimeLeft1RestoPU;
        private ObscuredFloat explTimeLeft2PU;
        /// <summary>
        /// Full collision radius of an explosion during its hold phase.
        /// </summary>
        private ObscuredFloat explSize;

        /// <summary>
        /// Slots are reused: a new explosion takes the lowest null slot and an expired one is set
        /// back to null, so live entries need not be contiguous.
        /// </summary>
        private Explosion[] explosions = new Explosion[61];
        /// <summary>
        /// Sized for the largest stonesNumber in startLevel's table, which is 60.
        /// </summary>
        private Stone[] stones = new Stone[60];

        /// <summary>
        /// Seconds left in the counter-text pulse; set to 1.5 on each hit.
        /// </summary>
        private float txtExplosionSizeTime;

        private bool endingLevel;
        private float endLevelTimeElapsed;
        /// <summary>
        /// EndLevel's state: 0 waits, 1 decides win or game over, 2 waits for the fade-out, 3 is
        /// parked until the next level end resets it to 0.
        /// </summary>
        private int endLevelStep;

        /// <summary>
        /// A pooled particle effect plus the data ProcessLogic needs: timeLeft counts down each
        /// frame, and score is what each stone caught by this explosion adds.
        /// </summary>
        public class Explosion
        {
            public Transform trans;
            /// <summary>
            /// "White" for touch explosions, or the caught stone's type digit for chain explosions;
            /// it picks the prefab named "Explosion" plus this value.
            /// </summary>
            public string type;
            public float timeLeft;
            public int score;
            public bool initialPoweredUp;

            /// <summary>
            /// explSize and explTime are multipliers, not final values; with explTime 1.0 timeLeft
            /// starts at 3.304 s, or 4.956 s when powered up, which matches explTimeTotal and
            /// explTimeTotalPU from UpdateUpgrades, so ProcessLogic's phases begin at full size
            /// growth.
            /// </summary>
            public Explosion(Vector3 pos, string typ, int sco, float explSize, float explTime, bool _initialPoweredUp)
            {
                this.type = typ;
                this.score = sco;
                this.trans = PoolManager.Pools["Prefabs"].Spawn("Explosion" + typ);
                ParticleSystem particles = this.trans.GetComponent<ParticleSystem>();
                // Each explosion prefab needs a child named "Big Glow" with a ParticleSystem, or
                // Find returns null and this line throws.
                ParticleSystem particlesGlow = this.trans.Find("Big Glow").GetComponent<ParticleSystem>();

                this.initialPoweredUp = _initialPoweredUp;
                if (this.initialPoweredUp)
                {
                    this.timeLeft = 3.304f * explTime * 1.5f;
                    particles.startLifetime = 2.609f * explTime * 1.5f;
                    particlesGlow.startLifetime = 3.304f * explTime * 1.5f;
                }
                else
                {
                    this.timeLeft = 3.304f * explTime;
                    particles.startLifetime = 2.609f * explTime;
                    particlesGlow.startLifetime = 3.304f * explTime;
                }
                // .48 times 14.50 gives 6.96 world units per unit of explSize for the main
                // particles.
                particles.startSize = .48f * 14.50f * explSize;
                particlesGlow.startSize = 56.50f * explSize;

                this.trans.position = pos;
                // Simulate(0) then Play restarts a reused pooled system from its beginning.
                particles.Simulate(0);
                particles.Play();
                MasterAudio.PlaySoundAndForget("Explosion");
            }
        }

        /// <summary>
        /// A pooled stone with a velocity in world units per second and a fixed per-frame Euler
        /// rotation.
        /// </summary>
        public class Stone
        {
            public Transform trans;
            public Vector2 direction;
            public Vector3 rotation;
            public string type;

            public Stone(float speed)
            {
                // The integer Random.Range excludes its upper bound, so the type is "1" to "7",
                // matching the seven colours in newScoreTXT and the Stone and Explosion prefab
                // names.
                this.type = Random.Range(1, 8).ToString();
                // The spawn area is the same rectangle, x -8 to 254 and y 77 to 203, that
                // moveStones bounces off and that touches must fall in.
                Vector3 pos = new Vector3(Random.Range(-8.0f, 254.0f), Random.Range(77.0f, 203.0f), 100.0f);
                float rdX = Random.Range(-1.0f, 1.0f);
                float rdY = Random.Range(-1.0f, 1.0f);
                // Each axis keeps a magnitude of at least 0.1 before normalising, so no stone
                // moves almost purely along one axis; for example rdX 0.03 becomes 0.1 and rdY
                // -0.05 becomes -0.1.
                if (Mathf.Abs(rdX) < 1e-1) {
                    rdX = 0.1f * Mathf.Sign(rdX);
                }
                if (Mathf.Abs(rdY) < 1e-1) {
                    rdY = 0.1f * Mathf.Sign(rdY);
                }
                this.direction = new Vector2(rdX, rdY);
                // Normalising and then scaling gives every stone exactly speed units per second;
                // (0.1, 0.1) becomes (0.707, 0.707), and with speed 30 that is about (21.2, 21.2).
                this.direction.Normalize();
                this.direction = new Vector2( this.direction.x * speed, this.direction.y * speed );
                // A unit vector used as Euler degrees on each moveStones call, not scaled by frame
                // time.
                this.rotation = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                this.rotation.Normalize();
                this.trans = PoolManager.Pools["Prefabs"].Spawn("Stone" + this.type);
                this.trans.position = pos;
            }
        }

        public static GameLogic instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Public reads and private writes over the Obscured fields, which convert implicitly to
        /// and from int.
        /// </summary>
        public int score
        {
            get { return _score; }
            private set { _score = value; }
        }

        public int retriesLeft
        {
            get { return _retriesLeft; }
            private set { _retriesLeft = value; }
        }

        public int levelNumber
        {
            get { return _levelNumber; }
            private set { _levelNumber = value; }
        }

        public int retryCost
        {
            get { return _retryCost; }
            private set { _retryCost = value; }
        }

        /// <summary>
        /// Upgrade level read from MenuLogic; UpdateUpgrades turns it into explParticleSizeMult.
        /// </summary>
        private int explosionSize
        {
            get { return MenuLogic.instance.explosionSize; }
        }

        private int explosionTime
        {
            get { return MenuLogic.instance.explosionTime; }
        }

        void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Input is read before the logic step, so a touch's explosion is tested against stones in
        /// the same frame.
        /// </summary>
        void Update()
        {
            // explosions
            if (!MenuLogic.instance.paused &&
                !MenuLogic.instance.gamepaused &&
                !MenuLogic.instance.BlackScreen &&
                !endingLevel)
            {
                // A touch counts only before the first shot, or while the second-shot power-up is
                // still unused.
                if (!shot || secondShotAvailable)
                {
                    if (Input.touchCount >= 1)
                    {
                        // Only a new touch on the first finger fires; holding a finger down does
                        // not fire again.
                        if (Input.GetTouch(0).phase == TouchPhase.Began)
                        {
                            Vector3 touchPos = Input.GetTouch(0).position;
                            // z is the distance in front of the camera that ScreenToWorldPoint
                            // uses.
                            touchPos.z = 100;
                            Vector3 touchPosition = GameCamera.GetComponent<Camera>().ScreenToWorldPoint(touchPos);
                            // A touch outside the play rectangle is ignored and does not use up
                            // the shot.
                            if (touchPosition.x >= -8 &&
                                touchPosition.x <= 254 &&
                                touchPosition.y >= 77 &&
                                touchPosition.y <= 203)
                            {
                                if (!shot)
                                {
                                    // startLevel cleared all slots, so the first explosion always
                                    // lands in slot 0, and maxExplosions 1 lets ProcessLogic see
                                    // it.
                                    explosions[0] = new Explosion(touchPosition, "White", 50, explParticleSizeMult, explParticleTimeMult, MenuLogic.instance.powerUpExplosionTime);
                                    maxExplosions = 1;
                                    shot = true;
                                }
                                else
                                {
                                    // The second shot takes the lowest free slot; with slots 0 to
                                    // 2 live and maxExplosions 3, it lands in slot 3 and
                                    // maxExplosions becomes 4.
                                    MenuLogic.instance.SetSecondExplosionUsed();
                                    MenuLogic.instance.ImpulseShake();
                                    int i = 0;
                                    while (explosions[i] != null) { i++; }
                                    if (i >= maxExplosions) maxExplosions = i + 1;
                                    explosions[i] = new Explosion(touchPosition, "White", 50, explParticleSizeMult, explParticleTimeMult, MenuLogic.instance.powerUpExplosionTime);
                                    secondShotAvailable = false;
                                }
                            }
                        }
                    }
                }
            }

            secondsThisFrame = Time.deltaTime;
            if (!MenuLogic.instance.paused && !MenuLogic.instance.BlackScreen && !MenuLogic.instance.gamepaused)
            {
                // After a hit the font stays at 128 until 0.5 s remain, then shrinks linearly
                // toward 120; at 0.25 s left it is 124.
                if (txtExplosionSizeTime > 0.0f)
                {
                    if (txtExplosionSizeTime <= 0.5f)
                        txtExplosions.fontSize = 120 + (16 * txtExplosionSizeTime);
                    txtExplosionSizeTime -= Time.deltaTime;
                }

                // Each frame runs exactly one of the two, so no collisions are tested while a
                // level is ending.
                if (endingLevel)
                    EndLevel();
                else
                    ProcessLogic();
            }
        }

        /// <summary>
        /// Resets the game to level 1 with 3 retries and score 0; startLevel then stores that 0 as
        /// scoreRetry and picks a new seed before the fade-in starts.
        /// </summary>
        public void StartNewGame()
        {
            this.levelNumber = 1;
            this.retriesLeft = 3;
            this.txtLevel.text = this.levelNumber.ToString("00");
            this.secondShotAvailable = MenuLogic.instance.powerUpSecondExpl;
            this.score = 0;
            this.txtScore.text = this.score.ToString("0000000");
            endingLevel = false;
            this.startLevel();
            // GameFadeIn is started by name so that StopCoroutine("GameFadeIn") in Retry and
            // StopGameFadeIn can cancel it.
            this.StartCoroutine("GameFadeIn");
        }

        /// <summary>
        /// Spends a retry and restores the score from the start of the level; the level itself is
        /// rebuilt later by RetryFadeIn.
        /// </summary>
        public void Retry()
        {
            this.StopCoroutine("GameFadeIn");
            this.retriesLeft--;
            this.score = scoreRetry;
            this.txtScore.text = this.score.ToString("0000000");
        }

        /// <summary>
        /// Rebuilds the failed level; stones and explosions are despawned first so the reseeded
        /// startLevel fills a clean pool.
        /// </summary>
        public void RetryFadeIn()
        {
            // Runs whenever secondShotAvailable is false, whether the extra touch was spent or was
            // never granted.
            if (!secondShotAvailable)
            {
                MenuLogic.instance.SetSecondExplosionUsed();
            }
            this.txtLevel.text = this.levelNumber.ToString("00");
            PoolManager.Pools["Prefabs"].DespawnAll();
            this.StartCoroutine("GameFadeIn");
            this.startLevel(true);
        }

        public void StopGameFadeIn()
        {
            this.StopCoroutine("GameFadeIn");
        }

        /// <summary>
        /// Sets up the current levelNumber's stones and counters; with retry it replays the stored
        /// seed and keeps scoreRetry, otherwise it records the current score and a new seed.
        /// </summary>
        private void startLevel(bool retry = false)
        {
            if (retry)
            {
                // Reseeding before any Stone is built makes the Random.Range calls in the Stone
                // constructor repeat the first attempt's layout.
                Random.seed = levelSeed;
            }
            else
            {
                this.scoreRetry = score;
                this.levelSeed = System.Environment.TickCount;
                Random.seed = this.levelSeed;
            }
            this.shot = false;
            this.maxExplosions = 0;
            this.stonesExploded = 0;

            int i;
            float speed = 30.0f;
            // For levels 1 to 24 the count is 8 + 2 × level (level 4 gives 16) and the target
            // rises unevenly; from level 25 the count caps at 60 and speed falls by 0.2 per level,
            // starting from 29.8.
            switch (this.levelNumber)
            {
                case 1:
                    this.stonesNumber = 10;
                    this.stonesToExplodeNumber = 1;
                    break;
                case 2:
                    this.stonesNumber = 12;
                    this.stonesToExplodeNumber = 2;
                    break;
                case 3:
                    this.stonesNumber = 14;
                    this.stonesToExplodeNumber = 3;
                    break;
                case 4:
                    this.stonesNumber = 16;
                    this.stonesToExplodeNumber = 5;
                    break;
                case 5:
                    this.stonesNumber = 18;
                    this.stonesToExplodeNumber = 6;
                    break;
                case 6:
                    this.stonesNumber = 20;
                    this.stonesToExplodeNumber = 8;
                    break;
                case 7:
                    this.stonesNumber = 22;
                    this.stonesToExplodeNumber = 10;
                    break;
                case 8:
                    this.stonesNumber = 24;
                    this.stonesToExplodeNumber = 12;
                    break;
                case 9:
                    this.stonesNumber = 26;
                    this.stonesToExplodeNumber = 15;
                    break;
                case 10:
                    this.stonesNumber = 28;
                    this.stonesToExplodeNumber = 17;
                    break;
                case 11:
                    this.stonesNumber = 30;
                    this.stonesToExplodeNumber = 19;
                    break;
                case 12:
                    this.stonesNumber = 32;
                    this.stonesToExplodeNumber = 22;
                    break;
                case 13:
                    this.stonesNumber = 34;
                    this.stonesToExplodeNumber = 24;
                    break;
                case 14:
                    this.stonesNumber = 36;
                    this.stonesToExplodeNumber = 26;
                    break;
                case 15:
                    this.stonesNumber = 38;
                    this.stonesToExplodeNumber = 28;
                    break;
                case 16:
                    this.stonesNumber = 40;
                    this.stonesToExplodeNumber = 31;
                    break;
                case 17:
                    this.stonesNumber = 42;
                    this.stonesToExplodeNumber = 33;
                    break;
                case 18:
                    this.stonesNumber = 44;
                    this.stonesToExplodeNumber = 35;
                    break;
                case 19:
                    this.stonesNumber = 46;
                    this.stonesToExplodeNumber = 37;
                    break;
                case 20:
                    this.stonesNumber = 48;
                    this.stonesToExplodeNumber = 40;
                    break;
                case 21:
                    this.stonesNumber = 50;
                    this.stonesToExplodeNumber = 42;
                    break;
                case 22:
                    this.stonesNumber = 52;
                    this.stonesToExplodeNumber = 44;
                    break;
                case 23:
                    this.stonesNumber = 54;
                    this.stonesToExplodeNumber = 46;
                    break;
                case 24:
                    this.stonesNumber = 56;
                    this.stonesToExplodeNumber = 49;
                    break;
                case 25:
                    this.stonesNumber = 57; // max 60 gems
                    this.stonesToExplodeNumber = 50;
                    speed = 29.8f;
                    break;
                case 26:
                    this.stonesNumber = 58; // max 60 gems
                    this.stonesToExplodeNumber = 51;
                    speed = 29.6f;
                    break;
                case 27:
                    this.stonesNumber = 59; // max 60 gems
                    this.stonesToExplodeNumber = 52;
                    speed = 29.4f;
                    break;
                case 28:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 53;
                    speed = 29.2f;
                    break;
                case 29:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 54;
                    speed = 29.0f;
                    break;
                case 30:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 55;
                    speed = 28.8f;
                    break;
                case 31:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 56;
                    speed = 28.6f;
                    break;
                case 32:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 57;
                    speed = 28.4f;
                    break;
                case 33:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 58;
                    speed = 28.2f;
                    break;
                case 34:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 59;
                    speed = 28.0f;
                    break;
                case 35:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 59;
                    speed = 27.8f;
                    break;
                default:
                    this.stonesNumber = 60; // max 60 gems
                    this.stonesToExplodeNumber = 59;
                    // Level 36 gives 27.8 - 0.2 = 27.6, and level 40 gives 26.8.
                    speed = 27.8f - ((this.levelNumber - 35) * 0.200f);
                    break;

            }
            // The quicker power-up scales speed by 5%, so 30 becomes 31.5; the other power-up
            // lowers the target by one, so level 1 needs 0 stones.
            if (MenuLogic.instance.powerUpQuickerGems) speed *= 1.05f;
            if (MenuLogic.instance.powerUpLessGems) this.stonesToExplodeNumber--;

            // Only the first stonesNumber slots are refilled; every loop over stones stops at
            // stonesNumber, so later slots are not read.
            for (i = 0; i < this.stonesNumber; i++)
            {
                this.stones[i] = new Stone(speed) { };
            }
            // Clears all 61 slots so stale explosions are not processed and the first shot lands
            // in slot 0.
            for (i = 0; i < this.explosions.Length; i++)
            {
                this.explosions[i] = null;
            }
            txtExplosions.text = "00 / " + this.stonesToExplodeNumber.ToString("00");
            txtExplosions.fontSize = 120;
            txtExplosionSizeTime = 0.0f;
            MenuLogic.instance.UpdateNextLevelScreen(levelNumber, this.stonesNumber, this.stonesToExplodeNumber);
        }

        /// <summary>
        /// Moves stones every frame while the screen is black, because Update skips ProcessLogic
        /// during that time, and then asks MenuLogic to show the new-level screen.
        /// </summary>
        IEnumerator GameFadeIn()
        {
            MenuLogic.instance.StartCoroutine(MenuLogic.instance.FadeIn());
            while (MenuLogic.instance.BlackScreen)
            {
                this.moveStones();
                yield return null;
            }
            MenuLogic.instance.StartCoroutine(MenuLogic.instance.ShowNewLevelScreen());
        }

        /// <summary>
        /// Started by reference from EndLevel; EndLevel's step 2 polls BlackScreen rather than
        /// waiting on this coroutine.
        /// </summary>
        public IEnumerator GameFadeOut()
        {
            MenuLogic.instance.StartCoroutine(MenuLogic.instance.FadeOut());
            while (MenuLogic.instance.BlackScreen)
            {
                this.moveStones();
                yield return null;
            }
        }

        /// <summary>
        /// The level is rounded down to a multiple of 5 by integer division: level 4 costs 10,
        /// level 7 costs 15 and level 12 costs 20.
        /// </summary>
        private void GameOver()
        {
            this.retryCost = 10 + (this.levelNumber / 5 * 5);
            MenuLogic.instance.GameOver();
        }

        /// <summary>
        /// Step 0 lets stones keep moving for 1.5 s; the check runs before the increment, so the
        /// switch to step 1 happens on the frame after the elapsed time reaches 1.5.
        /// </summary>
        private void EndLevel()
        {
            switch (endLevelStep)
            {
                case 0:
                    if (endLevelTimeElapsed >= 1.500f)
                    {
                        endLevelStep = 1;
                    }
                    endLevelTimeElapsed += secondsThisFrame;
                    this.moveStones();
                    break;
                case 1:
                    // Reaching the target counts as a win even if stones remain; otherwise
                    // GameOver runs and control returns to ProcessLogic.
                    if (stonesExploded >= stonesToExplodeNumber)
                    {
                        StartCoroutine(GameFadeOut());
                        endLevelStep = 2;
                    }
                    else
                    {
                        this.GameOver();
                        endingLevel = false;
                    }
                    break;
                case 2:
                    if (!MenuLogic.instance.BlackScreen)
                    {
                        // levelNumber is raised before startLevel so the table uses the new level,
                        // and the non-retry path stores the score, including this level's points,
                        // as scoreRetry.
                        this.levelNumber++;
                        this.txtLevel.text = this.levelNumber.ToString("00");
                        PoolManager.Pools["Prefabs"].DespawnAll();
                        StartCoroutine("GameFadeIn");
                        endLevelStep = 3;
                        this.startLevel();
                        endingLevel = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Freezes the particles of every live explosion in the scanned slots; timers and stones
        /// already stop because Update skips its logic while paused.
        /// </summary>
        public void PauseGame()
        {
            for (int i = 0; i < maxExplosions; i++)
            {
                Explosion explos = this.explosions[i];
                if (explos != null)
                    explos.trans.GetComponent<ParticleSystem>().Pause();
            }
        }

        public void UnPauseGame()
        {
            for (int i = 0; i < maxExplosions; i++)
            {
                Explosion explos = this.explosions[i];
                if (explos != null)
                {
                    // Simulate with restart false advances the paused system slightly without
                    // rewinding it, and Play then resumes it.
                    explos.trans.GetComponent<ParticleSystem>().Simulate(0.01f, true, false);
                    explos.trans.GetComponent<ParticleSystem>().Play();
                }
            }
        }

        /// <summary>
        /// Moves each stone by velocity × secondsThisFrame and reflects it off the rectangle's
        /// edges.
        /// </summary>
        private void moveStones()
        {
            for (int i = 0; i < this.stonesNumber; i++)
            {
                Stone stone = this.stones[i];
                if (stone != null)
                {
                    stone.trans.Translate(stone.direction.x * secondsThisFrame, stone.direction.y * secondsThisFrame, 0f, Space.World);
                    // An overshoot is pushed back onto the wall and that axis of velocity is
                    // negated; at x -9.5 the stone moves 1.5 to x -8 and direction.x changes sign.
                    if (stone.trans.position.x < -8.0f)
                    {
                        stone.trans.Translate(-8.0f - stone.trans.position.x, 0f, 0f, Space.World);
                        stone.direction = new Vector2(-stone.direction.x, stone.direction.y);
                    }
                    else if (stone.trans.position.x > 254.0f)
                    {
                        stone.trans.Translate(254.0f - stone.trans.position.x, 0f, 0f, Space.World);
                        stone.direction = new Vector2(-stone.direction.x, stone.direction.y);
                    }
                    if (stone.trans.position.y < 77.0f)
                    {
                        stone.trans.Translate(0f, 77.0f - stone.trans.position.y, 0f, Space.World);
                        stone.direction = new Vector2(stone.direction.x, -stone.direction.y);
                    }
                    else if (stone.trans.position.y > 203.0f)
                    {
                        stone.trans.Translate(0f, 203.0f - stone.trans.position.y, 0f, Space.World);
                        stone.direction = new Vector2(stone.direction.x, -stone.direction.y);
                    }
                    stone.trans.Rotate(stone.rotation);
                }
            }
        }

        /// <summary>
        /// Spawns a floating score text at the stone's position, with z 90; types 1 to 7 get the
        /// matching stone colour and any other value gets white.
        /// </summary>
        private void newScoreTXT(string score, int type, Vector3 pos)
        {
            Transform newTXT = PoolManager.Pools["Prefabs"].Spawn("ScoreTXT");
            newTXT.position = new Vector3(pos.x, pos.y, 90.0f);
	        Color col;
            switch(type){
                case 1:
			        col = new Color(72.0f/255.0f, 103.0f/255.0f, 189.0f/255.0f, 1);
                    break;
                case 2:
			        col = new Color(55.0f/255.0f, 233.0f/255.0f, 71.0f/255.0f, 1);
                    break;
                case 3:
			        col = new Color(30.0f/255.0f, 227.0f/255.0f, 1.0f, 1);
                    break;
                case 4:
			        col = new Color(1.0f, 181.0f/255.0f, 99.0f/255.0f, 1);
                    break;
                case 5:
			        col = new Color(196.0f/255.0f, 59.0f/255.0f, 223.0f/255.0f, 1);
                    break;
                case 6:
			        col = new Color(223.0f/255.0f, 64.0f/255.0f, 64.0f/255.0f, 1);
                    break;
                case 7:
			        col = new Color(238.0f/255.0f, 233.0f/255.0f, 46.0f/255.0f, 1);
                    break;
                default:
			        col = new Color(1,1,1,1);
			        break;
            }
            newTXT.GetComponent<scoreTXTup>().setScore(score, col);
        }

        /// <summary>
        /// Same colours as newScoreTXT, but picked at random from 1 to 7 for the all-stones bonus.
        /// </summary>
        private void newBigScoreTXT(string score, Vector3 pos)
        {
            int newColorInt = Random.Range(1, 8);

            Transform newTXT = PoolManager.Pools["Prefabs"].Spawn("BigScoreTXT");
            newTXT.position = new Vector3(pos.x, pos.y, 90.0f);
            Color col;
            switch(newColorInt){
                case 1:
			        col = new Color(72.0f/255.0f, 103.0f/255.0f, 189.0f/255.0f, 1);
                    break;
                case 2:
			        col = new Color(55.0f/255.0f, 233.0f/255.0f, 71.0f/255.0f, 1);
                    break;
                case 3:
			        col = new Color(30.0f/255.0f, 227.0f/255.0f, 1.0f, 1);
                    break;
                case 4:
			        col = new Color(1.0f, 181.0f/255.0f, 99.0f/255.0f, 1);
                    break;
                case 5:
			        col = new Color(196.0f/255.0f, 59.0f/255.0f, 223.0f/255.0f, 1);
                    break;
                case 6:
			        col = new Color(223.0f/255.0f, 64.0f/255.0f, 64.0f/255.0f, 1);
                    break;
                case 7:
			        col = new Color(238.0f/255.0f, 233.0f/255.0f, 46.0f/255.0f, 1);
                    break;
                default:
			        col = new Color(1,1,1,1);
			        break;
            }
            newTXT.GetComponent<scoreTXTup>().setBigScore(score, col);
        }

        /// <summary>
        /// For each live explosion it computes the current radius, explodes every stone inside it
        /// into a new chain explosion, then ages the explosion; finally it moves the stones and
        /// checks whether the level has ended.
        /// </summary>
        private void ProcessLogic()
        {
            bool anyExplosionLive = false;
            // maxExplosions is re-read on each pass, so a chain explosion placed in a later slot
            // is processed in the same frame, at its starting radius.
            for (int i = 0; i < maxExplosions; i++)
            {
                Explosion explos = this.explosions[i];
                if (explos != null)
                {
                    anyExplosionLive = true;
                    float expSize;
                    if (explos.initialPoweredUp)
                    {
                        // With multiplier 1.0 the radius grows from 2.365 to 14.783 during the
                        // first 0.297 s, holds until 0.3601 s remain, then shrinks to 0; at
                        // timeLeft 3.1555 the fraction is 0.5, giving 8.574.
                        if (explos.timeLeft >= explTimeLeft1PU)
                            expSize = Mathf.Lerp( 0.16f*explSize, explSize, ((explTimeTotalPU - explos.timeLeft) / explTimeLeft1RestoPU) );
                        else if (explos.timeLeft >= explTimeLeft2PU)
                            expSize = explSize;
                        else
                            expSize = Mathf.Lerp( explSize, 0.0f, ( (explTimeLeft2PU - explos.timeLeft) / explTimeLeft2PU ) );
                    }
                    else
                    {
                        if (explos.timeLeft >= explTimeLeft1)
                            expSize = Mathf.Lerp( 0.16f*explSize, explSize, ((explTimeTotal - explos.timeLeft) / explTimeLeft1Resto) );
                        else if (explos.timeLeft >= explTimeLeft2)
                            expSize = explSize;
                        else
                            expSize = Mathf.Lerp( explSize, 0.0f, ( (explTimeLeft2 - explos.timeLeft) / explTimeLeft2 ) );
                    }
                    
                    // Uses center distance only, so a stone explodes when its center enters the
                    // radius, whatever its size.
                    for (int j = 0; j < stonesNumber; j++)
                    {
                        Stone target = this.stones[j];
                        if (target != null)
                        {
                            if (Vector3.Distance(target.trans.position, explos.trans.position) <= expSize)
                            {
                                MenuLogic.instance.HitShake();
                                int k = 0;
                                // Takes the lowest null slot for the new explosion; with slots 0
                                // and 2 live it lands in slot 1, and maxExplosions stays
                                // unchanged.
                                while (explosions[k] != null) { k++; }
                                if (k >= maxExplosions) maxExplosions = k + 1;
                                // The chain explosion uses the stone's type for its prefab and
                                // scores 50 more than the one that caught the stone, so the n-th
                                // link of a chain adds 50 × n points.
                                explosions[k] = new Explosion(target.trans.position, target.type, explos.score + 50, explParticleSizeMult, explParticleTimeMult, false);
                                // The type string is parsed back to 1 to 7 to pick the matching
                                // colour.
                                newScoreTXT(explos.score.ToString(), int.Parse(target.type), target.trans.position);
                                score += explos.score;
                                this.stonesExploded++;
                                this.txtScore.text = score.ToString("0000000");
                                txtExplosions.text = this.stonesExploded.ToString("00") + " / " + this.stonesToExplodeNumber.ToString("00");
                                txtExplosions.fontSize = 128;
                                txtExplosionSizeTime = 1.5f;
                                // Setting the slot to null makes later explosions in this frame
                                // and moveStones skip the stone.
                                PoolManager.Pools["Prefabs"].Despawn(target.trans);
                                this.stones[j] = null;
                                // The clear-all bonus is 800 + 200 × level, so level 3 adds 1400.
                                if (this.stonesExploded == this.stonesNumber)
                                {
                                    int newpoints = 800 + levelNumber * 200;
                                    score += newpoints;
                                    this.txtScore.text = score.ToString("0000000");
                                    newBigScoreTXT(newpoints.ToString("N0"), new Vector3(123.0f, 130.0f, 100.0f));
                                }
                            }
                        }
                    }
                    // The timer drops after the collision test, so an explosion still catches
                    // stones on its final frame.
                    explos.timeLeft -= secondsThisFrame;
                    if (explos.timeLeft <= 0.0f)
                    {
                        this.explosions[i] = null;
                    }
                }
            }
            this.moveStones();
            // anyExplosionLive was set before any slot was cleared this frame, so the end is
            // detected on the frame after the last explosion expires, and only once the first shot
            // exists.
            if (shot && !anyExplosionLive)
            {
                endLevelTimeElapsed = 0.0f;
                endLevelStep = 0;
                endingLevel = true;
            }
        }

        /// <summary>
        /// Upgrade level 1 gives multipliers of 1.0; level 3 gives 1 + 10 × 0.01 = 1.10, so
        /// explSize becomes about 16.26.
        /// </summary>
        public void UpdateUpgrades()
        {
            int upSize = (this.explosionSize - 1) * 5;
            int upTime = (this.explosionTime - 1) * 5;
            explParticleSizeMult = 1.0f + (upSize * 0.01f);
            explParticleTimeMult = 1.0f + (upTime * 0.01f);
            // 3.007 + 0.297 = 3.304, so the grow phase spans the first 0.297 × multiplier seconds
            // of an explosion's life; live explosions keep their timeLeft but use the new
            // thresholds.
            explTimeTotal = 3.304f * explParticleTimeMult;
            explTimeLeft1 = 3.007f * explParticleTimeMult;
            explTimeLeft1Resto = 0.297f * explParticleTimeMult;
            explTimeLeft2 = 0.3601f * explParticleTimeMult;
            explTimeTotalPU = explTimeTotal * 1.5f;
            explTimeLeft1PU = explTimeLeft1 * 1.5f;
            explTimeLeft1RestoPU = explTimeLeft1Resto * 1.5f;
            explTimeLeft2PU = explTimeLeft2 * 1.5f;
            explSize = 14.783f * explParticleSizeMult;
        }
    }
}
