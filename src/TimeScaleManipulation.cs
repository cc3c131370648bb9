/*
 * Sets Unity's global time scale from UI, keeping the physics step proportional and updating an
 * optional slider and label; Awake resets the scale to 1, and a flag can lock out changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using TMPro;

public class TimeScaleManipulation : MonoBehaviour
{
    [SerializeField] private Slider inputSlider;
    [SerializeField] private TextMeshProUGUI outputText;
    
    //Faktor der bestemmer hvor ofte physics beregnes.
    [Space]
    [SerializeField] private float defaultFixedDeltaTime = 0.02f;
    
    //Objekt brugt til at formatere tal IKKE map-afhængige som ellers default.
    private CultureInfo cultureInfo = new CultureInfo("en-CA");
    
    //Kun muligt at tillade justering af timeScale hvis true.
    private bool allowTimeScaleChange = true;

    private void Awake()
    {
        TrySetTimeScale(1);
    }

    public void TrySetTimeScale(float value)
    {
        if (allowTimeScaleChange == true)
        {
            
            Time.timeScale = value;
            // Scaling the fixed step keeps physics steps per real second constant: scale 0.5 gives
            // 0.01 s steps, still 50 per real second.
            Time.fixedDeltaTime = defaultFixedDeltaTime * value;

            if (inputSlider != null)
            {
                inputSlider.value = value;
            }
            if (outputText != null)
            {
                outputText.text = value.ToString("#0.00", cultureInfo);
            }
            if (inputSlider != null)
            {
                inputSlider.value = value;
            }
        }
    }

    /// <summary>
    /// While changes are disallowed, TrySetTimeScale ignores every call, leaving time scale, slider
    /// and label unchanged.
    /// </summary>
    public void ToggleAllowTimeScaleChange(bool doAllow)
    {
        if (doAllow == true)
        {
            allowTimeScaleChange = true;
        }
        else
        {
            allowTimeScaleChange = false;
        }
    }
}
