/*
 * A level marker holding the metadata ID of the box to build at its position.
 */
using UnityEngine;

namespace Goth
{
    public sealed class MysteryBoxImportData : MonoBehaviour
    {
        public string m_mysteryBoxID = string.Empty;
    }
}
