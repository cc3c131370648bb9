/*
 * Turns each pixel of a texture into an instance of a prefab, tints it through a shared
 * MaterialPropertyBlock and lays the instances out as a grid under one parent transform. A build
 * runs as a coroutine, and buildImageCoroutine works as a lock: the Setup methods and
 * TryBuildImage do nothing and return false while a build is running. When a placement box is set
 * and adjustBoundingBox is on, the box is first resized to fit the image plus padding. During that
 * step the time scale is requested at 1 and audio is muted for one fixed update. Instances are
 * pooled in pixelObjects and reused by later builds, and spares beyond the pixel count are
 * deactivated. Audio settings are pushed to the VariableImpactAudio components found on those
 * instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildImageFromObjects : MonoBehaviour
{
    [SerializeField] private Texture2D sourceImage;
    [SerializeField] private float imageScale = 1.0f;
    /// <summary>
    /// Size of one pixel object at scale 1 on each axis, multiplied by imageScale both for grid
    /// spacing and for the box size.
    /// </summary>
    [SerializeField] private Vector3 pixelObjectDimensions = Vector3.one;

    [SerializeField] private bool adjustBoundingBox = true;
    [Space]
    [SerializeField] private TimeScaleManipulation timeScaleManipulation = null;
    /// <summary>
    /// Chooses between the box's SetSizeStaticGround and SetSize when the box is resized.
    /// </summary>
    [SerializeField] private bool keepFloorAtOrigin = true;
    /// <summary>
    /// In each padding pair, x is the first-named side and y the second; the build adds both to the
    /// box size and offsets the image by their difference.
    /// </summary>
    [SerializeField] private Vector2 minPaddingLeftRight = Vector2.zero;
    [SerializeField] private Vector2 minPaddingDownUp = Vector2.zero;
    [SerializeField] private Vector2 minPaddingFrontBack = Vector2.zero;

    [Space]
    [SerializeField] private GameObject prefabPixelObject = null;
    
    [Space]
    [SerializeField] private bool useVariationImpactAudio = false;
    [SerializeField] private bool muteImpactAudio = false;

    [Space]
    [SerializeField] private AdjustableBoundingBox placementBoundingBox = null;
    [Space]
    [SerializeField] private float boundingBoxWidthMin = 0.0f;
    [SerializeField] private float boundingBoxHeightMin = 0.0f;
    [SerializeField] private float boundingBoxDepthMin = 0.0f;

    [Space]
    [SerializeField] private bool triggerTest = false;

    private Transform pixelParent = null;
    /// <summary>
    /// Pool of created instances; it only grows, and a smaller image deactivates the surplus.
    /// </summary>
    private List<GameObject> pixelObjects = new List<GameObject>();
    /// <summary>
    /// Holds only the instances whose prefab carries a VariableImpactAudio component.
    /// </summary>
    private List<VariableImpactAudio> pixelObjectsAudioScripts = new List<VariableImpactAudio>();
    /// <summary>
    /// One block reused for every pixel; its colour is overwritten just before each
    /// SetPropertyBlock call.
    /// </summary>
    private MaterialPropertyBlock pixelObjectsMaterialProperties;

    /// <summary>
    /// Non-null while BuildImage runs and reset to null as its last step.
    /// </summary>
    private Coroutine buildImageCoroutine = null;

    private void Awake()
    {
        pixelObjectsMaterialProperties = new MaterialPropertyBlock();
    }

    private void Start()
    {
        // Pushes the inspector audio values to any instances already in the pool.
        SetAudioVariationSettingsOnCreatedPixelObjects(useVariationImpactAudio);
        ToggleAudioMuteOnCreatedPixelObjects(muteImpactAudio, false);
    }

    private void Update()
    {
        if (triggerTest)
        {
            TryBuildImage();
            triggerTest = false;
        }
    }

    private void OnValidate()
    {
        // Runs on inspector edits, so changing the audio checkboxes at runtime reaches every
        // pooled instance.
        SetAudioVariationSettingsOnCreatedPixelObjects(useVariationImpactAudio);
        ToggleAudioMuteOnCreatedPixelObjects(muteImpactAudio, false);
    }

    /// <summary>
    /// Only stores settings and doesn't build. It is refused while a build runs, because BuildImage
    /// reads these fields again after its fixed-update wait.
    /// </summary>
    public bool SetupBuildAdvanced(
        Texture2D sourceImage,
        float imageScale,
        bool adjustBoundingBox,
        float boundingBoxWidthMin,
        float boundingBoxHeightMin,
        float boundingBoxDepthMin,
        Vector2 minPaddingLeftRight,
        Vector2 minPaddingDownUp,
        Vector2 minPaddingFrontBack
        )
    {
        if (buildImageCoroutine == null)
        {
            this.sourceImage = sourceImage;
            this.imageScale = imageScale;
            this.adjustBoundingBox = adjustBoundingBox;
            this.boundingBoxWidthMin = boundingBoxWidthMin;
            this.boundingBoxHeightMin = boundingBoxHeightMin;
            this.boundingBoxDepthMin = boundingBoxDepthMin;
            this.minPaddingLeftRight = minPaddingLeftRight;
            this.minPaddingDownUp = minPaddingDownUp;
            this.minPaddingFrontBack = minPaddingFrontBack;

            return true;
        }
        return false;
    }
    /// <summary>
    /// Same lock as SetupBuildAdvanced. Only the image and scale change, and the box and padding
    /// settings keep their current values.
    /// </summary>
    public bool SetupBuildBasic(
        Texture2D sourceImage,
        float imageScale
        )
    {
        if (buildImageCoroutine == null)
        {
            this.sourceImage = sourceImage;
            this.imageScale = imageScale;

            return true;
        }
        return false;
    }

    public bool TryBuildImage()
    {
        if (buildImageCoroutine == null)
        {
            buildImageCoroutine = StartCoroutine(BuildImage());
            return true;
        }
        return false;
    }
    /// <summary>
    /// Discards the result of TryBuildImage, for callers that need a method returning void.
    /// </summary>
    public void TryBuildImageNoReturn()
    {
        TryBuildImage();
    }

    /// <summary>
    /// If the image or prefab is missing, nothing is built, but the lock is still cleared at the
    /// end.
    /// </summary>
    private IEnumerator BuildImage()
    {
        if (sourceImage != null && prefabPixelObject != null)
        {
            Vector3 offsetImageCenter = Vector3.zero;

            if (placementBoundingBox != null)
            {
                if (adjustBoundingBox)
                {
                    // Example: pixel width 1, a 32-pixel-wide image, scale 0.5 and padding (1, 2)
                    // give 1*32*0.5+1+2 = 19, raised to boundingBoxWidthMin if that is larger.
                    float boundingBoxWidth = Mathf.Max(boundingBoxWidthMin, pixelObjectDimensions.x * sourceImage.width * imageScale + minPaddingLeftRight.x + minPaddingLeftRight.y);
                    float boundingBoxHeight = Mathf.Max(boundingBoxHeightMin, pixelObjectDimensions.y * sourceImage.height * imageScale + minPaddingDownUp.x + minPaddingDownUp.y);
                    // Depth uses one pixel object's depth, whatever the image size, because all
                    // pixels sit at z = 0.
                    float boundingBoxDepth = Mathf.Max(boundingBoxDepthMin, pixelObjectDimensions.z * imageScale + minPaddingFrontBack.x + minPaddingFrontBack.y);

                    if (keepFloorAtOrigin)
                    {
                        placementBoundingBox.SetSizeStaticGround(new Vector3(boundingBoxWidth, boundingBoxHeight, boundingBoxDepth));
                    }
                    else
                    {
                        placementBoundingBox.SetSize(new Vector3(boundingBoxWidth, boundingBoxHeight, boundingBoxDepth));
                    }

                    // The current time scale is saved so it can be restored after the wait. It
                    // stays 1 when no manipulation component is set.
                    float lastTimeScale = 1.0f;
                    if (timeScaleManipulation != null)
                    {
                        lastTimeScale = Time.timeScale;
                        timeScaleManipulation.TrySetTimeScale(1.0f);
                        timeScaleManipulation.ToggleAllowTimeScaleChange(false);
                    }
                    // Mutes the pooled objects and stops their clips for the fixed update after
                    // the resize, then sets them back to the muteImpactAudio setting.
                    ToggleAudioMuteOnCreatedPixelObjects(true, true);

                    // Waits one physics step, so the rest of the build runs in a later frame.
                    yield return new WaitForFixedUpdate();
                    
                    if (timeScaleManipulation != null)
                    {
                        timeScaleManipulation.ToggleAllowTimeScaleChange(true);
                        timeScaleManipulation.TrySetTimeScale(lastTimeScale);
                    }
                    ToggleAudioMuteOnCreatedPixelObjects(muteImpactAudio, true);
                }

                Bounds boundingBox = placementBoundingBox.GetBounds();
                // Moves the image origin down by half the box height from the box transform.
                offsetImageCenter = new Vector3(0.0f, -boundingBox.size.y * 0.5f, 0.0f);
            }

            // Example: left padding 2 and right padding 0 shift the image 1 unit right, which
            // centres it in a box made 2 units wider. Down padding lifts it by its full amount.
            offsetImageCenter += Vector3.right * 0.5f * (minPaddingLeftRight.x - minPaddingLeftRight.y);
            offsetImageCenter += Vector3.up * minPaddingDownUp.x;
            offsetImageCenter += Vector3.back * 0.5f * (minPaddingFrontBack.x - minPaddingFrontBack.y);

            // GetPixels returns the rows from the bottom row upward. The layout loop walks the
            // rows in the same order.
            Color[] pixelColors = sourceImage.GetPixels();
            // Creates only the shortfall, starting from the current pool size.
            for (int i = pixelObjects.Count; i < pixelColors.Length; i++)
            {
                pixelObjects.Add(Instantiate(prefabPixelObject, Vector3.zero, Quaternion.identity));

                VariableImpactAudio script = pixelObjects[pixelObjects.Count - 1].GetComponent<VariableImpactAudio>();
                if (script != null)
                {
                    script.SetUseVariationSettings(useVariationImpactAudio);
                    script.ToggleMuteAudio(muteImpactAudio, false);
                    pixelObjectsAudioScripts.Add(script);
                }
            }

            if (pixelParent == null)
            {
                pixelParent = new GameObject("ImagePixels").transform;
            }

            // The parent follows the box when one is set and otherwise sits at the scene root.
            pixelParent.parent = placementBoundingBox != null ? placementBoundingBox.transform : null;
            pixelParent.localPosition = offsetImageCenter;

            int offsetX = 0;
            int offsetY = 0;
            // Walks the whole pool rather than the pixel count, so instances left over from a
            // larger earlier image are deactivated.
            for (int i = 0; i < pixelObjects.Count; i++)
            {
                if (i < pixelColors.Length)
                {
                    pixelObjects[i].SetActive(true);

                    // Wrapping is checked before placement, so pool index i lands at column i %
                    // width, row i / width, matching pixelColors[i].
                    if (offsetX >= sourceImage.width)
                    {
                        offsetX = 0;
                        offsetY += 1;
                    }

                    pixelObjects[i].transform.parent = pixelParent;
                    pixelObjects[i].transform.localScale = new Vector3(imageScale, imageScale, imageScale);
                    // Example: width 4 gives x factors -1.5, -0.5, 0.5, 1.5, centring the columns
                    // on the parent. Row r sits at (r + 0.5) pixel heights, so the bottom row
                    // rests on the parent's origin.
                    pixelObjects[i].transform.localPosition = new Vector3((offsetX + (1.0f - sourceImage.width) * 0.5f) * pixelObjectDimensions.x * imageScale, (offsetY + 0.5f) * pixelObjectDimensions.y * imageScale, 0.0f * imageScale);
                    pixelObjects[i].transform.localRotation = Quaternion.identity;

                    // The colour only shows if the prefab's shader has a "_Color" property.
                    pixelObjectsMaterialProperties.SetColor("_Color", pixelColors[i]);
                    Renderer pixelRenderer = pixelObjects[i].GetComponent<Renderer>();
                    if (pixelRenderer != null)
                    {
                        pixelRenderer.SetPropertyBlock(pixelObjectsMaterialProperties);
                    }

                    Rigidbody pixelRigidbody = pixelObjects[i].GetComponent<Rigidbody>();
                    if (pixelRigidbody != null)
                    {
                        // Clears motion left over from earlier use, so reused instances don't
                        // carry it to their new position.
                        pixelRigidbody.velocity = Vector3.zero;
                        pixelRigidbody.angularVelocity = Vector3.zero;
                    }

                    offsetX++;
                }
                else
                {
                    pixelObjects[i].SetActive(false);
                }
            }

            // Re-shows the parent in case HideImage was called earlier.
            ShowImage();
        }

        // Also reached when nothing was built, so a failed build never leaves the lock set.
        buildImageCoroutine = null;
    }

    public void HideImage()
    {
        if (pixelParent != null)
        {
            pixelParent.gameObject.SetActive(false);
        }
    }
    public void ShowImage()
    {
        if (pixelParent != null)
        {
            pixelParent.gameObject.SetActive(true);
        }
    }

    public void SetAudioVariationSettingsOnCreatedPixelObjects(bool useVariationSettings)
    {
        if (pixelObjectsAudioScripts != null)
        {
            foreach (VariableImpactAudio script in pixelObjectsAudioScripts)
            {
                script.SetUseVariationSettings(useVariationSettings);
            }
        }
        // The flag is stored so instances created by later builds get the same setting.
        useVariationImpactAudio = useVariationSettings;
    }

    /// <summary>
    /// doMute isn't stored, so later builds still restore the muteImpactAudio inspector value after
    /// the resize.
    /// </summary>
    public void ToggleAudioMuteOnCreatedPixelObjects(bool doMute, bool stopClipPlaying)
    {
        if (pixelObjectsAudioScripts != null)
        {
            foreach (VariableImpactAudio script in pixelObjectsAudioScripts)
            {
                script.ToggleMuteAudio(doMute, stopClipPlaying);
            }
        }
    }
}
