/*
 * Player is an empty class with only a parameterless constructor.
 */
using UnityEngine;
using OrbCreationExtensions;

public class Player {	

	public Player() {
	}
}
