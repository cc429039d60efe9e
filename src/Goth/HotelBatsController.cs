/*
 * Spawns a small group of bats at a random height within the camera's view, at random intervals.
 * Once Initialise stores the camera, Update waits for the scheduled time. It then picks a bat
 * count from a probability list and positions, orients and triggers that many idle bats from the
 * pool. Finally it schedules the next spawn.
 */
namespace Goth
{
	using CoreFramework;
	using System.Collections.Generic;
	using UnityEngine;

    public sealed class HotelBatsController : MonoBehaviour
    {
        const float k_lowerBoundsScale = 0.25f;

        [SerializeField]
        List<HotelBatView> m_batViews = new List<HotelBatView>();

        [SerializeField]
        RangeFloat m_rangeTrigger = new RangeFloat(5f, 10f);

        [SerializeField]
        List<float> m_numBatsProbability = new List<float>();

        [SerializeField]
        List<Vector2> m_multiBatOffsets = new List<Vector2>();

		readonly Vector3 k_scaleBatNormal = new Vector3(1f, 1f, 1f);
        readonly Vector3 k_scaleBatFlipped = new Vector3(-1f, 1f, 1f);

        HotelCameraController m_cameraController;
        RangeFloat m_offsetRange = new RangeFloat();
        float m_cameraOrthoSize;

        bool m_active;
        float m_triggerTime;

		void Awake()
		{
            
		}

        void Update()
        {
            if (m_active && Time.time > m_triggerTime)
			{
                int numBats = 0;
                // Entries are tried in order, and the first successful roll sets the count to its
                // index plus one; e.g. with probabilities [0.5, 0.3], a failed first roll and a
                // passing second give numBats = 2.
                for (int i = 0; i < m_numBatsProbability.Count; i++)
				{
                    if (RandomUtils.IsRandomSuccess(m_numBatsProbability[i]))
					{
                        numBats = i + 1;
                        break;
					}
				}
                bool flipped = RandomUtils.IsRandomSuccess(0.5f);
                var yOffset = GetRandomYInCameraBounds();
                int batCounter = 0;
                foreach (var batView in m_batViews)
                {
                    if (batView.m_idle)
					{
                        // All bats in a group share one random height, and each idle bat adds the
                        // offset at its place in the group, so m_multiBatOffsets needs an entry
                        // for every bat placed.
                        batView.transform.localPosition = yOffset + m_multiBatOffsets[batCounter];
                        if (flipped)
						{
                            batView.transform.localScale = k_scaleBatFlipped;
						}
						else
						{
                            batView.transform.localScale = k_scaleBatNormal;
						}
                        batView.Trigger();

                        batCounter++;
                        if (batCounter == numBats)
						{
                            break;
						}
					}
                }

                m_triggerTime = Time.time + m_rangeTrigger.GetRandomValueInBounds();
			}
        }

        public void Initialise(HotelCameraController cameraController)
		{
            m_cameraController = cameraController;
			float ortho = m_cameraController.m_camera.orthographicSize;
            // The vertical spawn range runs from a quarter of the ortho size below the camera
            // centre to a full ortho size above it; e.g. ortho 8 gives -2 to 8.
            m_offsetRange = new RangeFloat(-(ortho * k_lowerBoundsScale), ortho);
            m_active = true;
            m_triggerTime = Time.time + m_rangeTrigger.GetRandomValueInBounds();
		}

        Vector2 GetRandomYInCameraBounds()
		{
            Vector2 result = Vector2.zero;
            // Only y is randomised. x stays 0, and the result is shifted by the camera's current
            // local height.
            result.y = m_offsetRange.GetRandomValueInBounds() + m_cameraController.transform.localPosition.y;
            return result;
        }
    }
}
