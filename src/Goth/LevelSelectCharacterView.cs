/*
 * Moves the level-select character with DOTween sequences and chooses its run or idle animation
 * and facing. MoveTo walks along x and jumps ahead when the gap is long, while the elevator
 * methods move in x and y together by k_elevatorYOffset. Every move first stops the running
 * sequence, so the newest call wins. IsMoving stays true from the start of a move until its final
 * callback or a Reset. Initialise must set the speed before any move, since move times divide by
 * it.
 */
using CoreFramework;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Goth
{
    public class LevelSelectCharacterView : PlayerView
    {
        [SerializeField]
        MeshRenderer m_meshRenderer;

        /// <summary>
        /// Current movement sequence; it is stopped before each new move, in Reset and in
        /// OnDestroy.
        /// </summary>
        Sequence m_sequence;

        float m_moveSpeed;
        bool m_moving;

        const float k_elevatorYOffset = 0.338f;

        const float k_teleportThreshold = 14.0f;
        const float k_moveThreshold = 0.01f;

        readonly Vector3 k_scaleFlipped = new Vector3(-1f, 1f, 1f);

        public bool IsMoving
        {
            get { return m_moving; }
        }

        public MeshRenderer MeshRenderer
        {
            get { return m_meshRenderer; }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialise(float moveSpeed)
        {
            m_moveSpeed = moveSpeed;
        }

        public void MoveTo(float targetXPos)
        {
            var diffX = targetXPos - transform.localPosition.x;
            // Moves of 0.01 units or less are ignored, leaving state and facing unchanged.
            if (Mathf.Abs(diffX) > k_moveThreshold)
            {
                m_sequence.Stop(throwMissingReferenceException: false);
                m_sequence = DOTween.Sequence();

                m_moving = true;

                // Example: at x 50 with target 10, diffX is -40, so the character is placed at 24
                // and runs only the last 14 units, facing left. Any gap over 14 is walked as
                // exactly 14.
                if (Mathf.Abs(diffX) > k_teleportThreshold)
                {
                    // Handle teleport point cross
                    if (diffX < 0f)
                    {
                        var positionUpdated = transform.localPosition;
                        positionUpdated.x = targetXPos + k_teleportThreshold;
                        transform.localPosition = positionUpdated;

                        diffX = -k_teleportThreshold;
                    }
                    else
                    {
                        var positionUpdated = transform.localPosition;
                        positionUpdated.x = targetXPos - k_teleportThreshold;
                        transform.localPosition = positionUpdated;

                        diffX = k_teleportThreshold;
                    }
                }

                // A negative x scale mirrors the character so it faces left.
                if (diffX < 0)
                {
                    transform.localScale = k_scaleFlipped;
                }
                else
                {
                    transform.localScale = Vector3.one;
                }

                TriggerRun();

                var moveTime = Mathf.Abs(diffX) / m_moveSpeed;
                Tween tween = transform.DOMoveX(targetXPos, moveTime)
                    .SetEase(Ease.Linear);
                m_sequence.Append(tween);
                // On arrival the character idles and faces right, whatever direction it came from.
                m_sequence.AppendCallback(() =>
                {
                    TriggerIdle();
                    TurnRight();
                    m_moving = false;
                });
            }
        }

        public void MoveIntoElevatorAt(float elevatorXPos)
        {
            var targetPosition = transform.localPosition;
            targetPosition.x = elevatorXPos;
            targetPosition.y += k_elevatorYOffset;

            // The duration uses the straight-line distance, which covers both the x change and the
            // elevator rise.
            var movementAmount = Vector3.Distance(transform.localPosition, targetPosition);

            m_sequence.Stop(throwMissingReferenceException: false);
            m_sequence = DOTween.Sequence();

            m_moving = true;

            if (movementAmount < 0.0f)
            {
                transform.localScale = k_scaleFlipped;
            }
            else
            {
                transform.localScale = Vector3.one;
            }

            // Calls PlayerView's Reset rather than this class's override, which would stop the
            // sequence just created and clear m_moving.
            base.Reset();
            TriggerRun();

            var moveTime = Mathf.Abs(movementAmount) / m_moveSpeed;
            Tween tween = transform.DOMove(targetPosition, moveTime)
                .SetEase(Ease.Linear);
            m_sequence.Append(tween);
            m_sequence.AppendCallback(() =>
            {
                TriggerIdle();
                m_moving = false;
            });
        }

        public void MoveOutOfElevatorToXPosition(float targetX)
        {
            var targetPosition = transform.localPosition;
            targetPosition.x = targetX;
            // Lowers by the same offset MoveIntoElevatorAt adds, bringing the character back to
            // floor height. Unlike MoveTo, it does not turn right on arrival.
            targetPosition.y -= k_elevatorYOffset;

            var movementAmount = Vector3.Distance(transform.localPosition, targetPosition);

            m_sequence.Stop(throwMissingReferenceException: false);
            m_sequence = DOTween.Sequence();

            m_moving = true;

            if (movementAmount < 0.0f)
            {
                transform.localScale = k_scaleFlipped;
            }
            else
            {
                transform.localScale = Vector3.one;
            }

            TriggerRun();

            var moveTime = Mathf.Abs(movementAmount) / m_moveSpeed;
            Tween tween = transform.DOMove(targetPosition, moveTime)
                .SetEase(Ease.Linear);
            m_sequence.Append(tween);
            m_sequence.AppendCallback(() =>
            {
                TriggerIdle();
                m_moving = false;
            });
        }

        public void SetInsideElevatorLeft()
        {
            var targetPosition = transform.localPosition;
            // Snaps instantly into the elevator at x 7, raised by the elevator offset, with no
            // tween.
            targetPosition.x = 7f;
            targetPosition.y += k_elevatorYOffset;
            transform.localPosition = targetPosition;
        }

        public override void Reset()
        {
            // Stops any move in progress and clears IsMoving before PlayerView resets its own
            // state.
            m_sequence.Stop(throwMissingReferenceException: false);
            m_moving = false;

            base.Reset();
        }

        void TurnRight()
        {
            transform.localScale = Vector3.one;
        }

        void OnDestroy()
        {
            // Stops tweens so they don't keep driving this transform after it is destroyed.
            m_sequence.Stop(throwMissingReferenceException: false);
        }
    }
}
