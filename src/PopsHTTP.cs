/*
 * Sends GET, PUT and POST requests through BestHTTP and turns each reply into a callback. A null
 * response, or a JSON reply whose result field is "Failure", goes to failCallback; any other reply
 * goes to successCallback. Every request gets the caller's headers, a fixed user-agent and a
 * two-second connect timeout, and POST also sends the JSONObject as UTF-8 text. Callers learn the
 * outcome only through the callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using System;

public class PopsHTTP {

	private static UTF8Encoding encoding = new UTF8Encoding ();
	
	private static string USER_AGENT = "cleopatra/1.0";

	// GET
	public static void GET(string address, Dictionary<string,string> headers, JSONCallback successCallback = null, JSONCallback failCallback = null){
        HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Get, (originalRequest, response) =>
        {
            HandleResponse(originalRequest, response, successCallback, failCallback);
        } );

        foreach (KeyValuePair<string,string> pair in headers)
        {
            request.AddHeader(pair.Key, pair.Value);
        }

        AddUserAgentHeader(request);

        // Limits only the time to open the connection, not the whole exchange.
        request.ConnectTimeout = TimeSpan.FromSeconds(2.0);

        request.Send();	}
	
	// PUT
	public static void PUT( string address, Dictionary<string, string> headers, JSONCallback successCallback=null, JSONCallback failCallback=null ) {
        HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Put, (originalRequest, response) =>
        {
            HandleResponse(originalRequest, response, successCallback, failCallback);
        });

        foreach (KeyValuePair<string, string> pair in headers)
        {
            request.AddHeader(pair.Key, pair.Value);
        }

        AddUserAgentHeader(request);

        request.ConnectTimeout = TimeSpan.FromSeconds(2.0);

        request.Send();
	}
	// POST

    public static void POST(string address, JSONObject postData, Dictionary<string, string> headers, JSONCallback successCallback = null, JSONCallback failCallback = null) {

        HTTPRequest request = new HTTPRequest(new Uri(address), HTTPMethods.Post, (originalRequest, response) =>
        {
            HandleResponse(originalRequest, response, successCallback, failCallback);
        });

        foreach (KeyValuePair<string, string> pair in headers)
        {
            request.AddHeader(pair.Key, pair.Value);
        }

        AddUserAgentHeader(request);

        // The JSON text becomes the body. No Content-Type is added here, so callers pass it in
        // headers when needed.
        request.RawData = encoding.GetBytes(postData.ToString());

        request.ConnectTimeout = TimeSpan.FromSeconds(2.0);

        request.Send();
	}

	// Request handling
    static void HandleResponse(HTTPRequest originalRequest, HTTPResponse response, JSONCallback successCallback, JSONCallback failCallback)
    {
        // Connection error
        if (response == null)
        {
            Debug.Log("We are not connected!");
            if (failCallback != null)
            {
                JSONObject obj = new JSONObject();
                obj.SetField("result", "offline");
                failCallback(obj);
            }
            return;
        }

        Debug.Log("ResponseData: " + response.DataAsText);


        // The HTTP status code is not checked; only the body's result field decides the outcome.
        JSONObject json = new JSONObject( response.DataAsText, -2 , false, false);

        string result;
	
        // A missing result field reads as an empty string, which counts as success.
        json.GetField( out result, "result", string.Empty);

        // Request failure
        if (result == "Failure" )
        {
            Debug.Log( "Failed request." );
            Debug.Log( json );

            if (failCallback != null)
            {
                // The parsed body is passed through, so callers can read the server's error
                // fields.
                failCallback(json);
            }

            return;
        }

        // Request success.
        Debug.Log( "Success request." );
        Debug.Log( json );

        if (successCallback != null)
        {
            successCallback(json);
        }

        return;

    }

    // Add user agent to request
    static void AddUserAgentHeader(HTTPRequest request)
    {
        request.AddHeader("user-agent", USER_AGENT);
    }
}
