/*
 * Shows the localized "loading" text with zero to three trailing dots that cycle over time, and
 * places it horizontally by text length. Start scales the length thresholds for the listed
 * big-character languages and, at HIGH quality, enlarges and centers the text. It then derives an
 * x offset from the text length. FixedUpdate rewrites the text only when the dot count changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using UnityEngine.SceneManagement;

public class LoadingDots : MonoBehaviour
{
    public float speed = 2;
    private Text _text;
    int _tick = 0;
    string loadingText = null;

    public float longCount;

    public float longOffset;
    public float longOffsetBig;

    public float shortCount;

    public float shortOffset;
    public float shortOffsetBig;

    public string[] bigCharacterLanguages;

    // Use this for initialization
    void Start ()
    {
        _text = GetComponent<Text>();
        loadingText = Singleton<Localization>.Instance.Get("loading");

        //Reducimos el offset que se aplica para los idiomas con caracteres grandes
        foreach(string language in bigCharacterLanguages)
        {
            if (Singleton<Localization>.Instance.language == language)
            {
                shortCount = shortCount * 0.62f;
                longCount = longCount * 0.62f;
                break;
            }
        }

        //Centrar texto en videos de plataformas
        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH)
        {
            CenterText();
        }

        // Relies on CenterText having already set size 80, which selects the Big offsets.
        float offset = _text.fontSize == 80 ? shortOffsetBig : shortOffset;
        float offsetLong = _text.fontSize == 80 ? longOffsetBig : longOffset;

        float desiredOffset = MathUtils.Remap(loadingText.Length, shortCount, longCount, offset, offsetLong);
        _text.rectTransform.anchoredPosition = new Vector2(desiredOffset, _text.rectTransform.anchoredPosition.y);

    }

    public void CenterText()
    {
        _text.rectTransform.offsetMax = new Vector2(_text.rectTransform.offsetMax.x, 211.51f);
        _text.rectTransform.offsetMin = new Vector2(_text.rectTransform.offsetMin.x, 211.51f);
        // Best fit is turned off so that the fixed size below takes effect.
        _text.resizeTextForBestFit = false;

        //Aumentar tamaño a texto
        _text.fontSize = 80;

    }

    void FixedUpdate()
    {
        float value = Time.time * speed;
        // With speed 2 the count changes every half second; at 1.6 s the value is 3.2, which gives
        // three dots.
        if ((int)value % 4 != _tick)
        {
            _tick = (int)value % 4;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < _tick; i++)
            {
                builder.Append(".");
            }
            _text.text = loadingText + builder.ToString();
        }
    }
}
