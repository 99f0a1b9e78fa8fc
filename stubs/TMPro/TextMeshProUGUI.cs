// Stand-in for TextMesh Pro's TextMeshProUGUI: a UI text component; only its colour is kept.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
