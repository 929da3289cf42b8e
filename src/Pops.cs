/*
 * Client for the game's web services. A single persisted Pops instance maps each Route to an
 * address and builds the headers and JSON bodies for login, registration, session auth, inventory,
 * offers, news, password reset and telemetry, then hands them to PopsHTTP along with the caller's
 * callbacks. Login fills the session object after a successful reply, and LoadSession fills it
 * from a file under persistentDataPath; the auth-header and user-id helpers read it. BuildRoutes
 * must run, as Awake does, before any request method indexes routes. Focus changes post start and
 * exit telemetry events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public class Pops : MonoBehaviour {

    /// <summary>
    /// Static, so it is shared across instances. BuildRoutes adds an address for every Route
    /// member, and indexing before it runs throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Route,string> routes = new Dictionary<Route, string>();

	/// <summary>
	/// Used in route paths and stripped as a prefix by PopsOffer.
	/// </summary>
	public static string gameId = "alloallo";
	/// <summary>
	/// Reassigned by InitTelemetry during Awake, and sent in offer orders and telemetry meta.
	/// </summary>
	public static string universe = "mobile";
	/// <summary>
	/// Returned by GetUserId when neither a session nor a stored user id exists; HasNeverLoggedIn
	/// compares against it.
	/// </summary>
	public const string  DEFAULT_USER_ID ="1234";
	public static Pops instance;
	private bool isSandbox;
	/// <summary>
	/// Null means logged out. When set, it holds timestamp, token and userid fields.
	/// </summary>
	private JSONObject session;
	/// <summary>
	/// Appended to the password before SHA-256 hashing in Login.
	/// </summary>
	private string salt = "YOUR_PASSWORD_SALT";
	/// <summary>
	/// Concatenated directly onto Application.persistentDataPath, so it carries its own leading
	/// slash.
	/// </summary>
	private string sessionPath = "/session2.dat";

	/// <summary>
	/// hasDoneColdStart tells the first focus gain apart from later ones. focus holds the last
	/// reported state, so repeated events with the same state are ignored.
	/// </summary>
	private bool hasDoneColdStart = false;
	private bool focus = false;

    /// <summary>
    /// Regenerated on each focus gain and sent with every telemetry event. telemetrySessionTime is
    /// the matching start time used to compute session_length.
    /// </summary>
    private Guid telemetrySessionId;
    private DateTime telemetrySessionTime;

	void Awake(){

		// The first instance survives scene loads. A later one destroys only this component, not
		// its GameObject, and returns before building routes.
		if( instance == null ){
			DontDestroyOnLoad( this );
			instance = this;
		}
		else if( instance != this ) {
            Destroy ( this );
            return;
		}

		// Runs for the surviving instance only, so a duplicate leaves the chosen routes alone.
		BuildRoutes( false );

		InitTelemetry();

	}

    /// <summary>
    /// Overwrites the value given at declaration, so every later request sends this universe.
    /// </summary>
    public void InitTelemetry() {
        universe = "android";
    }

	/// <summary>
	/// Loops forever: each pass sends a request to the API root, waits for it, pauses five seconds,
	/// then logs the response and the request state.
	/// </summary>
	IEnumerator TestConnection(){
		
		while( true ){
			BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest( new Uri("https://api.storyhub.example/" ) );

			request.Send();

			yield return StartCoroutine( request );

			yield return new WaitForSeconds( 5.0f );


			Debug.Log("Test: " + request.Response );
			Debug.Log("req state: " + request.State );
		}
	}

	/// <summary>
	/// isSandbox affects only the LOGIN, REGISTER, AUTH and GET_INVENTORY addresses, through
	/// SandboxPath; the others are fixed. Because routes is cleared first, calling this again
	/// replaces every entry instead of throwing on duplicate keys.
	/// </summary>
	public void BuildRoutes( bool isSandbox ){
		this.isSandbox = isSandbox;

		// Clear old routes.
		routes.Clear();

		// Build new routes.
		routes.Add( Route.LOGIN, "https://api.storyhub.example/" + SandboxPath() + "accounts/sessions/" + gameId );
        routes.Add(Route.REGISTER, "https://api.storyhub.example/" + SandboxPath() + "accounts/");
        routes.Add(Route.AUTH, "https://api.storyhub.example/" + SandboxPath() + "accounts/auth");
        routes.Add(Route.GET_INVENTORY, "https://api.storyhub.example/" + SandboxPath() + "inventory");
        routes.Add(Route.GET_OFFERS, "https://api.storyhub.example/bertil/offers/" + gameId + "_stage");
        routes.Add(Route.ORDER_GRATIS_OFFER, "https://api.storyhub.example/bertil/gratis");
        routes.Add(Route.NEWS_FEED, "https://services.storyhub.example/head/feeds/" + gameId + "/feed.json");
        routes.Add(Route.EPUB_FILE, "https://files.storyhub.example/epub/");
		routes.Add( Route.TELEMETRY, "https://telemetry.storyhub.example/v2/" + gameId );
		routes.Add( Route.RESET_PASSWORD, "https://api.storyhub.example/accounts/password-reset" );
		routes.Add( Route.GET_OWNED_PRODUCTS, "https://api.storyhub.example/inventory/products" );

    }

	/// <summary>
	/// Clears session first, so IsLoggedIn stays false until the PUT succeeds, and a failed login
	/// leaves the user logged out. Credentials travel in the Authorization header as JSON. On
	/// success, the reply's session field becomes the session and is written to disk before
	/// successCallback runs.
	/// </summary>
	public void Login( string email, string password, JSONCallback successCallback = null, JSONCallback failCallback = null ){ 
		session = null;

		Debug.Log("email: " + email );

		// The password and salt are joined and hashed as UTF-8 text, giving 64 lowercase hex
		// characters whatever the password length.
		string shaPassword = Sha256_hash( password + salt );

		string address = routes[ Route.LOGIN ];

		Dictionary<string,string> headers = new Dictionary<string, string>();
		headers.Add( "Authorization", GetHawkAuthData(email, shaPassword) );
        
		PopsHTTP.PUT( address, headers, (JSONObject response )=>{
			session = response.GetField("session");

			SaveSession();

            if( successCallback != null ){
                successCallback( response );
            }
		}, failCallback );
	}

	/// <summary>
	/// Posts the caller's form unchanged with no extra headers; the reply is not stored as a
	/// session.
	/// </summary>
	public void Register( JSONObject form, JSONCallback successCallback = null, JSONCallback failCallback = null ){
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		

		PopsHTTP.POST( routes[ Route.REGISTER] , form, headers, successCallback, failCallback );
	}

	/**
	 * Try to authorize session with stored session data, either in memory or if none is found it tries to 
	 * load data from disk.
	 * 
	 * Note: If you didn't log in the last session this can result in a false positive.
	 * */ 
	public void SessionAuth( JSONCallback successCallback = null, JSONCallback failCallback = null ){
			
		// First try to auth with existing in-memory data.
		if( session != null ){
			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add( "Authorization", GetSessionAuthData() );


			// Only the token is sent, and a successful reply does not refresh the stored session.
			PopsHTTP.GET( routes[ Route.AUTH ], headers, successCallback, failCallback );
			return;
		}
		
		// Session data does not exist in memory, try to load existing data from disk.
		if( File.Exists( Application.persistentDataPath + sessionPath ) ){
			// If the file does not parse, session stays null and the request still goes out with
			// an empty token; the server's reply then decides success or failure.
			LoadSession();

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Authorization", GetSessionAuthData());

            PopsHTTP.GET(routes[Route.AUTH], headers, successCallback, failCallback);
            return;
		}

		// At the point we haven't done a successful auth with anything so we must consider it a failed auth attempt.
		JSONObject response = new JSONObject();
		// Fails locally, with no request, when neither memory nor disk holds a session.
		response.AddField( "result", "Failed: No session stored." );
		if( failCallback != null ){
			failCallback( response );
		}
	}

	// This is basically the same as SessionAuth but with a different request and URL.
	public void LoadInventory( JSONCallback successCallback = null, JSONCallback failCallback = null ){

		// Requires a session in memory. Without one, failCallback receives the offline reply and
		// no request is made.
		if( !IsLoggedIn() ){
			HandleNotLoggedIn( failCallback );
			return;
		}
		
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", GetSessionAuthData());

        PopsHTTP.GET(routes[Route.GET_INVENTORY], headers, successCallback, failCallback);
	}

	// This is basically the same as SessionAuth but with a different request and URL.
	public void LoadProducts( JSONCallback successCallback = null, JSONCallback failCallback = null ){
		
		// Same login check as LoadInventory: logged-out callers get the offline reply through
		// failCallback.
		if( !IsLoggedIn() ){
			HandleNotLoggedIn( failCallback );
			return;
		}
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Authorization", GetSessionAuthData());

        PopsHTTP.GET(routes[Route.GET_OWNED_PRODUCTS], headers, successCallback, failCallback);
	}
	
	// There is no need to check if logged in for this request.
	public void LoadOffers( JSONCallback successCallback = null, JSONCallback failCallback = null ){
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add( "Content-Type", "application/json" );
		
		PopsHTTP.GET( routes[Route.GET_OFFERS], headers, successCallback, failCallback );
	}

	// Claim an offer.
	public void OrderGratisOffer( int offerId, JSONCallback successCallback = null, JSONCallback failCallback = null ){
		if( !IsLoggedIn() ){
			HandleNotLoggedIn( failCallback );
			return;
		}

		Debug.Log("Try Order Gratis Offer.");

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add( "Content-Type", "application/json" );

		Debug.Log("Offer id: " + offerId);

		// IsLoggedIn passed, so GetUserId returns the in-memory session's userid here.
		JSONObject json = new JSONObject();
		json.AddField( "universe", universe );
		json.AddField( "userid", GetUserId() );
		json.AddField( "offer", offerId );

		PopsHTTP.POST( routes[Route.ORDER_GRATIS_OFFER], json, headers, successCallback, failCallback );
	}

	public void LoadNewsFeed( JSONCallback successCallback = null, JSONCallback failCallback = null ){
		Debug.Log("Load News Feed.");
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// No login check and no caller headers; PopsHTTP adds only the user agent.
		PopsHTTP.GET( routes[Route.NEWS_FEED] , headers, successCallback, failCallback );
	}

    /// <summary>
    /// Builds {"meta":{...},"data":[{"timestamp","event","key_values":[...]}]}. meta identifies the
    /// account, universe, device, telemetry session and app version, and data holds one event whose
    /// key_values are the parameter objects in order. It is posted without callbacks, so the
    /// outcome is only logged by PopsHTTP.
    /// </summary>
    public void PostTelemetry(string eventName, TelemetryParameters parameters = null)
    {

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        // Meta
        JSONObject meta = new JSONObject();
        meta.AddField("paradox_account_id", GetUserId());
        meta.AddField("universe", universe);
        meta.AddField("user_id", SystemInfo.deviceUniqueIdentifier); // Device ID

        meta.AddField("application_session_id", telemetrySessionId.ToString());

        meta.AddField("application_version", Application.version); // Application Version

        Debug.Log(meta);

        // Event Parameters
        if( parameters == null ) {
            // A null argument produces an empty key_values array.
            parameters = new TelemetryParameters();
        }

        // Each parameter stays its own single-key object, for example [{"loadtype":"hot"}], rather
        // than being merged into one object.
        JSONObject eventArguments = JSONObject.arr;
        foreach( JSONObject obj in parameters.Parameters ) {
            eventArguments.list.Add(obj);
        }


        // Event Data
        JSONObject eventInfo = JSONObject.arr;
        JSONObject eventStruct = new JSONObject();
        // UTC time with a literal Z suffix, written without the device's culture.
        eventStruct.AddField("timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture));
        eventStruct.AddField("event", eventName);
        eventStruct.AddField("key_values", eventArguments);
        
        eventInfo.Add(eventStruct);

        // Final Telemetry JSON structure.
        JSONObject json = new JSONObject();
        json.AddField("meta", meta);
        json.AddField("data", eventInfo);

        PopsHTTP.POST(routes[Route.TELEMETRY], json, headers);
    }

	/// <summary>
	/// No login check; the server receives the email and a fixed template name.
	/// </summary>
	public void ResetPassword( string email, JSONCallback successCallback = null, JSONCallback failCallback = null ) {
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add( "Content-Type", "application/json" );
		
		JSONObject form = new JSONObject();
		form.AddField( "email", email );
		form.AddField( "emailTemplate", "default-paradox-reset-email" );

		PopsHTTP.POST( routes[ Route.RESET_PASSWORD], form, headers, successCallback, failCallback );
	}

	// Session data functionality.
	private void LoadSession(){
		SessionData data = null;
		try {
			data = JsonUtility.FromJson<SessionData>( File.ReadAllText( Application.persistentDataPath + sessionPath ) );
		}
		catch( ArgumentException ) {
		}

		if( data == null ){
			session = null;
			return;
		}

		// Rebuilt with the same three fields SaveSession writes, so the token and user-id getters
		// read it like a session from Login.
		session = new JSONObject();
		session.SetField("timestamp", data.timestamp);
		session.SetField("token", data.token);
		session.SetField("userid", data.userid );
	}

	/// <summary>
	/// Throws when session is null, and missing fields are saved as empty strings. The user id also
	/// goes to PlayerPrefs, so GetUserId can return it once the session is gone.
	/// </summary>
	private void SaveSession(){
		SessionData data = new SessionData();


		if(session == null){
			throw new Exception( "Can't save null session.");
		}

		session.GetField( out data.userid, "userid", "" );
		session.GetField( out data.token, "token", "" );
		session.GetField( out data.timestamp, "timestamp", "");

		PlayerPrefs.SetString( "userid", data.userid );
		PlayerPrefs.Save();

		// Overwrites any earlier file; HasSavedSession and SessionAuth test for this same path.
		File.WriteAllText( Application.persistentDataPath + sessionPath, JsonUtility.ToJson( data ) );
	}


	// Gets a string with data required to perform a session based authorization request.
	private string GetSessionAuthData(){
        // Example: token abc gives {"session":{"token":"abc"}}.
        return "{\"session\":{\"token\":\"" + GetSessionToken() + "\"}}";
    }

	// Gets a string with data required to perform a password based authorization request.
	private string GetHawkAuthData( string email, string saltedAndHashedPassword ){
        return "{\"hawk\":{\"email\":\"" + email + "\",\"sha256(password+salt)\":\"" + saltedAndHashedPassword + "\"}}";
	}

	// Hashing with sha256
	private static string Sha256_hash(string value){
		StringBuilder Sb = new StringBuilder();
		using (SHA256 hash = SHA256.Create())
		{
			Encoding enc = Encoding.UTF8;
			Byte[] result = hash.ComputeHash(enc.GetBytes(value));
			foreach (Byte b in result)
				Sb.Append(b.ToString("x2"));
		}
		
		return Sb.ToString();
	}

	// Get session information for logged in user.
	private string GetSessionToken(){
		// Returns an empty string when logged out, so the auth header then carries an empty token.
		if( session == null){
			return "";
		}

		string token;
		session.GetField( out token, "token", "" );
		return token;
	}

	private string GetSessionTimeStamp(){
		if( session == null ){
			return "";
		}

		string timestamp;
		session.GetField( out timestamp, "timestamp", "");
		return timestamp;
	}

	/// <summary>
	/// Falls back in order: the session's userid, then the userid that SaveSession stored in
	/// PlayerPrefs, then DEFAULT_USER_ID. A session lacking userid yields an empty string rather
	/// than a fallback.
	/// </summary>
	public string GetUserId(){
		if( session != null ){

			string userid;

			session.GetField( out userid, "userid", "" );

			return userid;
		}
        if (PlayerPrefs.HasKey("userid"))
        {
            return PlayerPrefs.GetString("userid");
        }
		return DEFAULT_USER_ID;
	}

	/// <summary>
	/// True only while session is non-null; a saved file not yet loaded by SessionAuth does not
	/// count.
	/// </summary>
	public bool IsLoggedIn(){

        Debug.Log("IsLoggedIn Session:  " + session);

        return ( session != null );
	}

    /// <summary>
    /// True only when logged out and no user id was ever saved to PlayerPrefs, or when the saved
    /// one equals DEFAULT_USER_ID.
    /// </summary>
    public bool HasNeverLoggedIn ()
    {

        return ((session == null) && (GetUserId() == DEFAULT_USER_ID));
    }

	/// <summary>
	/// Checks only that the file exists, not whether its token is still accepted.
	/// </summary>
	public bool HasSavedSession(){
		return File.Exists( Application.persistentDataPath + sessionPath );
	}

	// Helper functions.
	private string SandboxPath(){
		if( isSandbox ){
			return "sandbox/";
		}
		return "";
	}

	/// <summary>
	/// Matches PopsHTTP's connection-error reply, {"result":"offline"}, so callers handle both the
	/// same way.
	/// </summary>
	private void HandleNotLoggedIn( JSONCallback callback ){
		JSONObject json = new JSONObject();
		json.AddField( "result", "offline" );

	    if( callback != null ){
	        callback( json );
	    }
	}

	/// <summary>
	/// A rising focus edge starts a telemetry session with a new id and start time, then posts
	/// start_game: loadtype is cold on the first gain and hot afterwards. A falling edge posts
	/// exit_game. Events with unchanged focus post nothing, because focus is compared before it is
	/// updated at the end.
	/// </summary>
	void OnApplicationFocus( bool focusStatus ){
        TelemetryParameters parameters = new TelemetryParameters();

        if( focusStatus && hasDoneColdStart && !focus ) {
            telemetrySessionTime = DateTime.Now;
            telemetrySessionId = Guid.NewGuid();

            ResetNotifications();

            Debug.Log( "On Application hot start" );
            parameters.Add("loadtype", "hot");
            instance.PostTelemetry("start_game", parameters);
        } else if( focusStatus && !focus ) {
            telemetrySessionTime = DateTime.Now;
            telemetrySessionId = Guid.NewGuid();
            hasDoneColdStart = true;

            ResetNotifications();
            
            Debug.Log( "On Application cold start" );
            parameters.Add("loadtype", "cold");
            instance.PostTelemetry("start_game", parameters);
        } else if( focus && !focusStatus ) {
            Debug.Log( "On Application pause" );

            // Example: focus gained at 10:00:00 and lost at 10:05:30 gives session_length 330.
            TimeSpan t = DateTime.Now - telemetrySessionTime;

            parameters.Add("session_length", (int)t.TotalSeconds);
            parameters.Add("exit_type", focusStatus ? "suspend" : "exit");
            instance.PostTelemetry("exit_game", parameters);
        }
        focus = focusStatus;
	}

    void ResetNotifications ()
    {
    }

    /// <summary>
    /// Reports the last state seen by OnApplicationFocus; false until the first focus event.
    /// </summary>
    public bool IsApplicationInFocus() {
        return focus;
    }

}

/// <summary>
/// The shape of the session file; JsonUtility needs [Serializable] and public fields to read and
/// write it.
/// </summary>
[Serializable]
class SessionData {
	public string userid;
	public string token;
	public string timestamp;
}

/// <summary>
/// Receives either the parsed server reply or a locally built object with a result field.
/// </summary>
public delegate void JSONCallback(JSONObject response);

/// <summary>
/// BuildRoutes adds an address for each member.
/// </summary>
public enum Route {
	LOGIN, REGISTER, AUTH, GET_INVENTORY, GET_OFFERS, ORDER_GRATIS_OFFER, NEWS_FEED, EPUB_FILE,
	TELEMETRY, RESET_PASSWORD, GET_OWNED_PRODUCTS
}
