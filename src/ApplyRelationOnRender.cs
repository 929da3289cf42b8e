/*
 * Adds the required PassageRelationHelper's temporary relation to RelationController at Start. It
 * removes that relation the first time the object's centre lies within the screen height. The
 * centre is projected through the main camera each frame, and isVisible keeps the removal to a
 * single call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(PassageRelationHelper))]
public class ApplyRelationOnRender : MonoBehaviour {
	
	private PassageRelationHelper _helper;
	PassageRelationHelper helper {
		get {
			if( _helper == null )
				_helper = GetComponent<PassageRelationHelper>();
			return _helper;
		}
	}
	
	private bool isVisible;
	
	private Camera mainCamera;
	private RectTransform rectTransform;
	
	void Start () {
		mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		rectTransform = GetComponent<RectTransform>();			
		
		RelationController.instance.AddTempRelation( helper.relationVariable, helper.relationValue );
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 center = rectTransform.rect.center;
		Vector3 world = rectTransform.TransformPoint( center );
		Vector3 screenPosition = mainCamera.WorldToScreenPoint( world );
		
		
		// The bounds are strict, so a centre exactly on the bottom or top edge does not count as
		// visible.
		if (screenPosition.y < Screen.height && screenPosition.y > 0) {
			OnBecameVisible();
		}
		
	}
	
	void OnBecameVisible() {
		
		if( !isVisible ){ // First time the object comes in-view.
			RelationController.instance.RemoveTempRelation( helper.relationVariable, helper.relationValue );
		}
		
		isVisible = true;
	}
}
