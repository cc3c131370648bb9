/*
 * Sets Unity's global gravity from a positive downward magnitude and mirrors that number on an
 * optional slider and label; Awake reads existing gravity so the UI starts in sync.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using TMPro;

public class GravityManipulation : MonoBehaviour
{
    [SerializeField] private Slider inputSlider;
    [SerializeField] private TextMeshProUGUI outputText;

    //Objekt brugt til at formatere tal IKKE map-afhængige som ellers default.
    private CultureInfo cultureInfo = new CultureInfo("en-CA");

    private void Awake()
    {
        // Negating y turns a downward gravity such as -9.81 into the magnitude 9.81 that
        // SetGravity expects.
        SetGravity(-Physics.gravity.y);
    }

    public void SetGravity(float value)
    {
        Physics.gravity = new Vector3(0, -value, 0);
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
