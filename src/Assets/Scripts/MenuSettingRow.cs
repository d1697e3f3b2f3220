using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Строка настроек меню: подпись, значение, подложка; у ползунка есть
// дорожка, заливка и ручка
public class MenuSettingRow : MonoBehaviour
{
    public enum Key { Volume, Sensitivity, Fov, Shake, Subtitles, Fullscreen, VSync }

    public Key key;
    public TMP_Text label, value;
    public RawImage band;
    public RectTransform track, fill, knob;

    /// <summary>
    /// A row counts as a slider only when it has a track.
    /// </summary>
    public bool IsSlider => track != null;
}
