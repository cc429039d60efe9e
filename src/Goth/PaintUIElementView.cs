/*
 * Shows a single swatch in the paint catalog. Initialise stores the catalog and index, then tints
 * the image with the primary colour HotelDataService gives for that index. A click hands the
 * stored index back to the catalog.
 */
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    /// <summary>
    /// Monobehaviour for the individual paint UI element
    /// </summary>
    public sealed class PaintUIElementView : MonoBehaviour
    {
        [SerializeField] private Image m_image;

        private RoomPaintCatalogView m_catalogView;

        // Properties
        public int m_index { get; private set; }

        // Private members
        private Color m_paintPrimaryColour = Color.black;

        private void Awake()
        {
        }

        public void Initialise(RoomPaintCatalogView catalogView, HotelDataService hotelDataService, int index)
        {
            m_catalogView = catalogView;
            m_index = index;

            Color paintSecondaryColour;
            // Only the primary colour is shown; the secondary output is unused.
            hotelDataService.GetRoomColours(index, out m_paintPrimaryColour, out paintSecondaryColour);

            m_image.color = m_paintPrimaryColour;
        }

        public void TriggerClicked()
        {
            m_catalogView.TriggerPaintClicked(m_index);
        }
    }
}
