/*
 * Plays or stops the SequenceComponents and switches the ParticleRandomTimeComponents under a
 * collectible as Unity's OnBecameVisible and OnBecameInvisible report its renderer entering or
 * leaving a camera's view. Three flags gate playback. m_sequencesActive must be true for anything
 * to play. m_forcedDisabled lets sequences only be switched off. m_forceDisableMoveSequences keeps
 * moving and waving sequences stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public class CollectibleView : MonoBehaviour
    {
        private List<SequenceComponent> m_sequences = new List<SequenceComponent>();
        private List<ParticleRandomTimeComponent> m_particleComponents = new List<ParticleRandomTimeComponent>();

        private bool m_sequencesActive = true;
        private bool m_forcedDisabled = false;
        private bool m_forceDisableMoveSequences = false;

        /// <summary>
        /// Initialises this component.
        /// </summary>
        /// 
        /// <param name="parentObject"> The object we're currently initialising within </param>
        /// 
        public void Initialise(GameObject parentObject, bool enableSequences = true)
        {
            m_sequencesActive = enableSequences;

            // Get all the sequence components underneath us
            var childSequences = parentObject.GetComponentsInChildren<SequenceComponent>();
            // AddRange appends, so a second Initialise would list each sequence twice.
            m_sequences.AddRange(childSequences);

            var particles = parentObject.GetComponentsInChildren<ParticleRandomTimeComponent>();
            m_particleComponents.AddRange(particles);

            // Starts in the hidden state: everything is stopped until Unity reports the object
            // visible.
            OnBecameInvisible();
        }

        public void SetSequencesActive(bool state)
        {
            // Once forced off, only false gets through; after ForceDisableSequences,
            // SetSequencesActive(true) changes nothing.
            if (m_forcedDisabled == false || ((m_forcedDisabled == true) && (state == false)))
            {
                m_sequencesActive = state;
                SetSequencesActiveInternal(m_sequencesActive);
            }
        }

        public void ForceDisableSequences()
        {
            m_forcedDisabled = true;
            SetSequencesActive(false);
        }

        public void ForceDisableMoveSequences()
        {
            // Takes effect at the next visibility change or SetSequencesActive call, not
            // immediately.
            m_forceDisableMoveSequences = true;
        }

        private void OnBecameVisible()
        {
            // Passing true still plays nothing while m_sequencesActive is false.
            SetSequencesActiveInternal(true);

            foreach (var part in m_particleComponents)
            {
                part.SetActive(true);
            }
        }

        private void OnBecameInvisible()
        {
            SetSequencesActiveInternal(false);

            foreach (var part in m_particleComponents)
            {
                part.SetActive(false);
            }
        }

        private void SetSequencesActiveInternal(bool state)
        {
            foreach (var sequence in m_sequences)
            {
                // With the move flag set, moving and waving sequences are stopped whatever state
                // was asked for.
                if (sequence is MovingComponent || sequence is WavingComponent)
                {
                    if (m_forceDisableMoveSequences == true)
                    {
                        sequence.Stop(false);
                        continue;
                    }
                }

                if (state == true && m_sequencesActive == true)
                {
                    sequence.Play();
                }
                else
                {
                    sequence.Stop(false);
                }
            }
        }
    }
}
