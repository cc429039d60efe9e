/*
 * Holds inspector-assigned panel, image and text references for a special-offer display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpecialOfferUiElement : MonoBehaviour
{
	public Image panel;
	public Image image;
	public TMP_Text description;
	public TMP_Text rarity;
}
