/*
 * Adds the required PassageSkillHelper's temporary skill to SkillController at Start, logging the
 * variable and value. It removes the skill the first time the object's centre comes within the
 * screen height. Update projects the RectTransform centre through the main camera every frame, and
 * isVisible prevents a second removal.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(PassageSkillHelper))]
public class ApplySkillOnRender : MonoBehaviour {

	private PassageSkillHelper _helper;
	PassageSkillHelper helper {
		get {
			if( _helper == null )
				_helper = GetComponent<PassageSkillHelper>();
			return _helper;
		}
	}

	private bool isVisible;

	private Camera mainCamera;
	private RectTransform rectTransform;
	
	void Start () {
		mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		rectTransform = GetComponent<RectTransform>();			
		
		Debug.Log("Add Temp Skill: " + helper.skillVariable + " value: " + helper.skillValue );
		SkillController.instance.AddTempSkill( helper.skillVariable, helper.skillValue );
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 center = rectTransform.rect.center;
		Vector3 world = rectTransform.TransformPoint( center );
		// WorldToScreenPoint returns pixel coordinates with y measured up from the bottom of the
		// screen, hence the range from 0 to Screen.height.
		Vector3 screenPosition = mainCamera.WorldToScreenPoint( world );

	
		if (screenPosition.y < Screen.height && screenPosition.y > 0) {
			OnBecameVisible();
		}
		
	}
	
	void OnBecameVisible() {
		
		if( !isVisible ){ // First time the object comes in-view.
			Debug.Log("Remove Temp Skill: " + helper.skillVariable + " value: " + helper.skillValue );
			SkillController.instance.RemoveTempSkill( helper.skillVariable, helper.skillValue );
		}
		
		isVisible = true;
	}
}
