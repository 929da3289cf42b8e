/*
 * Each time the InputField gains focus, sets the pivot to (x, y) on its child RectTransforms that
 * carry no Text, skipping the field's own. _previouslyFocused limits this to the first focused
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaretStick : MonoBehaviour {

	public InputField input;
	public float x;
	public float y;

	bool _previouslyFocused;
	void OnEnable()
	{
		_previouslyFocused = false;
	}
	
	void Update ()
	{
		if(!input.isFocused)
		{
			_previouslyFocused = false;
		}
		else if(!_previouslyFocused)
		{
			_previouslyFocused = true;
			RectTransform[] components = input.GetComponentsInChildren<RectTransform>();
			foreach (RectTransform item in components)
			{
				if(item == input.gameObject.GetComponent<RectTransform>())
				{
					continue;
				}
				else
				{
					if(item.gameObject.GetComponent<Text>() == null)
					{
						item.pivot = new Vector2(x, y);
					}
				}
			}
		}
	}
}
