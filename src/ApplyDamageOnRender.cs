/*
 * Adds the required PassageDamageHelper's temporary damage to DamageController at Start. It
 * removes that damage the first time the object's centre falls within the screen height. Update
 * projects the RectTransform centre through the main camera every frame, and only the y coordinate
 * is tested. isVisible ensures the removal runs once.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(PassageDamageHelper))]
public class ApplyDamageOnRender : MonoBehaviour {
	
	private PassageDamageHelper _helper;
	/// <summary>
	/// Looks up the required component on first access and caches it.
	/// </summary>
	PassageDamageHelper helper {
		get {
			if( _helper == null )
				_helper = GetComponent<PassageDamageHelper>();
			return _helper;
		}
	}
	
	private bool isVisible;
	
	private Camera mainCamera;
	private RectTransform rectTransform;
	
	void Start () {
		mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		rectTransform = GetComponent<RectTransform>();	
		
		DamageController.instance.AddTempDamage( helper.damageVariable, helper.damageValue );
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 center = rectTransform.rect.center;
		Vector3 world = rectTransform.TransformPoint( center );
		Vector3 screenPosition = mainCamera.WorldToScreenPoint( world );
		
		
		if (screenPosition.y < Screen.height && screenPosition.y > 0) {
			OnBecameVisible();
		}
		
	}
	
	void OnBecameVisible() {
		
		if( !isVisible ){ // First time the object comes in-view.
			DamageController.instance.RemoveTempDamage( helper.damageVariable, helper.damageValue );
		}
		
		isVisible = true;
	}
}
