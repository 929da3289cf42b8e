/*
 * Keeps the user's owned product identifiers in memory. LoadInventory asks Pops.LoadProducts for
 * owned products, and for each product entry appends the sku and product_id of every item listed
 * under one of two recognized fields. OwnsProduct then tests membership by exact string match. The
 * callback runs once per load whatever the outcome, including when not logged in, since Pops
 * reports that through the fail path.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopsInventory : MonoBehaviour {

	public static PopsInventory instance;
    
	private List<string> items = new List<string>();
    private List<string> products = new List<string>();

	void Awake () {

		// The first instance persists across scenes; a later one destroys only this component.
		if( instance == null ){
			DontDestroyOnLoad( this );
			instance = this;
		}
		else if( instance != this ){
			Destroy( this );
		}

	}

    /// <summary>
    /// Results are appended rather than replaced, so repeated loads can add duplicates; OwnsProduct
    /// is unaffected by them.
    /// </summary>
    public void LoadInventory(Callback callback)
    {
        Debug.Log("Inventory Loading");
        Pops.instance.LoadProducts(
		(JSONObject response) => {
            Debug.Log("Products Success!");
            Debug.Log(response);
            // A reply without a "products" field counts as no products.
            List<JSONObject> responseProducts = response.GetField("products")?.list;
            if (responseProducts == null || responseProducts.Count == 0)
            {
                callback();
                return;
            } 
            foreach (JSONObject product in responseProducts)
            {
                // An entry holding both recognized fields contributes only the one checked first.
                if (product.HasField("steam"))
                {
                    JSONObject list = product.GetField("steam");
                    Debug.Log("###€€ Steamlist: " + list);
                    // A null list ends the whole load, skipping later entries but keeping those
                    // already added, and still calls callback.
                    if (list == null)
                    {
                        callback();
                        return;
                    }
                    foreach (JSONObject steam in list.list)
                    {
                        // Both the sku and the product_id go into the same list, so OwnsProduct
                        // matches either one.
                        this.products.Add(steam.GetField("sku").str);
                        this.products.Add(steam.GetField("product_id").str);
                    }
                }
                else if (product.HasField("paradox"))
                {
                    JSONObject list = product.GetField("paradox");
                    Debug.Log("###€€ paradoxlist: " + list);
                    if (list == null)
                    {
                        callback();
                        return;
                    }
                    foreach (JSONObject p in list.list)
                    {
                        this.products.Add(p.GetField("sku").str);
                        this.products.Add(p.GetField("product_id").str);
                    }
                }
            }
            callback();

        }, (JSONObject response) => {
            Debug.Log("Products Failed!");
            Debug.Log(response);
            callback();
        });
	}

	// A simple string-based check.
	public bool OwnsItem( string itemName ){
		// Linear, exact, case-sensitive comparison.
		foreach( string item in items ){
			if( item == itemName ){
				return true;
			}
		}
		return false;
	}

    public bool OwnsProduct(string productId)
    {

        foreach (string product in products)
        {
            if (product == productId)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Parameterless completion notice that LoadInventory always invokes.
/// </summary>
public delegate void Callback();
