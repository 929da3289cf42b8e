/*
 * Builds an offer from one entry of the offers JSON: the id, the key, the title, description,
 * author and coverImage strings from its metadata object, and the item strings with the gameId and
 * "product." prefixes stripped.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopsOffer {

	public int id;
	public string key;
	public string title;
	public string description;
	public string author;
	public string coverImage;

	public List<string> items = new List<string>();

	public PopsOffer( JSONObject obj ){
		id = (int) obj.GetField("id").i;
		obj.GetField( out key, "key", "" );

		JSONObject metaData = obj.GetField( "metadata" );
		metaData.GetField( out title, "title", "");
		metaData.GetField( out description, "description", "");
		metaData.GetField( out author, "author", "");
		metaData.GetField( out coverImage, "coverImage", "");

		JSONObject offerItems = obj.GetField( "items" );

		foreach ( JSONObject jsonObj in offerItems.list ) {
			// Example: "alloallo.product.book1" becomes "book1". Replace removes every occurrence,
			// not only a leading one.
			items.Add( jsonObj.str.Replace( Pops.gameId + ".", "").Replace( "product.", "" ) );
		}
	}

	public string StoreKey {
		get{
			return key.Replace( Pops.gameId + ".", "" ).Replace( "product.", "" );
		}
	}
}
