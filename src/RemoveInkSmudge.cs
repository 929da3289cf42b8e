/*
 * Fades the Image on this object once RemoveSmudge is called: Update lowers its alpha frame by
 * frame until it reaches 0.3, then stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveInkSmudge : MonoBehaviour {
    Image smudge;
    bool removeSmudge;
    bool smudgeRemoved;
    // Use this for initialization
    void Start()
    {
        smudge = gameObject.GetComponent<Image>();
    }

    public void RemoveSmudge()
    {
        if (!removeSmudge)
        {

            removeSmudge = true;
            Debug.Log("smudge removed!");
        }
    }

    void Update()
    {
        if (removeSmudge && !smudgeRemoved)
        {
            Debug.Log("removing smudge!");
            var color = smudge.color; // set smudge alpha
            color.a -= 0.5f * Time.deltaTime;
            smudge.color = color;
            // At 0.5 per second, a fully opaque smudge takes about 1.4 seconds to reach 0.3; later
            // RemoveSmudge calls do nothing because the flag stays set.
            smudgeRemoved = color.a <= 0.3f;
        }
    }
}
