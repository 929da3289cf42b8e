/*
 * Keeps the GameObject holding this component alive across scene loads.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {
    void Awake() {
        DontDestroyOnLoad(gameObject);
    }
}
