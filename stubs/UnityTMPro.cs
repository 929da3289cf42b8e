// Stand-in for TextMesh Pro (namespace TMPro): TextMeshProUGUI and TMP_FontAsset with its face info.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class FaceInfo
    {
        public string Name = "";
    }

    public class TMP_FontAsset : Object
    {
        public FaceInfo fontInfo = new FaceInfo();
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TMP_FontAsset font;
    }
}
