/*
 * Aims and fires the active bubble from a bubble queue. Each LateUpdate reads pointer input and
 * traces a path with GetTrajectory, which circle-casts against walls, water and bubbles and
 * reflects off walls until it reaches a target. The aim line is drawn from a trimmed copy of that
 * path. A drag dequeues the bubble and hands the path to a coroutine that moves it point by point
 * and then raises BubbleLandedEvent. The shooting flag, set inside that coroutine, stops new
 * aiming or firing until the bubble arrives. Init must supply the board and queue before the first
 * LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter
{
    public sealed class BubbleLauncher : MonoBehaviour
    {
        /// <summary>
        /// Sets how far the drawn aim line reaches: basic keeps the path up to the first bounce,
        /// bounces2 up to the second, and infinite keeps the whole path.
        /// </summary>
        public enum AimLineMode
        {
            basic,
            bounces2,
            infinite
        }

        /// <summary>
        /// Path from GetTrajectory: the launch origin, then one point per wall bounce, then the
        /// landing point. HitBubble is the BaseBubble found on the collider that ended the path, or
        /// null if none was found.
        /// </summary>
        public struct TrajectoryData
        {
            public List<Vector2> WayPoints;
            public IBubble HitBubble;
        }

        /// <summary>
        /// World units the drawn aim line starts ahead of the bubble along the first segment, so it
        /// does not begin under the bubble itself.
        /// </summary>
        public float aimLineOffset = 0.8f;

        [SerializeField]
        private AimLineMode m_aimLineMode;

        [SerializeField]
        private AudioClip bounceSfx;

        [SerializeField]
        private AimLine aimLine;

        public AudioClip bubbleFireSfx;

        /// <summary>
        /// Scales board.cellRadius to get the radius of the thinner second cast in GetTrajectory;
        /// with the default 0.4 and a cell radius of 0.5 the inner cast radius is 0.2.
        /// </summary>
        public float smallBubbleRadiusFactor = 0.4f;

        /// <summary>
        /// Current aim path. Its WayPoints list is cleared every frame the player is not aiming,
        /// and an empty list is what stops a drag from firing.
        /// </summary>
        private TrajectoryData trajectoryData;

        private bool shooting;

        private bool isApplicationFocus = true;

        private float m_shootingSpeed = 30f;

        /// <summary>
        /// Preallocated buffers for the non-allocating circle casts; only index 0, the nearest hit,
        /// is ever read.
        /// </summary>
        private RaycastHit2D[] bigCircleCastHitResults = new RaycastHit2D[10];

        private RaycastHit2D[] smallCircleCastHitResults = new RaycastHit2D[10];

        private RaycastHit2D[] wallCastHitResults = new RaycastHit2D[10];

        /// <summary>
        /// The setter also switches the aim line to normal rendering only in basic mode, so mode
        /// changes should go through this property rather than the field.
        /// </summary>
        public AimLineMode aimLineMode
        {
            get
            {
                return m_aimLineMode;
            }
            set
            {
                m_aimLineMode = value;
                aimLine.isNormal = m_aimLineMode == AimLineMode.basic;
            }
        }

        public event Action<IBubble> BubbleThrownEvent;

        public event Action<IBubble, IBubble> BubbleLandedEvent;

        public float shootingSpeed
        {
            get
            {
                return m_shootingSpeed;
            }
            set
            {
                m_shootingSpeed = value;
            }
        }

        public IBoard board { get; set; }

        public BubbleQueue bubbleQueue { get; set; }

        public bool shootingEnabled { get; set; }

        /// <summary>
        /// Read from the global InputLocker each time, so another system can block shooting without
        /// touching this component.
        /// </summary>
        public bool shootingLocked
        {
            get
            {
                return InputLocker.IsLocked(InputLocker.Inputs.SHOOT);
            }
        }

        public bool firstTouch { get; set; }

        public IBubble lastBubbleShot { get; private set; }

        /// <summary>
        /// Must run before LateUpdate, which dereferences board and bubbleQueue on every aiming
        /// frame.
        /// </summary>
        public void Init(IBoard board, BubbleQueue bubbleQueue)
        {
            this.board = board;
            this.bubbleQueue = bubbleQueue;
            trajectoryData.WayPoints = new List<Vector2>();
        }

        private void OnDisable()
        {
            aimLine.Clear();
        }

        /// <summary>
        /// StartCoroutine runs ShootBubbleCoroutine synchronously up to its first yield, so
        /// shooting is already true and the waypoints are already copied before this method
        /// returns. Both matter because LateUpdate clears the shared WayPoints list right after
        /// calling Shoot.
        /// </summary>
        private void Shoot(IBubble thrownBubble, TrajectoryData trajectoryData, float speed)
        {
            if (shooting)
            {
                LogIt.Error(this, "Attempting to Shoot while we are already shooting.");
                return;
            }

            StartCoroutine(ShootBubbleCoroutine(thrownBubble, trajectoryData, speed));
            if (bubbleFireSfx)
            {
                AudioManager.instance.PlaySoundEffect(bubbleFireSfx);
            }

            lastBubbleShot = thrownBubble;

            if (BubbleThrownEvent != null)
            {
                BubbleThrownEvent(thrownBubble);
            }
        }

        /// <summary>
        /// Only fires the queue animator's "fire" trigger; the bubble starts moving after this
        /// nested coroutine completes.
        /// </summary>
        private IEnumerator PreBubbleShootingSequence(IBubble bubble)
        {
            if (bubbleQueue.bubbleQueueAnimator)
            {
                bubbleQueue.bubbleQueueAnimator.SetTrigger("fire");
            }

            yield break;
        }

        private IEnumerator ShootBubbleCoroutine(IBubble bubble, TrajectoryData trajectoryData, float speed)
        {
            // The struct copy still points at the same List as the launcher's field, so an array
            // snapshot is taken here before the caller clears that list.
            Vector2[] waypoints = trajectoryData.WayPoints.ToArray();
            shooting = true;

            yield return StartCoroutine(PreBubbleShootingSequence(bubble));

            if (bubbleFireSfx)
            {
                AudioManager.instance.PlaySoundEffect(bubbleFireSfx);
            }
            
            Transform bubbleTransform = bubble.gameObject.transform;

            IDontLandOnBoard dontLand = bubble as IDontLandOnBoard;
            INotifyWhenShot notify = bubble as INotifyWhenShot;
            if (notify != null)
            {
                notify.NotifyShot();
            }

            // Starts at index 1 because index 0 is the launch origin, where the bubble already
            // sits.
            for (int i = 1; i < waypoints.Length; i++)
            {
                Vector2 currentWaypoint = waypoints[i];
                // Direction is fixed once per segment, so the bubble moves in a straight line to
                // each waypoint.
                Vector2 direction = (currentWaypoint - (Vector2)bubbleTransform.position).normalized;
                bool reachedWaypoint = false;
                // A bubble implementing IDontLandOnBoard can end its flight early by reporting
                // isDone; ordinary bubbles always run every segment to the end.
                while (!reachedWaypoint && (dontLand == null || !dontLand.isDone))
                {
                    float distance = ((Vector2)bubbleTransform.position - currentWaypoint).magnitude;
                    // Frame-rate independent step; with speed 30 at 60 fps the bubble moves 0.5
                    // units per frame, so a 1.2 unit segment takes frames of 0.5, 0.5 and a final
                    // clamped 0.2.
                    Vector2 moveDelta = direction * speed * Time.deltaTime;

                    if (moveDelta.magnitude > distance)
                    {
                        moveDelta = Vector2.ClampMagnitude(moveDelta, distance);
                        reachedWaypoint = true;
                    }

                    bubbleTransform.position += (Vector3)moveDelta;
                    yield return null;
                }

                // Every waypoint except the last is a wall bounce, so the bounce sound plays there
                // but not at the landing point.
                if (i != waypoints.Length - 1)
                {
                    OnBubbleHitWall();
                }
            }

            // Only bubbles that land on the board raise BubbleLandedEvent; the others are told
            // their path ended and handle the rest themselves.
            if (dontLand == null)
            {
                OnBubbleLanded(bubble, trajectoryData.HitBubble);
            }
            else
            {
                dontLand.FinishedTrajectory();
            }

            // Cleared only after landing is handled, so LateUpdate keeps aiming blocked until the
            // landing listeners have run.
            shooting = false;
        }

        private void OnBubbleHitWall()
        {
            if (bounceSfx)
            {
                AudioManager.instance.PlaySoundEffect(bounceSfx);
            }
        }

        /// <summary>
        /// Without a listener the landed bubble is not placed anywhere, so the missing subscriber
        /// is logged as an error.
        /// </summary>
        private void OnBubbleLanded(IBubble thrownBubble, IBubble hitBubble)
        {
            if (BubbleLandedEvent == null)
            {
                LogIt.Error(this, "OnBubbleLanded has no listeners.");
                return;
            }
            
            BubbleLandedEvent(thrownBubble, hitBubble);
        }

        /// <summary>
        /// Uses the property so the aim line's normal flag is reset along with the mode.
        /// </summary>
        public void Finish()
        {
            aimLine.Clear();
            aimLineMode = AimLineMode.basic;
        }

        /// <summary>
        /// -1 is the mouse pointer ID for EventSystem, 0 the first touch, matching whichever input
        /// device is present.
        /// </summary>
        public int fingerId
        {
            get
            {
                return Input.mousePresent ? -1 : 0;
            }
        }

        /// <summary>
        /// Unity passes true when the application gains focus, so the flag is true while focused
        /// and blocks aiming and firing while not.
        /// </summary>
        private void OnApplicationFocus(bool pauseState)
        {
            isApplicationFocus = pauseState;
        }

        private void LateUpdate()
        {
            // While the pointer is over UI, the path is emptied so a drag on a UI element cannot
            // fire a shot.
            if (EventSystem.current.IsPointerOverGameObject(fingerId))
            {
                if (trajectoryData.WayPoints == null)
                {
                    trajectoryData.WayPoints = new List<Vector2>();
                }
                else
                {
                    trajectoryData.WayPoints.Clear();
                }
                aimLine.Clear();
                return;
            }

            if (shooting || bubbleQueue.isAnimating || bubbleQueue.activeBubble == null || !shootingEnabled || shootingLocked || !isApplicationFocus)
            {
                if (trajectoryData.WayPoints == null)
                {
                    trajectoryData.WayPoints = new List<Vector2>();
                }
                else
                {
                    trajectoryData.WayPoints.Clear();
                }
                aimLine.Clear();
                return;
            }

            Vector3 mousePosition;
            bool isDrag;
            bool isMouseDown;
            int touchFingerId;
            MouseInput.GetMouse(out mousePosition, out isDrag, out isMouseDown, out touchFingerId);

            // Aims only for the first two touches. While firstTouch is set, aiming is skipped
            // until the drag branch below clears it.
            if (isMouseDown && touchFingerId < 2)
            {
                if (firstTouch)
                {
                    return;
                }
                // The direction is the vector from the active bubble to the pointer, so the shot
                // heads toward where the player touches.
                bool foundDirection = GetTrajectory(bubbleQueue.activeBubble.gameObject.transform.position, mousePosition - bubbleQueue.activeBubble.gameObject.transform.position, false, out trajectoryData);
                aimLine.SetColorMask(bubbleQueue.activeBubble.bubbleColorMask);
                if (foundDirection)
                {
                    // The aim line works on a copy so the offsets and trimming below never change
                    // the path the bubble will actually fly.
                    List<Vector2> waypoints = new List<Vector2>(trajectoryData.WayPoints);
                    // Safe to index [1] because GetTrajectory only returns true with at least two
                    // waypoints.
                    Vector2 firstDirection = (waypoints[1] - waypoints[0]).normalized;
                    waypoints[0] += firstDirection * aimLineOffset;

                    // Pushes the end of the drawn line one cell radius past the landing centre, so
                    // the line reaches into the target.
                    waypoints[waypoints.Count - 1] +=
                        (waypoints[waypoints.Count - 1] - waypoints[waypoints.Count - 2]).normalized * board.cellRadius;

                    int maxDistanceFactor = 0;
                    // Basic mode keeps origin, first bounce and one more point. Example: if that
                    // last segment is 5 units long, it is redrawn as 2 units from the bounce; a
                    // segment of 1 unit or less is left as it is.
                    if (waypoints.Count >= 3 && aimLineMode == AimLineMode.basic)
                    {
                        if (waypoints.Count > 1 + 2)
                        {
                            waypoints.RemoveRange(1 + 2, waypoints.Count - (1 + 2));
                        }
                        maxDistanceFactor = 2;
                        Vector2 distanceDirection = (waypoints[2] - waypoints[1]);
                        if (distanceDirection.magnitude > 1.0f)
                        {
                            waypoints[2] = waypoints[1] + (waypoints[2] - waypoints[1]).normalized*maxDistanceFactor;
                        }
                    }

                    // Same trimming as basic mode, but keeps four points, so the line shows two
                    // bounces before the tail is shortened.
                    if (waypoints.Count >= 4 && aimLineMode == AimLineMode.bounces2)
                    {
                        if (waypoints.Count > 1 + 3)
                        {
                            waypoints.RemoveRange(1 + 3, waypoints.Count - (1 + 3));
                        }
                        maxDistanceFactor = 2;
                        Vector2 distanceDirection = (waypoints[3] - waypoints[2]);
                        if (distanceDirection.magnitude > 1.0f)
                        {
                            waypoints[3] = waypoints[2] + (waypoints[3] - waypoints[2]).normalized*maxDistanceFactor;
                        }
                    }

                    aimLine.bubbleBeingHit = trajectoryData.HitBubble;
                    aimLine.SetWorldSpacePoints(waypoints.ToArray());

                    // A ColorClearBoosterBubble may only be fired at an ordinary bubble. For no
                    // hit, or a freeze, item or NPC bubble, the path is emptied and the line
                    // disabled, so the drag check below cannot fire.
                    if (bubbleQueue.activeBubble is ColorClearBoosterBubble)
                    {
                        if (trajectoryData.HitBubble == null || trajectoryData.HitBubble is FreezeBallBubble || trajectoryData.HitBubble is ItemBubble || trajectoryData.HitBubble is NpcBubble)
                        {
                            trajectoryData.WayPoints.Clear();
                            aimLine.isDisabled = true;
                        }
                        else
                        {
                            aimLine.isDisabled = false;
                        }
                    }
                    else if (bubbleQueue.activeBubble is BounceSuperBubble)
                    {
                        // Four or more points means two or more bounces, which disables firing a
                        // BounceSuperBubble.
                        aimLine.isDisabled = trajectoryData.WayPoints.Count >= 4;
                    }
                    else
                    {
                        aimLine.isDisabled = false;
                    }
                }
                else
                {
                    trajectoryData.WayPoints.Clear();
                    aimLine.Clear();
                }
            }

            if (isDrag && isApplicationFocus)
            {
                // The first drag after firstTouch is consumed without firing and returns before
                // the path is cleared.
                if (firstTouch)
                {
                    firstTouch = false;
                    return;
                }
                
                LogIt.Garth(this, "trajectoryData has " + trajectoryData.WayPoints.Count + " waypoints.");
                // Fires only with a usable path of at least two points and an aim line that is not
                // disabled.
                if (trajectoryData.WayPoints.Count >= 2 && !aimLine.isDisabled)
                {
                    IBubble thrownBubble = bubbleQueue.Dequeue();

                    bool isDontLand = (thrownBubble as IDontLandOnBoard) != null;

                    if (!isDontLand)
                    {
                        Shoot(thrownBubble, trajectoryData, shootingSpeed);
                    }
                    else
                    {
                        // Bubbles that do not land are re-traced with bubbles ignored, so their
                        // path runs through bubbles and stops only at walls or water.
                        GetTrajectory(thrownBubble.gameObject.transform.position, mousePosition - thrownBubble.gameObject.transform.position, isDontLand, out trajectoryData);
                        Shoot(thrownBubble, trajectoryData, shootingSpeed);
                    }
                }

                // Clearing here is safe for the shot already started, because the coroutine has
                // already taken its own array copy.
                trajectoryData.WayPoints.Clear();
                aimLine.Clear();
            }
        }

        /// <summary>
        /// Returns false and leaves an empty or partial path when no target is reached. Otherwise
        /// WayPoints runs from initialPoint through each wall reflection to the landing point.
        /// </summary>
        public bool GetTrajectory(Vector2 initialPoint, Vector2 direction, bool ignoreBubbles, out TrajectoryData trajectoryData)
        {
            trajectoryData = default(TrajectoryData);
            trajectoryData.WayPoints = new List<Vector2>();

            float MIN_SHOOTING_ANGLE = 25f;
            float angleBetweenDirectionAndHorizontal = Vector2.Angle(Vector2.right, direction);
            // Rejects downward aims and any aim within 25 degrees of horizontal. Example:
            // direction (1, 0.3) is about 16.7 degrees and fails, while (1, 1) is 45 degrees and
            // passes.
            if (direction.y < 0 || angleBetweenDirectionAndHorizontal < MIN_SHOOTING_ANGLE || 180 - angleBetweenDirectionAndHorizontal < MIN_SHOOTING_ANGLE)
            {
                return false;
            }
            
            Vector2 origin = initialPoint;
            trajectoryData.WayPoints.Add(origin);

            direction = direction.normalized;
            float bubbleRadius = board.cellRadius;
            float smallerBubbleRadius = bubbleRadius * smallBubbleRadiusFactor;
            int raycastCount = 0;
            int BREAKOUT = 10;

            int BUBBLELAYER = 8;
            int WALLLAYER = 11;
            int WATERLAYER = 12;
            int CHECKWALLLAUNCH = 20;
            

            LayerMask layers;
            // Ignoring bubbles leaves only the wall and water layers, so the path can stop only on
            // water.
            if (ignoreBubbles)
            {
                layers = (1 << WALLLAYER) | (1 << WATERLAYER);
            }
            else
            {
                layers = (1 << WALLLAYER) | (1 << WATERLAYER) | (1 << BUBBLELAYER) | (1 << CHECKWALLLAUNCH);
            }
            bool foundCollisionPoint = false;
            while(!foundCollisionPoint)
            {
                Vector2 collisionPoint;
                
                // The wide cast, one cell radius, finds the nearest thing the bubble's full body
                // would touch. The origin is nudged 0.1 along the path so a cast from a bounce
                // point does not hit the wall it is leaving.
                int raycastHitCount = Physics2D.CircleCastNonAlloc(origin + direction*0.1f, bubbleRadius, direction, bigCircleCastHitResults, float.PositiveInfinity, layers);
                if (raycastHitCount > 0)
                {
                    collisionPoint = bigCircleCastHitResults[0].centroid;
                    // A wall hit keeps the wide cast's centroid as the bounce point and the loop
                    // continues without a target.
                    if (bigCircleCastHitResults[0].collider.gameObject.layer == WALLLAYER)
                    {
                    }
                    else
                    {
                        // A narrower cast from the same origin checks whether the centre line
                        // really reaches a bubble or water, or whether the wide cast only grazed
                        // it on the way to a wall.
                        int innerHitCount = Physics2D.CircleCastNonAlloc(origin, smallerBubbleRadius, direction, smallCircleCastHitResults, float.PositiveInfinity, layers);
                        if (innerHitCount > 0)
                        {
                            if (smallCircleCastHitResults[0].collider.gameObject.layer == WALLLAYER)
                            {
                                //we need to do circle cast for the target position here
                                int hitCount = Physics2D.CircleCastNonAlloc(origin + direction*0.1f, bubbleRadius, direction, wallCastHitResults, float.PositiveInfinity, 1 << WALLLAYER);
                                if (hitCount > 0)
                                {
                                    collisionPoint = wallCastHitResults[0].centroid;
                                }
                            }
                            else
                            {
                                if (smallCircleCastHitResults[0].collider.gameObject.layer == CHECKWALLLAUNCH)
                                {
                                    // Layer 20 puts the landing point past the centroid, while
                                    // other targets pull it back. With cell radius 0.5 and inner
                                    // radius 0.2, layer 20 gives centroid + 0.7·direction and the
                                    // others centroid − 0.3·direction.
                                    collisionPoint = smallCircleCastHitResults[0].centroid + smallerBubbleRadius * direction + direction * bubbleRadius;
                                }
                                else
                                {
                                    collisionPoint = smallCircleCastHitResults[0].centroid + smallerBubbleRadius * direction - direction * bubbleRadius;
                                }

                                foundCollisionPoint = true;

                                var hitBubble = smallCircleCastHitResults[0].collider.GetComponentInChildren<BaseBubble>();
                                trajectoryData.HitBubble = hitBubble;
                                // A landing point below the segment's origin is dropped, so the
                                // path ends at the previous point. If that leaves only the origin,
                                // the check after the loop returns false.
                                if (collisionPoint.y < origin.y)
                                {
                                    break;        
                                }
                            }
                        }
                        
                    }
                }
                else
                {
                    return false;
                }

                trajectoryData.WayPoints.Add(collisionPoint);
                // Every bounce mirrors only the x component, so walls are treated as vertical.
                direction = new Vector2(-direction.x, direction.y);

                ++raycastCount;
                origin = trajectoryData.WayPoints[trajectoryData.WayPoints.Count - 1];
                // Stops after ten casts. Because the count also rises on the cast that finds the
                // target, a target found on the tenth cast is rejected too.
                if (raycastCount == BREAKOUT)
                {
                    Debug.LogWarning("Going On Infinite Loop. Breaking the loop.");
                    return false;
                }
            }
            

            if (trajectoryData.WayPoints.Count < 2)
            {
                trajectoryData.WayPoints.Clear();
                trajectoryData.HitBubble = null;
                LogIt.Error("BubbleLauncher", "Cannot have a trajectory with " + trajectoryData.WayPoints.Count + " points. Went through " + raycastCount + " raycasts.");
                return false;
            }

            
            return true;
        }

        /// <summary>
        /// Has an effect only when the assigned aim line is a SmurfAimLine; any other aim line
        /// ignores the index.
        /// </summary>
        public void SetBubbleIndexForAimline(int bubbleIndex)
        {
            SmurfAimLine temp = aimLine as SmurfAimLine;
            if (temp != null)
            {
                temp.SetImpactAimLineBubbleIndex(bubbleIndex);
            }
        }
    }
}
