/*
 * Styles a toggle-based navigation button and shows or hides its linked panel. Start applies the
 * toggle's starting state. The pointer handlers tint the child image on hover and press. The
 * toggle's value-changed listener greys the button and hides the panel when the toggle turns off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Navbutton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {
	private Toggle toggle;
	private Image image;
	[SerializeField] private GameObject linkedPanel;

	private void Start()
	{	
        image = GetComponentInChildren<Image>();	
		toggle = GetComponent<Toggle>();		
		// ToggleValueChanged acts only when the toggle turns off; the selected tint and the active
		// panel come from OnPointerDown.
		toggle.onValueChanged.AddListener(delegate {ToggleValueChanged(toggle);});

		if (toggle.isOn)
		{
			image.color = new Color32(26, 145, 45, 255);
			if (linkedPanel != null)
			{
				linkedPanel.SetActive(true);
			}
		}
		else
		{
			image.color = new Color32(145, 145, 145, 255);
			if (linkedPanel != null)
			{
				linkedPanel.SetActive(false);
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
    {
		// Hover tinting is skipped while the toggle is on, so a selected button keeps its selected
		// colour.
		if (!toggle.isOn)
		{
			image.color = new Color32(125, 125, 125, 255);
		}
    }

	public void OnPointerExit(PointerEventData eventData)
    {
        if (!toggle.isOn)
		{
			image.color = new Color32(145, 145, 145, 255);
		}
    }
	
	public void OnPointerDown(PointerEventData eventData)
    {
		image.color = new Color32(26, 145, 45, 255);
		if (linkedPanel != null)
		{
			linkedPanel.SetActive(true);
		}
    }
	
	private void ToggleValueChanged(Toggle change) 
	{
		if (!toggle.isOn)
		{
			image.color = new Color32(145, 145, 145, 255);
			if (linkedPanel != null)
			{
				linkedPanel.SetActive(false);
			}
		}
	}
}
