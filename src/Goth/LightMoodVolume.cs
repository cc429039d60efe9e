/*
 * A trigger volume that blends a light mood's top and bottom colours when the player leaves it,
 * choosing the target colours by the side the player exits through. Initialise maps each exit
 * direction in the import data to a colour pair. On exit, the code finds the side by comparing the
 * player's position with the collider's bounds. If that side has colours, both lights tween from
 * their current colours to the targets over one second. A new transition stops the previous tween,
 * and destroying the object stops it too.
 */
using System.Collections.Generic;
using CoreFramework;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    public sealed class LightMoodVolume : MonoBehaviour
    {
        private const float k_transitionDuration = 1.0f;

        private Collider2D m_collider;

        private LightMoodComponent m_lightMoodComponent;

        /// <summary>
        /// Set on the first player entry and never cleared here, so the entry step runs once per
        /// volume while exits still transition every time.
        /// </summary>
        private bool m_triggered;

        private Tweener m_transitionTween;

        private Color m_topColourStart = Color.white;
        private Color m_bottomColourStart = Color.white;

        private Color m_topColourEnd = Color.white;
        private Color m_bottomColourEnd = Color.white;

        private Vector2 m_initialPosition = Vector2.zero;

        /// <summary>
        /// One colour pair per direction; if the import data repeats a direction, the first entry
        /// is kept and later ones are logged.
        /// </summary>
        private Dictionary<Direction, LightMoodVolumeImportData.LightColours> m_directionColours = new Dictionary<Direction, LightMoodVolumeImportData.LightColours>();

        private void OnDestroy()
        {
            TweenUtils.Stop(m_transitionTween);
        }

        public void Initialise(LightMoodComponent lightMoodComponent, LightMoodVolumeImportData data)
        {
            m_lightMoodComponent = lightMoodComponent;

            m_collider = GetComponent<Collider2D>();

            // Directions and colours pair up by index, so m_colours needs at least as many entries
            // as m_directions.
            for (var i = 0; i < data.m_directions.Count; i++)
            {
                if (!m_directionColours.ContainsKey(data.m_directions[i]))
                {
                    m_directionColours[data.m_directions[i]] = data.m_colours[i];
                }
                else
                {
                    Debug.LogErrorFormat("Key ({0}) already exists on object {1}", data.m_directions[i], lightMoodComponent.name);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player") && !m_triggered)
            {
                m_initialPosition = new Vector2(m_collider.transform.position.x, m_collider.transform.position.y);

                // Moves the point to the collider's half-width edge on the player's side, e.g. a
                // centre x of 0, a width of 4 and a player at x -3 give an x of -2.
                if (other.transform.position.x < m_collider.transform.position.x)
                {
                    m_initialPosition.x -= m_collider.bounds.size.x * 0.5f;
                }
                else
                {
                    m_initialPosition.x += m_collider.bounds.size.x * 0.5f;
                }

                if (other.transform.position.y < m_collider.transform.position.y)
                {
                    m_initialPosition.y -= m_collider.bounds.size.y * 0.5f;
                }
                else
                {
                    m_initialPosition.y += m_collider.bounds.size.y * 0.5f;
                }

                m_topColourStart = m_lightMoodComponent.GetCurrentColour(LightType.Top);
                m_bottomColourStart = m_lightMoodComponent.GetCurrentColour(LightType.Bottom);

                m_triggered = true;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            if (!m_lightMoodComponent.IsInitialised())
            {
                Debug.LogWarning("Light mood not initialised/valid");
                return;
            }

            // The player counts as past an edge when beyond the centre plus or minus these half
            // sizes, e.g. a centre x of 10, a width of 4 and a player at 12.5 set greaterRight.
            var factorX = m_collider.bounds.size.x * 0.5f;
            var factorY = m_collider.bounds.size.y * 0.5f;

            var greaterRight = other.transform.position.x > m_collider.transform.position.x + factorX;
            var greaterLeft = other.transform.position.x < m_collider.transform.position.x - factorX;

            var greaterUp = other.transform.position.y > m_collider.transform.position.y + factorY;
            var greaterDown = other.transform.position.y < m_collider.transform.position.y - factorY;

            // Stays Right when the player is inside the bounds on both axes. Otherwise the tests
            // run in the order right, left, up, down, so leaving past both the right and top edges
            // gives Right.
            var direction = Direction.Right;

            if (greaterRight && (greaterLeft == false || greaterUp == false || greaterDown == false))
            {
                direction = Direction.Right;
            }
            else if (greaterLeft && (greaterRight == false || greaterUp == false || greaterDown == false))
            {
                direction = Direction.Left;
            }
            else if (greaterUp && (greaterRight == false || greaterLeft == false || greaterDown == false))
            {
                direction = Direction.Up;
            }
            else if (greaterDown && (greaterRight == false || greaterLeft == false || greaterUp == false))
            {
                direction = Direction.Down;
            }

            if (m_directionColours.ContainsKey(direction))
            {
                // Starting from the live colours lets an interrupted transition carry on from
                // wherever the last tween stopped.
                m_topColourStart = ColourUtils.Copy(m_lightMoodComponent.GetCurrentColour(LightType.Top));
                m_bottomColourStart = ColourUtils.Copy(m_lightMoodComponent.GetCurrentColour(LightType.Bottom));

                m_topColourEnd = ColourUtils.Copy(m_directionColours[direction].m_topColour);
                m_bottomColourEnd = ColourUtils.Copy(m_directionColours[direction].m_bottomColour);

                TriggerTransitionTween();
            }
        }
       
        private void TriggerTransitionTween()
        {
            float progress = 0.0f;

            TweenUtils.Stop(m_transitionTween);

            // Drives progress from 0 to 1, and each step re-blends both lights from the stored
            // start and end colours.
            m_transitionTween = DOTween.To(()=> progress, x=> 
            {
                progress = x;
                OnTransitionUpdate(progress);

            }, 1, k_transitionDuration);
        }

        private void OnTransitionUpdate(float progress)
        {
            // Progress 0.5 gives the midpoint, e.g. white to black gives grey at 0.5.
            Color col = Color.Lerp(m_topColourStart, m_topColourEnd, progress);
            col.a = Mathf.Lerp(m_topColourStart.a, m_topColourEnd.a, progress);
            m_lightMoodComponent.SetColour(col, LightType.Top);

            col = Color.Lerp(m_bottomColourStart, m_bottomColourEnd, progress);
            col.a = Mathf.Lerp(m_bottomColourStart.a, m_bottomColourEnd.a, progress);
            m_lightMoodComponent.SetColour(col, LightType.Bottom);
        }
    }
}
