/*
 * Central switch for the UI: it enables or disables groups of buttons, sliders and toggles, opens
 * and closes two animated windows, and turns camera and drag input on or off. The four group
 * methods share one pattern: each walks three arrays, skips any null array, and sets interactable
 * on each non-null element. Start disables all four groups, so they stay locked until some other
 * caller enables them. Opening either window disables both open buttons and world interaction, and
 * closing it re-enables them, so the open buttons can't stack the two windows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InteractionLogic : MonoBehaviour
{
    /// <summary>
    /// Both references are optional. ToggleWorldInteraction skips whichever is unset.
    /// </summary>
    [SerializeField] private CameraControls cameraControls;
    [SerializeField] private DragRigidbodiesPhysically dragRigidbodiesPhysically;

    /// <summary>
    /// Each settings group is a set of three arrays, switched together by one method below.
    /// </summary>
    [Space]
    [SerializeField] private Button[] areaEditButtons;
    [SerializeField] private Slider[] areaEditSliders;
    [SerializeField] private Toggle[] areaEditToggles;

    [Space]
    [SerializeField] private Button[] imageSelectLocalSettingButtons;
    [SerializeField] private Slider[] imageSelectLocalSettingSliders;
    [SerializeField] private Toggle[] imageSelectLocalSettingToggles;

    [SerializeField] private Button[] imageSelectOnlineSettingButtons;
    [SerializeField] private Slider[] imageSelectOnlineSettingSliders;
    [SerializeField] private Toggle[] imageSelectOnlineSettingToggles;

    [Space]
    [SerializeField] private Button[] simulationSettingButtons;
    [SerializeField] private Slider[] simulationSettingSliders;
    [SerializeField] private Toggle[] simulationSettingToggles;
    
    [Space]
    [SerializeField] private Animator imageSelectWindowAnimator;
    [SerializeField] private Button imageSelectWindowOpenButton;
    [SerializeField] private Button imageSelectWindowCloseButton;

    [SerializeField] private Animator helpWindowAnimator;
    [SerializeField] private Button helpWindowOpenButton;
    [SerializeField] private Button helpWindowCloseButton;

    /// <summary>
    /// An IMGUI TextEditor used only to reach the system clipboard through its Paste method.
    /// </summary>
    private TextEditor clipboardEditor = new TextEditor();
    
    private void Start()
    {
        // All groups start non-interactive, whatever their state in the scene.
        ToggleAreaEditInteraction(false);
        ToggleSimulationSettingsInteraction(false);
        ToggleLocalImageSettingsInteraction(false);
        ToggleOnlineImageSettingsInteraction(false);
    }
    
    /// <summary>
    /// Disables or enables camera movement and physical dragging together. The windows use this to
    /// block the world while they are open.
    /// </summary>
    public void ToggleWorldInteraction(bool doAllow)
    {
        if (cameraControls != null)
        {
            cameraControls.ToggleIsEnabled(doAllow);
        }
        if (dragRigidbodiesPhysically != null)
        {
            dragRigidbodiesPhysically.ToggleIsEnabled(doAllow);
        }
    }

    /// <summary>
    /// Applies one interactable state to every local image setting control.
    /// </summary>
    public void ToggleLocalImageSettingsInteraction(bool enable)
    {
        if (imageSelectLocalSettingButtons != null)
        {
            foreach (Button button in imageSelectLocalSettingButtons)
            {
                if (button != null)
                {
                    button.interactable = enable;
                }
            }
        }
        if (imageSelectLocalSettingSliders != null)
        {
            foreach (Slider slider in imageSelectLocalSettingSliders)
            {
                if (slider != null)
                {
                    slider.interactable = enable;
                }
            }
        }
        if (imageSelectLocalSettingToggles != null)
        {
            foreach (Toggle toggle in imageSelectLocalSettingToggles)
            {
                if (toggle != null)
                {
                    toggle.interactable = enable;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as the local group, applied to the online image setting controls.
    /// </summary>
    public void ToggleOnlineImageSettingsInteraction(bool enable)
    {
        if (imageSelectOnlineSettingButtons != null)
        {
            foreach (Button button in imageSelectOnlineSettingButtons)
            {
                if (button != null)
                {
                    button.interactable = enable;
                }
            }
        }
        if (imageSelectOnlineSettingSliders != null)
        {
            foreach (Slider slider in imageSelectOnlineSettingSliders)
            {
                if (slider != null)
                {
                    slider.interactable = enable;
                }
            }
        }
        if (imageSelectOnlineSettingToggles != null)
        {
            foreach (Toggle toggle in imageSelectOnlineSettingToggles)
            {
                if (toggle != null)
                {
                    toggle.interactable = enable;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, applied to the area edit controls.
    /// </summary>
    public void ToggleAreaEditInteraction(bool enable)
    {
        if (areaEditButtons != null)
        {
            foreach (Button button in areaEditButtons)
            {
                if (button != null)
                {
                    button.interactable = enable;
                }
            }
        }
        if (areaEditSliders != null)
        {
            foreach (Slider slider in areaEditSliders)
            {
                if (slider != null)
                {
                    slider.interactable = enable;
                }
            }
        }
        if (areaEditToggles != null)
        {
            foreach (Toggle toggle in areaEditToggles)
            {
                if (toggle != null)
                {
                    toggle.interactable = enable;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, applied to the simulation setting controls.
    /// </summary>
    public void ToggleSimulationSettingsInteraction(bool enable)
    {
        if (simulationSettingButtons != null)
        {
            foreach (Button button in simulationSettingButtons)
            {
                if (button != null)
                {
                    button.interactable = enable;
                }
            }
        }
        if (simulationSettingSliders != null)
        {
            foreach (Slider slider in simulationSettingSliders)
            {
                if (slider != null)
                {
                    slider.interactable = enable;
                }
            }
        }
        if (simulationSettingToggles != null)
        {
            foreach (Toggle toggle in simulationSettingToggles)
            {
                if (toggle != null)
                {
                    toggle.interactable = enable;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the field's whole text with the clipboard text rather than inserting at the caret.
    /// </summary>
    public void PasteFromClipBoard(TMP_InputField targetInput)
    {
        if (targetInput != null)
        {
            // Paste inserts into the editor's existing text, so clearing it first leaves only the
            // clipboard contents.
            clipboardEditor.text = "";
            clipboardEditor.Paste();
            targetInput.text = clipboardEditor.text;
        }
    }

    public void ExitApplication()
    {
        // Has no effect when running in the editor.
        Application.Quit();
    }

    /// <summary>
    /// Besides playing the open animation, this enables the close button and locks both open
    /// buttons and the world until CloseImageSelectWindow runs.
    /// </summary>
    public void OpenImageSelectWindow()
    {
        if (imageSelectWindowAnimator != null)
        {
            imageSelectWindowAnimator.SetTrigger("doOpen");
        }
        if (imageSelectWindowCloseButton != null)
        {
            imageSelectWindowCloseButton.interactable = true;
        }
        if (imageSelectWindowOpenButton != null)
        {
            imageSelectWindowOpenButton.interactable = false;
        }
        if (helpWindowOpenButton != null)
        {
            helpWindowOpenButton.interactable = false;
        }
        ToggleWorldInteraction(false);
    }
    /// <summary>
    /// Reverses every step of OpenImageSelectWindow, including turning world input back on.
    /// </summary>
    public void CloseImageSelectWindow()
    {
        if (imageSelectWindowAnimator != null)
        {
            imageSelectWindowAnimator.SetTrigger("doClose");
        }
        if (imageSelectWindowCloseButton != null)
        {
            imageSelectWindowCloseButton.interactable = false;
        }
        if (imageSelectWindowOpenButton != null)
        {
            imageSelectWindowOpenButton.interactable = true;
        }
        if (helpWindowOpenButton != null)
        {
            helpWindowOpenButton.interactable = true;
        }
        ToggleWorldInteraction(true);
    }
    /// <summary>
    /// Mirrors OpenImageSelectWindow for the help window and also locks the image select open
    /// button.
    /// </summary>
    public void OpenHelpWindow()
    {
        if (helpWindowAnimator != null)
        {
            helpWindowAnimator.SetTrigger("doOpen");
        }
        if (helpWindowCloseButton != null)
        {
            helpWindowCloseButton.interactable = true;
        }
        if (helpWindowOpenButton != null)
        {
            helpWindowOpenButton.interactable = false;
        }
        if (imageSelectWindowOpenButton != null)
        {
            imageSelectWindowOpenButton.interactable = false;
        }
        ToggleWorldInteraction(false);
    }
    /// <summary>
    /// Reverses OpenHelpWindow and re-enables both open buttons and world input.
    /// </summary>
    public void CloseHelpWindow()
    {
        if (helpWindowAnimator != null)
        {
            helpWindowAnimator.SetTrigger("doClose");
        }
        if (helpWindowCloseButton != null)
        {
            helpWindowCloseButton.interactable = false;
        }
        if (helpWindowOpenButton != null)
        {
            helpWindowOpenButton.interactable = true;
        }
        if (imageSelectWindowOpenButton != null)
        {
            imageSelectWindowOpenButton.interactable = true;
        }
        ToggleWorldInteraction(true);
    }
}
