/*
 * A freeze ball that occupies a board cell but can never be popped: Pop does nothing and
 * isPoppable is false. In play it spawns at almost zero scale. PlayCastAnimation then flies its
 * art in from a viewport point near the top of the screen, clears the layer-0 bubble in its cell,
 * moves itself to layer 0 and raises CastAnimationCompleted. When dropped, it is pushed by
 * physics, flown back to that viewport point and hits the boss. It holds a SmurfBoard turn lock
 * from the start of the drop until the hit. In a scene whose name contains "editor" it shows at
 * full scale, and its save data records column, row and layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;


namespace QuameVio.Lannodex
{
    /// <summary>
    /// Art component that exposes the freeze effect object; OnSpawn hides the effect and
    /// CastRoutine reveals it.
    /// </summary>
    public class FreezeBallArtPoolable : BubbleArtPoolable
    {
        [SerializeField]
        private GameObject m_freezeBubbleEffect;

        public GameObject FreezeBubbleEffect{get{return m_freezeBubbleEffect;}}
    }

    public class FreezeBallBubble : MovingSmurfsBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        private AudioClip m_freezeBallReleaseClip;

        [SerializeField]
        private AudioClip m_freezeBallLandClip;

        /// <summary>
        /// Raised with this bubble at the very end of CastRoutine, after the move to layer 0; an
        /// early exit for missing art or camera skips it.
        /// </summary>
        public System.Action<IBubble> CastAnimationCompleted;

        /// <summary>
        /// Assigned only outside the editor when the art carries FreezeBallArtPoolable; CastRoutine
        /// logs an error on every frame it is null.
        /// </summary>
        private GameObject m_effectParticle;

        public override bool isPoppable{get { return false;}}

        #region Inspector

        [SerializeField]
        private Vector2 viewportCastSource = new Vector2(0.5f, 0.85f);

        /// <summary>
        /// World distance to the target under which the landing clip plays, once per cast.
        /// </summary>
        [SerializeField]
        private float m_arriveDistance = 0.1f;

        #endregion

        #region Unity

        private string m_boardLockKeyBackingField;
        /// <summary>
        /// Type name plus instance ID, so LockBoard and UnlockBoard add and remove this ball's own
        /// key and never another object's.
        /// </summary>
        private string BoardLockKey
        {
            get
            {
                if(string.IsNullOrEmpty(m_boardLockKeyBackingField))
                {
                    m_boardLockKeyBackingField = GetType() + "-" +  gameObject.GetInstanceID();
                }
                return m_boardLockKeyBackingField;
            }
        }

        #endregion

        #region IBubble implementation

        public override void OnSpawn ()
        {
            SetArt (artPrefab, artPlacement);

            if (isLevelEditor) {
                // This is because on the level editor, it's supposed to pop on tap rather than shooting
                // like a cannon like a real Bubble would do.
                artPlacement.localScale = Vector3.one;
            } else {
                // Keeps the art hidden until CastRoutine scales it back up.
                artPlacement.localScale = 0.00001f * Vector3.one;
                if(bubbleArt.GetComponent<FreezeBallArtPoolable>())
                {
                    // Can be updated to pool logic if performance is a problem.
                    m_effectParticle = bubbleArt.GetComponent<FreezeBallArtPoolable>().FreezeBubbleEffect;
                    m_effectParticle.SetActive(false);
                }
            }

            base.OnSpawn ();
        }

        public void PlayCastAnimation()
        {
            StartCoroutine(CastRoutine());
        }

        private IEnumerator CastRoutine() 
        {
            if(bubbleArt == null || bubbleArt.transform == null)
            {
                LogIt.Error(this, "null bubbleArt or bubbleArt.transform");
                yield break;
            }

            // play SFX
            AudioManager.instance.PlaySoundEffect(m_freezeBallReleaseClip);

            // The cell position of the art is the destination; the art is moved away and then
            // tweened back here.
            var targetPosition = bubbleArt.transform.position;
            Vector3 viewportPosition = viewportCastSource;
            if(Camera.main == null || Camera.main.transform == null)
            {
                LogIt.Error(this, "null Camera.main or transform");
                yield break;
            }
            // Distance along z from the camera, so ViewportToWorldPoint lands on the art's depth
            // plane; with the art at z 0 and the camera at z -10, z becomes 10.
            viewportPosition.z = bubbleArt.transform.position.z - Camera.main.transform.position.z;
            // put at "source"
            bubbleArt.transform.position = Camera.main.ViewportToWorldPoint(viewportPosition);

            var startPosition = bubbleArt.transform.position;

            // Wait a random amount to not be sync
            yield return new WaitForSeconds(UnityEngine.Random.value);

            // tween fast to target (position tween, scale tween)
            // while tweening, activate freezeball effect on cast animation

            float elapsedTime = 0f;
            var lifeTime = 1f;
            var playedArrive = false;
            // Runs for about one second. Eased t drives both position and scale, so the art grows
            // from nothing to full size as it arrives. Because time is added after t is computed,
            // the last t can fall short of 1, which is why the position and scale are snapped
            // afterwards.
            while(elapsedTime <= lifeTime)
            {
                // Position
                var t = Interpolate.EaseOutSine(0, 1, elapsedTime, lifeTime); // EaseOutSine gave the result we're looking for

                // Scale
                var newPosition = Vector3.Lerp(startPosition, targetPosition, t);
                bubbleArt.transform.position = newPosition;
                if(artPlacement != null)
                {
                    artPlacement.localScale = t * Vector3.one;
                }
                
                // Time
                elapsedTime += Time.deltaTime;

                // Anim Effect
                if(m_effectParticle == null) {LogIt.Error(this, "null m_effectParticle"); }
                else
                {
                    // The freeze effect turns on once the cast is past 0.2 seconds and stays on.
                    if(elapsedTime > 0.2f && !m_effectParticle.activeSelf )
                    {
                        m_effectParticle.SetActive (true);
                    }
                }

                // Arrive sound
                if (!playedArrive && Vector3.Distance(newPosition, targetPosition) < m_arriveDistance)
                {
                    AudioManager.instance.PlaySoundEffect(m_freezeBallLandClip);
                    playedArrive = true;
                }
                
                yield return null;
            }
            bubbleArt.transform.position = targetPosition;
            if(artPlacement != null)
            {
                artPlacement.localScale = Vector3.one;
            }

            yield return null;
            // Runs only after the art has settled, so the covered bubble disappears as the freeze
            // ball arrives.
            RemoveBubbleUnderneathAndSetLayerToZero();


            if(CastAnimationCompleted != null)
            {
                CastAnimationCompleted(this);
            }
        }

        /// <summary>
        /// Example: a ball at layer 1 over bubble X at layer 0. X is removed and returned to the
        /// pool, the ball is removed from layer 1, and it is stored again in the same cell at layer
        /// 0.
        /// </summary>
        void RemoveBubbleUnderneathAndSetLayerToZero()
        {
            var bubbleToRemove = board.GetCell(Position, 0);       // Supports layering
            if (bubbleToRemove != null)
            {
                board.RemoveCell(bubbleToRemove.Position, bubbleToRemove.layer);
                PoolManager.PoolObject(bubbleToRemove.gameObject);
            }

            var cachedPosition = Position;
            board.RemoveCell(Position, layer);
            layer = 0;                                                          // Don't move this line before the assignment of cachedPosition
            board.SetCell(cachedPosition, this, layer);
        }

        public void SetToFrontLayerForLevelEditor(){
            // Puts the ball on layer 1 in the editor, so it is placed over the colored bubble that
            // FreezeBallPaintable requires.
            layer = 1;
        }

        public override void Pop ()
        {
            //ignore
        }

        /// <summary>
        /// Runs while the board is locked: random physics fall, tween to the viewport point, boss
        /// hit, unlock, pop animation, drop-end event. Each wait checks that the object is still
        /// active and bails out with an error if not.
        /// </summary>
        protected override IEnumerator DropSequenceRoutine()
        {
            if(!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Cannot run DropSequenceRoutine on an inactive gameObject.");
                yield break;
            }

            LockBoard();

            var minHorizontalForce = -100f;
            var maxHorizontalForce = 100f;

            var minVerticalForce = -50f;
            var maxVerticalForce = 50f;

            var minTorque = 0f;
            // Both bounds are 0, so AddTorque adds no spin.
            var maxTorque = 0f;

            var popOnYPosition = -3.5f; // Y position that will cause popping

            var minDropDuration = 0.5f;
            var maxDropDuration = 1f;

            gameObject.layer = 10; // drop layer

            // The Rigidbody2D is added for this drop only and destroyed after the boss hit.
            var rigidbody2d = gameObject.AddComponent<Rigidbody2D>();
            rigidbody2d.isKinematic = false;
            rigidbody2d.gravityScale = 1f;

            // Random push of up to 100 sideways and 50 up or down, with normal gravity.
            var horizontalForce = Vector2.right * UnityEngine.Random.Range(minHorizontalForce, maxHorizontalForce);
            var verticalForce = Vector2.up * UnityEngine.Random.Range(minVerticalForce, maxVerticalForce);

            Vector2 totalForce = horizontalForce + verticalForce;
            rigidbody2d.AddForce(totalForce);

            var torqueForce = UnityEngine.Random.Range(minTorque, maxTorque);
            rigidbody2d.AddTorque(torqueForce);

            // Falls freely for a random 0.5 to 1 second before the tween takes over.
            var dropDuration = UnityEngine.Random.Range(minDropDuration, maxDropDuration);
            float elapsedTime = 0f;
            while(elapsedTime < dropDuration)
            {
                elapsedTime += Time.deltaTime;
                yield return null;

                if(gameObject.activeInHierarchy){ continue;}

                LogIt.Error(this, "Unexpected destroy during drop.");
                yield break;
            }

            yield return StartCoroutine(TweenToBossRoutine());

            if(!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Unexpected destroy mid drop.");
                yield break;
            }

            // hit boss
            var bossAnim = FindObjectOfType<BossAnimationController>();
            // A missing boss is logged, but the sequence still continues to unlock the board.
            if(bossAnim == null) {LogIt.Error(this, "null bossAnim");}
            else
            {
                bossAnim.GetHit();
            }

            if(rigidbody2d != null)
            {
                Destroy(rigidbody2d);
            }

            // Reached-target is sent before the unlock, and drop-end only after the pop animation.
            DispatchReachedTargetEvent();

            // Unlocking here, freeze ball should stay for one second
            UnlockBoard();

            yield return StartCoroutine(PopAnimationSequence());

            if(!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Unexpected destroy during pop.");
                yield break;
            }

            DispatchDropEndEvent();
            yield break;
        }

        /// <summary>
        /// Moves the whole object, not just the art, toward the cast source. Each frame it lerps
        /// from the current position by an exponential ease-in t, so it barely moves at first and
        /// closes in quickly near 0.75 seconds, then snaps to the target.
        /// </summary>
        private IEnumerator TweenToBossRoutine() 
        {
            float elapsedTime = 0f;
            Vector3 viewportPosition = viewportCastSource;
            // Same depth conversion as in CastRoutine, using the art's z.
            viewportPosition.z = bubbleArt.transform.position.z - Camera.main.transform.position.z;       // world unit conversion
            var target = Camera.main.ViewportToWorldPoint(viewportPosition);
            while(elapsedTime <= 0.75f)
            {
                float t = Interpolate.EaseInExpo(0,1, elapsedTime, 0.75f);
                
                elapsedTime += Time.deltaTime;
                transform.position = Vector3.Lerp(transform.position, target, t);
                
                yield return null;
            }
            transform.position = target;
        }

        private void LockBoard()
        {
            var smurfBoard = board as SmurfBoard;
            if(smurfBoard != null)
            {
                smurfBoard.TurnLocks.Add(BoardLockKey);
            }
        }

        private void UnlockBoard()
        {
            var smurfBoard = board as SmurfBoard;
            if(smurfBoard != null)
            {
                smurfBoard.TurnLocks.Remove(BoardLockKey);
            }
        }

        #endregion
        private bool isLevelEditor {
            get {
                // Case-insensitive check, evaluated on every access; any active scene with
                // "editor" in its name counts.
                return SceneManager.GetActiveScene ().name.ToLower ().Contains ("editor");
            }
        }

        #region ISaveGame implementation

        /// <summary>
        /// Only position and layer are saved; no color data is written.
        /// </summary>
        public override Dictionary<string, object> GetSaveData ()
        {
            var data = new Dictionary<string,object> ();
            data.Add ("col",col);
            data.Add ("row",row);
            data.Add ("layer",layer);
            return data;
        }

        /// <summary>
        /// col and row must be present. Convert.ToInt32 accepts any numeric type a deserializer may
        /// box, and data without "layer" leaves the current layer unchanged.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            col = Convert.ToInt32(saveData["col"]);
            row = Convert.ToInt32(saveData["row"]);
            if(saveData.ContainsKey("layer"))
            {
                layer = Convert.ToInt32(saveData["layer"]);
            }
        }

        #endregion
    }
}
