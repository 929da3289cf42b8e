/*
 * Holds the active TextMeshPro font asset and text size, and keeps both in PlayerPrefs. Start
 * restores the saved font index and the saved slider value into the dropdown and the slider, then
 * applies them through the same handlers that user changes call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OrbCreationExtensions;

public class FontController : MonoBehaviour
{
    public static FontController instance;
    public Slider fontSizeSlider;
    public Dropdown fontTypeDropdown;
    public TMP_FontAsset font;
    public List<TMP_FontAsset> fonts;
    public float maxFontSize = 60;
    public float minFontSize = 34;
    public float fontSize = 36;
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    void Start()
    {
        int savedFontType = PlayerPrefs.GetInt("fontType", 0);
        fontTypeDropdown.value = savedFontType;
        OnChangeFontFamily(savedFontType);
        float savedFontSize = PlayerPrefs.GetFloat("fontSize", 0.6f);
        fontSizeSlider.value = savedFontSize;
        OnChangeFontSize(savedFontSize);
    }

    public void OnChangeFontSize(float value)
    {
        // Maps a 0..1 slider value linearly between the limits. The default 0.6 gives 34 + 26 ×
        // 0.6 = 49.6.
        fontSize = minFontSize + (maxFontSize - minFontSize) * value;
        // Stores the raw slider value rather than the size, so Start can put it straight back on
        // the slider.
        PlayerPrefs.SetFloat("fontSize", value);
        PlayerPrefs.Save();
    }

    public void OnChangeFontFamily(int value)
    {
        // The index must fall within the fonts list, for both saved and selected values.
        font = fonts[value];
        PlayerPrefs.SetInt("fontType", value);
        PlayerPrefs.Save();
    }
}
