using UnityEngine;
using UnityEngine.UI;
using Prime31;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
class TransactionData {
	public bool hasFullVersion;
	public bool hasRegistered;
	public bool hasPreorder;
}

sealed class TransactionDataBinder : SerializationBinder {
	public override Type BindToType(string assemblyName, string typeName) {
		if (typeName == typeof(TransactionData).FullName) {
			return typeof(TransactionData);
		}
		throw new SerializationException ("Unexpected type in transaction data: " + typeName);
	}
}


public class StoreController : MonoBehaviour {

	public static StoreController instance = null;

	private const string transactionPath = "/transactions2.dat";

	private bool hasPreorder = false;
	private bool hasFullVersion = false;
	private bool hasRegistered = false;
	private bool hasShownRegistered = false;
	private bool isStoreEnabled = false;

	public int registerChapter = 2;
	public int buyFullVersionChapter = 3;

	private string[] HOI_PRE_ORDER_IDS = {
		"445630",
		"HIHI04GSK0000005", "HIHI04GSK0000004", "HIHI04GSK0000008", "HIHI04GSK0000020", "HIHI04GSK0000021", "HIHI04GSK0000022"
	};

	void Awake () {

		if (instance == null) {
			DontDestroyOnLoad (this);
			instance = this;
		} else if (instance != this) {
			Destroy (this);
		}

	}

	public void Init() {
		LoadCompletedTransactions ();
		UpdateFullVersionFromPops ();
	}

	public void UnlockStory(Story story) {
		StoryController storyController = StoryController.instance;
		if (story.data.chapter == registerChapter && !hasRegistered) {			
			if (Pops.instance.IsLoggedIn ()) {
				#if !STANDALONE
				Pops.instance.PostTelemetry ("register_chapter_unlocked");
				#endif
				SoundController.instance.Play ("Melodic/menuclick");
				storyController.OnClickStory (story);
				hasRegistered = true;
				SaveCompletedTransactions ();
			} else {
				if (hasShownRegistered) {
					#if !STANDALONE
					Pops.instance.PostTelemetry ("register_chapter_skipped");
					#endif
					SoundController.instance.Play ("Melodic/menuclick");
					storyController.OnClickStory (story);
				} else {
					hasShownRegistered = true;
					#if !STANDALONE
					Pops.instance.PostTelemetry ("register_chapter_dialog_displayed");
					#endif
					ModalController.instance.CreateDialog ("Nimbrel", "Login to your Nimbrel account (optional)", "Login", () => {
						#if !STANDALONE
						Pops.instance.PostTelemetry ("register_chapter_dialog_closed");
						#endif
					}, () => {
						#if !STANDALONE
						Pops.instance.PostTelemetry ("register_chapter_dialog_confirm");
						#endif
						ViewController.instance.ChangeView (ViewController.instance.viewLogin);
					});
				}
			}
		} else if (story.data.chapter == buyFullVersionChapter && !hasFullVersion) {
			if (!isStoreEnabled) {
				#if !STANDALONE
				Pops.instance.PostTelemetry ("store_is_not_available");
				#endif
				ModalController.instance.CreateDialog ("Store Issue", "There is no connection to the store or you are unable to purchase, please check your connection or billing setup.", "Close", () => {
					return;
				}, () => {
					return;
				});
			} else {
				#if !STANDALONE
				Pops.instance.PostTelemetry ("buy_full_version_dialog_displayed");
				#endif
				ModalController.instance.CreateDialog ("Full Version", "Buy the full version of the game now and get access to all 22 chapters!", "Get Now", () => {
					#if !STANDALONE
					Pops.instance.PostTelemetry ("buy_full_version_dialog_closed");
					#endif
					ViewController.instance.ChangeView (ViewController.instance.viewChapters);
				}, () => {
					#if !STANDALONE
					Pops.instance.PostTelemetry ("buy_full_version_dialog_confirm");
					#endif
					BuyCompleteVersion ();
				});
			}
		} else {
			SoundController.instance.Play ("Melodic/menuclick");
			storyController.OnClickStory (story);
		}
	}

	public void BuyCompleteVersion()
	{
	    if (hasFullVersion) {
	        Debug.Log ("We have already bought the full version of the game! Something went wrong.");
	        return;
	    }

	    GoogleIAB.purchaseProduct("full_version");
	}

	public bool OwnsFullVersion() {
		return hasFullVersion;
	}

	public string GetFullVersionType() {
		if (hasPreorder) {
			return "pre-order";
		} else if (hasFullVersion) {
			return "store";
		} else {
			return "none";
		}
	}

	public void Restore() {
		#if !STANDALONE
		Pops.instance.PostTelemetry ("restore_purchases");
		#endif
		// restore previous purchases
		string[] skus = {"full_version"};
		GoogleIAB.queryInventory( skus );
	}

	void UpdateFullVersionFromPops() {
		bool preorder = false;
		foreach(string skuId in HOI_PRE_ORDER_IDS) {
			if (PopsInventory.instance.OwnsProduct (skuId)) {
				preorder = true;
				break;
			}
		}

		if (preorder == true && hasFullVersion == false) {
			hasFullVersion = true;
			hasPreorder = true;
			SaveCompletedTransactions ();
			#if !STANDALONE
			Pops.instance.PostTelemetry ("full_version_from_preorder");
			#endif
		}

		if (Pops.instance.IsLoggedIn()) {
			hasRegistered = true;
		}
	}

	void LoadCompletedTransactions() {
		if (File.Exists (Application.persistentDataPath + transactionPath)) {
			BinaryFormatter bf = new BinaryFormatter ();
			bf.Binder = new TransactionDataBinder ();
			FileStream file = File.Open (Application.persistentDataPath + transactionPath, FileMode.Open);
			TransactionData data = (TransactionData)bf.Deserialize (file);
			file.Close ();
			hasFullVersion = data.hasFullVersion;
			hasRegistered = data.hasRegistered;
			hasPreorder = data.hasPreorder;
		}
	}

	void SaveCompletedTransactions() {
		BinaryFormatter bf = new BinaryFormatter ();
		FileStream file = File.Create (Application.persistentDataPath + transactionPath);
		TransactionData data = new TransactionData ();
		data.hasFullVersion = hasFullVersion;
		data.hasRegistered = hasRegistered;
		data.hasPreorder = hasPreorder;
		bf.Serialize (file, data);
		file.Close ();
	}

	void Start() {
		string base64EncodedPublicKey = "Our key from google API";
		base64EncodedPublicKey = "YOUR_BASE64_ENCODED_PUBLIC_KEY";
		GoogleIAB.init (base64EncodedPublicKey);

		string[] skus = {"full_version"};
		GoogleIAB.queryInventory( skus );
	}

	private void billingSupportedEvent()
	{
	    isStoreEnabled = true;
	    Debug.Log( "billingSupportedEvent" );
	}

	private void billingNotSupportedEvent( string error )
	{
	    isStoreEnabled = false;
	    Debug.Log( "billingNotSupportedEvent: " + error );
	}

	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
	    Debug.Log( string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
	    Prime31.Utils.logObject( purchases );
	    Prime31.Utils.logObject( skus );

	    foreach (GooglePurchase purchase in purchases) {
	        if (purchase.productId == "full_version") {
	            hasFullVersion = true;
				SaveCompletedTransactions();
	        }
	    }
	}

	private void queryInventoryFailedEvent( string error )
	{
	    Debug.Log( "queryInventoryFailedEvent: " + error );
	}

	private void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
	    Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
	}

	private void purchaseSucceededEvent( GooglePurchase purchase )
	{
	    Debug.Log( "purchaseSucceededEvent: " + purchase );
	    if (purchase.productId == "full_version") {
	        #if !STANDALONE
			Pops.instance.PostTelemetry ("buy_full_version_successful");
			#endif
	        hasFullVersion = true;			
			SaveCompletedTransactions();
	    }
	}

	private void purchaseFailedEvent( string error, int response )
	{
	    #if !STANDALONE
		Pops.instance.PostTelemetry ("buy_full_version_failed");
		#endif
	    Debug.Log( "purchaseFailedEvent: " + error + ", response: " + response );
	}

	private void consumePurchaseSucceededEvent( GooglePurchase purchase )
	{
	    Debug.Log( "consumePurchaseSucceededEvent: " + purchase );
	}

	private void consumePurchaseFailedEvent( string error )
	{
	    Debug.Log( "consumePurchaseFailedEvent: " + error );
	}

	void OnEnable()
	{
	    GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
	    GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
	    GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
	    GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
	    GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
	    GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
	    GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
	    GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
	    GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}


	void OnDisable()
	{
	    // Remove all event handlers
	    GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
	    GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
	    GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
	    GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
	    GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
	    GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
	    GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
	    GoogleIABManager.consumePurchaseSucceededEvent -=  consumePurchaseSucceededEvent;
	    GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
}
