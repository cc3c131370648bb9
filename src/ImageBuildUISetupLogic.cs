/*
 * Drives an image-selection panel with a local and an online branch: each reads a path, loads a
 * texture through ImageLoading, shows it as a sprite, scales a copy with its size slider, and can
 * hand that copy to BuildImageFromObjects. The local load returns at once, while the online load
 * is only started and then polled from Update until ImageLoading reports it has stopped. When a
 * preview Image is assigned, showing an original re-runs processing, and clearing it drops the
 * processed texture and restores placeholders. The first successful build can also unlock editing
 * controls and reset the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using SFB;
using TMPro;

/// <summary>
/// ImageLoading is fetched with GetComponent in Awake and then called without null checks, so the
/// attribute keeps it on the same object.
/// </summary>
[RequireComponent(typeof(ImageLoading))]
public class ImageBuildUISetupLogic : MonoBehaviour
{
    [SerializeField] private ScaleDownImage scaleDownImage;
    [SerializeField] private BuildImageFromObjects buildImageFromObjects;

    [Space]
    [SerializeField] private UIConsole uiConsole;
    [SerializeField] private InteractionLogic interactionLogic;
    [SerializeField] private ResetCameraTransform resetCameraTransform;

    [Space]
    [SerializeField] private TMP_InputField localImagePathInput;
    [SerializeField] private TMP_InputField onlineImagePathInput;
    
    [Space]
    [SerializeField] private Image localImageOutputNormal;
    [SerializeField] private Image localImageOutputProcessed;
    [SerializeField] private Image onlineImageOutputNormal;
    [SerializeField] private Image onlineImageOutputProcessed;

    [Space]
    [SerializeField] private Sprite placeHolderSpriteNormal;
    [SerializeField] private Sprite placeHolderSpriteProcessed;

    [Space]
    [SerializeField] private GameObject localImageLoadingIndicatorNormal;
    [SerializeField] private GameObject localImageLoadingIndicatorProcessed;
    [SerializeField] private GameObject onlineImageLoadingIndicatorNormal;
    [SerializeField] private GameObject onlineImageLoadingIndicatorProcessed;

    [Space]
    [SerializeField] private Slider localSizeSlider;
    [SerializeField] private Slider onlineSizeSlider;

    [SerializeField] private TextMeshProUGUI localSizeText;
    [SerializeField] private TextMeshProUGUI onlineSizeText;

    private ImageLoading imageLoading;

    /// <summary>
    /// Loaded originals per branch; the Processed fields below hold the scaled copies that the
    /// Build methods use, and are set to null when a branch is cleared.
    /// </summary>
    private Texture2D currentLocalTextureNormal;
    private Texture2D currentOnlineTextureNormal;
    private Texture2D currentLocalTextureProcessed;
    private Texture2D currentOnlineTextureProcessed;

    /// <summary>
    /// Raised by TryFetchImageOnline and lowered by Update once ImageLoading reports that retrieval
    /// is no longer running.
    /// </summary>
    private bool isWaitingForOnlineTexture;
    /// <summary>
    /// Only the first successful build unlocks area editing and simulation settings and resets the
    /// camera; later builds just close the window.
    /// </summary>
    private bool wasFirstImageConstructed;
    /// <summary>
    /// Paths already tried: a fetch with identical text is ignored, so a path that failed is not
    /// retried until its text changes.
    /// </summary>
    private string lastUsedLocalPath = "";
    private string lastUsedOnlinePath = "";

    // objekt der indeholder de available fil endelser til fil-browseren
    private ExtensionFilter[] imageExtensionFilters;

    private void Awake()
    {
        imageLoading = GetComponent<ImageLoading>();

        // Fills the size labels from the sliders' starting values before any slider change
        // happens.
        SetLocalSizeText();
        SetOnlineSizeText();

        imageExtensionFilters = new ExtensionFilter[1];
        // A single filter is offered, so the browse dialog lists all these formats together.
        ExtensionFilter extensionFilter = new ExtensionFilter("imageExtensions", new string[] { "jpg", "jpeg", "tif", "tiff", "tga", "gif", "png", "psd", "bmp", "iff", "pict", "pic", "pct", "exr" });
        imageExtensionFilters[0] = extensionFilter;
    }

    /// <summary>
    /// Puts both branches into their idle state: previews enabled, loading indicators hidden,
    /// placeholders shown.
    /// </summary>
    private void Start()
    {
        ToggleLocalImageLoading(false);
        ToggleOnlineImageLoading(false);

        // Passing null shows the placeholders and turns the image-settings controls off until a
        // texture arrives.
        SetLocalImageOutput(null);
        SetOnlineImageOutput(null);
    }

    /// <summary>
    /// Polls the online load each frame; nothing happens while no download is pending.
    /// </summary>
    private void Update()
    {
        if (isWaitingForOnlineTexture == true)
        {
            // The result is read only after retrieval stops, so a finished load that produced no
            // texture is reported as an invalid URL.
            if (imageLoading.IsImageRetrievalRunning() == false)
            {
                Texture2D retrievedTexture = imageLoading.GetLastRetrievedOnlineTexture();
                // A null result leaves the previous online texture and previews as they were; only
                // the message is shown.
                if (retrievedTexture == null)
                {
                    if (uiConsole != null)
                    {
                        uiConsole.OutputMessage("Provided URL is invalid.");
                    }
                } else
                {
                    currentOnlineTextureNormal = retrievedTexture;
                    SetOnlineImageOutput(retrievedTexture);
                }

                isWaitingForOnlineTexture = false;
                // Runs on success and failure alike, re-enabling the previews that
                // TryFetchImageOnline hid behind the loading indicators.
                ToggleOnlineImageLoading(false);
            }
        }
    }

    /// <summary>
    /// Opens a single-selection file dialog; a chosen path only fills the input field, and loading
    /// waits for TryFetchImageLocal.
    /// </summary>
    public void SetLocalPathByBrowse()
    {
        if (imageExtensionFilters != null)
        {
            string[] paths = StandaloneFileBrowser.OpenFilePanel("Select Image", "", imageExtensionFilters, false);
            if (paths != null && paths.Length > 0)
            {
                localImagePathInput.text = paths[0];
            }
        }
    }

    /// <summary>
    /// Ignores null or empty text and text equal to the last path tried; the path is recorded
    /// before loading, so even a failing path counts as tried.
    /// </summary>
    public void TryFetchImageLocal()
    {
        if (localImagePathInput != null && localImagePathInput.text != null && localImagePathInput.text != "" && localImagePathInput.text != lastUsedLocalPath)
        {
            lastUsedLocalPath = localImagePathInput.text;
            // The load is synchronous, unlike the online branch. A failure leaves the original
            // texture null and clears the previews.
            currentLocalTextureNormal = imageLoading.TryLoadImageFromLocalPath(localImagePathInput.text);

            if (currentLocalTextureNormal != null)
            {
                // Showing the texture also runs ProcessImageLocal, so the scaled copy appears
                // straight away.
                SetLocalImageOutput(currentLocalTextureNormal);
            } else
            {
                SetLocalImageOutput(null);
                if (uiConsole != null)
                {
                    uiConsole.OutputMessage("Provided path is invalid.");
                }
            }
        }
    }

    /// <summary>
    /// Only starts the download; Update collects the result later, and the previews stay hidden
    /// behind loading indicators meanwhile.
    /// </summary>
    public void TryFetchImageOnline()
    {
        if (onlineImagePathInput != null && onlineImagePathInput.text != null && onlineImagePathInput.text != "" && onlineImagePathInput.text != lastUsedOnlinePath)
        {
            lastUsedOnlinePath = onlineImagePathInput.text;
            isWaitingForOnlineTexture = true;
            imageLoading.TryLoadImageFromURL(onlineImagePathInput.text);
            ToggleOnlineImageLoading(true);
        }
    }

    /// <summary>
    /// Scales the local original to the slider value truncated to int, e.g. 63.9 becomes 63,
    /// through a cached call, then shows it; with no original, slider or scaler it does nothing and
    /// the old processed texture stays.
    /// </summary>
    public void ProcessImageLocal()
    {
        if (currentLocalTextureNormal != null)
        {
            if (localSizeSlider != null)
            {
                if (scaleDownImage != null)
                {
                    currentLocalTextureProcessed = scaleDownImage.GetScaledDownImageCached(currentLocalTextureNormal, (int)localSizeSlider.value);
                    SetLocalImageProcessedOutput(currentLocalTextureProcessed);
                }
            }
        }
    }

    /// <summary>
    /// Online counterpart of ProcessImageLocal, using the online original and slider.
    /// </summary>
    public void ProcessImageOnline()
    {
        if (currentOnlineTextureNormal != null)
        {
            if (onlineSizeSlider != null)
            {
                if (scaleDownImage != null)
                {
                    currentOnlineTextureProcessed = scaleDownImage.GetScaledDownImageCached(currentOnlineTextureNormal, (int)onlineSizeSlider.value);
                    SetOnlineImageProcessedOutput(currentOnlineTextureProcessed);
                }
            }
        }
    }

    /// <summary>
    /// Everything here, including the reprocessing, is skipped when the normal preview Image is
    /// unassigned.
    /// </summary>
    private void SetLocalImageOutput(Texture2D image)
    {
        if (localImageOutputNormal != null)
        {
            if (image != null)
            {
                // The rect spans the whole texture, e.g. 0,0 to 256,128 for a 256x128 image, with
                // the pivot at its centre.
                localImageOutputNormal.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
                if (interactionLogic != null)
                {
                    interactionLogic.ToggleLocalImageSettingsInteraction(true);
                }
                ProcessImageLocal();
            } else
            {
                localImageOutputNormal.sprite = placeHolderSpriteNormal;
                // Dropping the processed texture means BuildSelectedLocalImage has nothing to
                // build after a failed load.
                currentLocalTextureProcessed = null;
                if (interactionLogic != null)
                {
                    interactionLogic.ToggleLocalImageSettingsInteraction(false);
                }
                SetLocalImageProcessedOutput(currentLocalTextureProcessed);
            }
        }
    }

    /// <summary>
    /// Shows the scaled copy, or the processed placeholder for null; the original preview is left
    /// alone.
    /// </summary>
    private void SetLocalImageProcessedOutput(Texture2D image)
    {
        if (localImageOutputProcessed != null)
        {
            if (image != null)
            {
                localImageOutputProcessed.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                localImageOutputProcessed.sprite = placeHolderSpriteProcessed;
            }
        }
    }

    /// <summary>
    /// Online counterpart of SetLocalImageOutput, reached from Start with null and from Update
    /// after a successful download.
    /// </summary>
    private void SetOnlineImageOutput(Texture2D image)
    {
        if (onlineImageOutputNormal != null)
        {
            if (image != null)
            {
                onlineImageOutputNormal.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
                if (interactionLogic != null)
                {
                    interactionLogic.ToggleOnlineImageSettingsInteraction(true);
                }
                ProcessImageOnline();
            }
            else
            {
                onlineImageOutputNormal.sprite = placeHolderSpriteNormal;
                currentOnlineTextureProcessed = null;
                if (interactionLogic != null)
                {
                    interactionLogic.ToggleOnlineImageSettingsInteraction(false);
                }
                SetOnlineImageProcessedOutput(currentOnlineTextureProcessed);
            }
        }
    }

    private void SetOnlineImageProcessedOutput(Texture2D image)
    {
        if (onlineImageOutputProcessed != null)
        {
            if (image != null)
            {
                onlineImageOutputProcessed.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                onlineImageOutputProcessed.sprite = placeHolderSpriteProcessed;
            }
        }
    }

    /// <summary>
    /// Uses plain ToString, so unlike the gravity and time labels the number follows the current
    /// culture.
    /// </summary>
    public void SetLocalSizeText()
    {
        if (localSizeText != null)
        {
            if (localSizeSlider != null)
            {
                localSizeText.text = localSizeSlider.value.ToString();
            }
        }
    }

    public void SetOnlineSizeText()
    {
        if (onlineSizeText != null)
        {
            if (onlineSizeSlider != null)
            {
                onlineSizeText.text = onlineSizeSlider.value.ToString();
            }
        }
    }

    /// <summary>
    /// Builds only from the processed texture: SetupBuildBasic must accept it and TryBuildImage
    /// must succeed before any UI changes.
    /// </summary>
    public void BuildSelectedLocalImage()
    {
        if (buildImageFromObjects != null)
        {
            if (currentLocalTextureProcessed != null)
            {
                if (buildImageFromObjects.SetupBuildBasic(currentLocalTextureProcessed, 1) == true)
                {
                    if (buildImageFromObjects.TryBuildImage() == true)
                    {
                        if (interactionLogic != null)
                        {
                            // Area editing, simulation settings and the camera reset happen only
                            // on the first build; every build closes the selection window.
                            if (wasFirstImageConstructed == false)
                            {
                                interactionLogic.ToggleAreaEditInteraction(true);
                                interactionLogic.ToggleSimulationSettingsInteraction(true);
                                if (resetCameraTransform != null)
                                {
                                    resetCameraTransform.ResetCameraPositionRotation();
                                }
                            }
                            interactionLogic.CloseImageSelectWindow();
                        }
                        // Set after any successful build, whether or not interactionLogic is
                        // assigned.
                        wasFirstImageConstructed = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same sequence as BuildSelectedLocalImage for the online texture; both share
    /// wasFirstImageConstructed, so whichever branch builds first does the unlock.
    /// </summary>
    public void BuildSelectedOnlineImage()
    {
        if (buildImageFromObjects != null)
        {
            if (currentOnlineTextureProcessed != null)
            {
                if (buildImageFromObjects.SetupBuildBasic(currentOnlineTextureProcessed, 1) == true)
                {
                    if (buildImageFromObjects.TryBuildImage() == true)
                    {
                        if (interactionLogic != null)
                        {
                            if (wasFirstImageConstructed == false)
                            {
                                interactionLogic.ToggleAreaEditInteraction(true);
                                interactionLogic.ToggleSimulationSettingsInteraction(true);
                                if (resetCameraTransform != null)
                                {
                                    resetCameraTransform.ResetCameraPositionRotation();
                                }
                            }
                            interactionLogic.CloseImageSelectWindow();
                        }
                        wasFirstImageConstructed = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// true hides both local previews and shows their indicators, false does the reverse; only
    /// Start calls it, with false, since the local load does not wait.
    /// </summary>
    private void ToggleLocalImageLoading(bool isLoading)
    {
        // Va ifm at man venter på billedet
        if (isLoading == true)
        {
            if (localImageOutputNormal != null)
            {
                localImageOutputNormal.enabled = false;
            }
            if (localImageOutputProcessed != null)
            {
                localImageOutputProcessed.enabled = false;
            }
            if (localImageLoadingIndicatorNormal != null)
            {
                localImageLoadingIndicatorNormal.SetActive(true);
            }
            if (localImageLoadingIndicatorProcessed != null)
            {
                localImageLoadingIndicatorProcessed.SetActive(true);
            }
        } else
        {
            if (localImageOutputNormal != null)
            {
                localImageOutputNormal.enabled = true;
            }
            if (localImageOutputProcessed != null)
            {
                localImageOutputProcessed.enabled = true;
            }
            if (localImageLoadingIndicatorNormal != null)
            {
                localImageLoadingIndicatorNormal.SetActive(false);
            }
            if (localImageLoadingIndicatorProcessed != null)
            {
                localImageLoadingIndicatorProcessed.SetActive(false);
            }
        }
    }

    /// <summary>
    /// TryFetchImageOnline passes true and Update passes false once retrieval stops; each assigned
    /// object is toggled on its own.
    /// </summary>
    private void ToggleOnlineImageLoading(bool isLoading)
    {
        // Va ifm at man venter på billedet
        if (isLoading == true)
        {
            if (onlineImageOutputNormal != null)
            {
                onlineImageOutputNormal.enabled = false;
            }
            if (onlineImageOutputProcessed != null)
            {
                onlineImageOutputProcessed.enabled = false;
            }
            if (onlineImageLoadingIndicatorNormal != null)
            {
                onlineImageLoadingIndicatorNormal.SetActive(true);
            }
            if (onlineImageLoadingIndicatorProcessed != null)
            {
                onlineImageLoadingIndicatorProcessed.SetActive(true);
            }
        } else
        {
            if (onlineImageOutputNormal != null)
            {
                onlineImageOutputNormal.enabled = true;
            }
            if (onlineImageOutputProcessed != null)
            {
                onlineImageOutputProcessed.enabled = true;
            }
            if (onlineImageLoadingIndicatorNormal != null)
            {
                onlineImageLoadingIndicatorNormal.SetActive(false);
            }
            if (onlineImageLoadingIndicatorProcessed != null)
            {
                onlineImageLoadingIndicatorProcessed.SetActive(false);
            }
        }
    }
}
