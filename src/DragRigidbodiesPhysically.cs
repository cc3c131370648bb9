using UnityEngine;

/// <summary>
/// Drags rigidbodies by attaching them to a ConfigurableJoint whose position follows the mouse on a
/// camera-facing plane. Input is read in Update and applied in FixedUpdate, or in Update while time
/// is frozen.
/// </summary>
public class DragRigidbodiesPhysically : MonoBehaviour
{
    [SerializeField] private Camera usedCamera;
    [SerializeField] private ConfigurableJoint dragJoint;

    [Space]
    //Parametre for om RB'er skal slippes med den velocity de har når der slippes, eller af muså altid starter med velocity 0.
    [SerializeField] private bool retainVelocityAfterRelease = true;

    [Space]
    //Parametre for ændring af afstand mellem camera og objektet.
    [SerializeField] private bool enableDistanceChange = true;
    [SerializeField] private float distanceChangeStrength = 1;
    [SerializeField] private float maxDistanceChangePerSecond = 1;

    //Parametre for man kan klikke igennem colliders og i forhold til rigidbodies.
    [SerializeField] private bool grabThroughColliders;
    [Space]
    [SerializeField] private float maxGrabDistanceFromCamera = 40;
    [SerializeField] private bool limitToDraggableRigidbodies = true;
    [SerializeField] private LayerMask checkedLayers = -1;

    [Space]
    [SerializeField] private AdjustableBoundingBox boundingBox;
    [SerializeField] private float boundingBoxSizeChangeGrabNormal = 0.05f;
    [SerializeField] private float boundingBoxSizeChangeGrabTimeStopped = 1;
    [SerializeField] private float boundingBoxSizeChangeDragNormal;
    [SerializeField] private float boundingBoxSizeChangeDragTimeStopped = -0.05f;

    /// <summary>
    /// Mouse press and release are latched here until ReactToInputs consumes them, so a click is
    /// not lost when no FixedUpdate runs in that frame.
    /// </summary>
    private bool wasMouse1Pressed;
    private bool wasMouse1Released;

    /// <summary>
    /// Scroll is summed across frames and then used up gradually by UpdateDragJoint at no more than
    /// maxDistanceChangePerSecond.
    /// </summary>
    private float mouseScrollDelta;
    

    private Rigidbody draggedRB;
    //Vector3 der indeholder positionen af draggedRB fra forrige frame.
    private Vector3 lastRBPosition = Vector3.zero;
    //Quaternion der indeholder rotation af draggedRB fra forrige frame.
    private Quaternion lastRBRotation = Quaternion.identity;

    //Vector3 der indeholder positionen af dragJoint fra forrige frame.
    private Vector3 lastJointPosition = Vector3.zero;

    //Vector3 der indeholder positionen af camera fra forrige frame.
    private Vector3 lastCameraPosition = Vector3.zero;

    private bool isEnabled = true;

    private void Start()
    {
        if (dragJoint != null)
        {
            dragJoint.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (isEnabled == true)
        {
            GetInputs();
            // With timeScale 0, FixedUpdate does not run, so the drag would freeze unless it is
            // driven from Update here.
            if (Time.timeScale == 0)
            {
                ReactToInputs();
            }
        }
    }

    private void FixedUpdate()
    {
        if (isEnabled == true)
        {
            ReactToInputs();
        }
    }
    
    private void GetInputs()
    {
        // Aflæser inputs fra stemmer og mus der har med dragging af RBs at gøre.
        mouseScrollDelta += Input.mouseScrollDelta.y;

        if (Input.GetMouseButtonDown(0))
        {
            wasMouse1Pressed = true;
            mouseScrollDelta = 0;
        }
        
        if (Input.GetMouseButtonUp(0))
        {
            wasMouse1Released = true;
            mouseScrollDelta = 0;
        }
    }

    /// <summary>
    /// Release is checked before press, so if both happen between two physics steps the object is
    /// let go and not grabbed again.
    /// </summary>
    private void ReactToInputs()
    {
        // Reagerer på inputs fra stemmer og mus der har med dragging af RBs at gøre.
        if (wasMouse1Released == true)
        {
            DetachDragJoint();
        }
        else if (wasMouse1Pressed == true)
        {
            CheckForDraggableRB();
        }

        // The latches are cleared after every reaction so one click acts only once, even when
        // there are several FixedUpdates in a frame.
        wasMouse1Pressed = false;
        wasMouse1Released = false;

        if (draggedRB != null)
        {
            SaveDraggedRBParameters();
            UpdateDragJoint();
            //Opdaterer Vector3 om cameraets position hver frame, som skal bruges til beregning af minilod plane for dragJoint.
            lastCameraPosition = usedCamera.transform.position;
        }

    }

    private void DetachDragJoint()
    {
        ClearDragJoint();

        // Hvis draggedRBs og retainVelocityAfterRelease er true, bliver velocities for det RB der blev draget sat efter parameteren.
        if (retainVelocityAfterRelease == true && draggedRB != null && Time.timeScale != 0)
        {
            // lastRBPosition was stored before the last joint move, so this is the movement over
            // one step. For example, 0.1 units over 0.02 s gives 5 units per second.
            draggedRB.velocity = CalculateRBVelocity(lastRBPosition, draggedRB.transform.position, Time.deltaTime);
            draggedRB.angularVelocity = CalculateRBAngularVelocity(lastRBRotation, draggedRB.transform.rotation, Time.deltaTime);
        }  // Ellers er velocity 0 når der slippes af RB'et/dragging stopper.

        draggedRB = null;
    }

    private void CheckForDraggableRB()
    {
        // Tjekker om et RB kan drages.
        if (usedCamera != null)
        {
            Ray mouseRay = usedCamera.ScreenPointToRay(Input.mousePosition);
            //Definere størrelsen på BB hvorinden okkupansen af dragJoint kan flyttes på som funktion af tiden for grabbing tilsvarende Update normalt gør for mus på skærm og VR.
            float boundingBoxChange = boundingBoxSizeChangeGrabNormal;
            if (Time.timeScale == 0)
            {
                boundingBoxChange = boundingBoxSizeChangeGrabTimeStopped;
            }

            if (grabThroughColliders == false)
            {
                // RB'et skal tjekkes for at grabbes gennem colliders der ligger i vejen.
                RaycastHit rayCastHit = new RaycastHit();
                if (Physics.Raycast(mouseRay, out rayCastHit, maxGrabDistanceFromCamera, checkedLayers))
                {
                    // With limitToDraggableRigidbodies off, any collider that has a Rigidbody can
                    // be grabbed.
                    if (limitToDraggableRigidbodies == false || rayCastHit.collider.gameObject.GetComponent<IDraggable>() != null)
                    {
                        Rigidbody hitRB = rayCastHit.collider.gameObject.GetComponent<Rigidbody>();
                        if (hitRB)
                        {
                            // Check for grab position and limit it to boundingbox;
                            Vector3 cutRayPosition = rayCastHit.point;
                            if (boundingBox)
                            {
                                // The position is clamped and then compared with the original.
                                // They are equal only when the hit point already lies inside the
                                // bounds. With no bounding box, no grab happens.
                                if (boundingBox.LimitPositionToBounds(cutRayPosition, boundingBoxChange) == cutRayPosition)
                                {
                                    //Initialisere RB
                                    draggedRB = hitRB;
                                    InitializeDragJoint(cutRayPosition);
                                }
                            }
                        }
                    }
                }
            } else
            {
                // RB'er kan tjekkes for at være draggable igennem colliders der ligger i vejen.
                RaycastHit[] rayCastHits = Physics.RaycastAll(mouseRay, maxGrabDistanceFromCamera, checkedLayers);

                if (rayCastHits.Length > 0)
                {
                    //Parametre til at fastslå korteste distance
                    float smallestDistance = float.PositiveInfinity;
                    // A value of -1 means no hit was accepted. The nearest hit that is valid and
                    // inside the bounds wins, whatever order RaycastAll returns the hits in.
                    int chosenRaycastHit = -1;

                    for (int i = 0; i < rayCastHits.Length; i++)
                    {
                        RaycastHit currentRay = rayCastHits[i];
                        if (currentRay.collider.gameObject.GetComponent<Rigidbody>() != null)
                        {
                            if (limitToDraggableRigidbodies == false || currentRay.collider.gameObject.GetComponent<IDraggable>() != null)
                            {
                                // Without a bounding box no hit can be chosen on this path either.
                                if (currentRay.distance < smallestDistance && boundingBox)
                                {
                                    Vector3 cutRayPosition = currentRay.point;
                                    if (boundingBox.LimitPositionToBounds(cutRayPosition, boundingBoxChange) == cutRayPosition)
                                    {
                                        smallestDistance = currentRay.distance;
                                        chosenRaycastHit = i;
                                    }
                                }
                            }
                        }
                    }

                    if (chosenRaycastHit >= 0)
                    {
                        RaycastHit chosenRay = rayCastHits[chosenRaycastHit];
                        draggedRB = chosenRay.collider.gameObject.GetComponent<Rigidbody>();
                        //Initialisere RB
                        InitializeDragJoint(chosenRay.point);
                    }
                }
            }
        }
    }

    private void InitializeDragJoint(Vector3 grabPosition)
    {
        // Initialisere ConfigurableJoint som bliver brugt til den fysiske interaktion med RB'et
        if (dragJoint != null)
        {
            // autoConfigureConnectedAnchor keeps the grab point on the body where it was hit, so
            // the body does not jump to the joint's centre.
            dragJoint.autoConfigureConnectedAnchor = true;
            dragJoint.transform.position = grabPosition; // Ændrer position af dragJoint om position Vector3 for raycast-hit objektet.
            dragJoint.connectedBody = draggedRB; // Sætter connectedBody til RB.
            lastJointPosition = grabPosition; // Opdaterer lastJointPosition til positionen af drag joint som grabPosition er.
            lastCameraPosition = usedCamera.transform.position; // Opdaterer lastCameraPosition til positionen af cameraet.
            dragJoint.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Projects the mouse ray onto a plane facing the camera through the last joint position. The
    /// plane is moved by the camera's movement, so a grabbed body follows the camera.
    /// </summary>
    private void UpdateDragJoint()
    {
        //Updaterer dragJointets position ud fra placeringen af musen.
        if (dragJoint != null)
        {

            //Definere størrelsen på BB hvorinden okkupansen af dragJoint kan flyttes på som funktion af tiden for draggin tilsvarende Update normalt gør for mus på skærm og VR.
            float boundingBoxChange = boundingBoxSizeChangeDragNormal;
            if (Time.timeScale == 0)
            {
                boundingBoxChange = boundingBoxSizeChangeDragTimeStopped;
            }


            //Vector3 om position der skal ligge til grund for planen hvori dragJointet er sat til at være i.
            Vector3 planePosition = lastJointPosition;
            // Offset for cameraets relative position.
            planePosition += usedCamera.transform.position - lastCameraPosition;

            //Laver den minilod plane der skal castes dragJointet ind på.
            // Minilod planen skal vende mod cameraet.
            // Planen skal have positionen lastJointPosition + Offset.
            Plane minilodPlane = new Plane(usedCamera.transform.forward, planePosition);

            //Laver raycasten fra cameraet til musen der skal bruges til dragging.
            Ray draggingRay = usedCamera.ScreenPointToRay(Input.mousePosition);
            //Placeringen hvorfra raycasten fra cameraet til planen der dragJointet skal være indenfor, bliver castet ud. Raycasten skal cast mod z axis.
            float intersect = -1;
            // If the ray misses the plane, for example when it runs parallel to it, the shifted
            // last position is kept.
            if (minilodPlane.Raycast(draggingRay, out intersect) == true)
            {
                // Bestemmer den position hvori raycastet fra cameraet bliver cast ind på planen hvori dragJointet skal ligge.
                Vector3 currentDraggingPosition = draggingRay.GetPoint(intersect);
                // Bestemmer and returnere en ny vector ud fra den tidligere position
                // normaliserer vektor så distancen mellem objektet og cameraet er overholdt.
                if (boundingBox != null)
                {
                    planePosition = boundingBox.LimitPositionToBounds(currentDraggingPosition, boundingBoxChange);
                } else
                {
                    planePosition = currentDraggingPosition;
                }
            }

            // Hvis der er mulighed for liniært at skrue op og ned for grab distancen, bliver den beregnet ud fra scrolling.
            // Distancen som det hold der draggedRB kan blive flyttet ind og ud i forhold til cameraet.
            if (enableDistanceChange == true && distanceChangeStrength != 0 && maxDistanceChangePerSecond >= 0 && mouseScrollDelta != 0)
            {
                float scrolledDistance = mouseScrollDelta * distanceChangeStrength;
                float changedDistance = 0;
                
                // Each frame moves at most maxDistanceChangePerSecond times unscaledDeltaTime.
                // With 1 per second at 60 fps, that is about 0.0167 units, even while time is
                // frozen.
                if (scrolledDistance >= 0)
                {
                    changedDistance = Mathf.Min(scrolledDistance, maxDistanceChangePerSecond * Time.unscaledDeltaTime);
                } else
                {
                    changedDistance = Mathf.Max(scrolledDistance, -maxDistanceChangePerSecond * Time.unscaledDeltaTime);
                }
                
                Vector3 changedDistancePosition = planePosition + draggingRay.direction.normalized * changedDistance;
                if (boundingBox != null)
                {
                    Vector3 checkedDistancePosition = boundingBox.LimitPositionToBounds(changedDistancePosition, boundingBoxChange);
                    if (checkedDistancePosition.Equals(changedDistancePosition) == true)
                    {
                        // Only the part of the scroll that was applied is removed, so the rest
                        // carries over to later frames.
                        mouseScrollDelta -= changedDistance / distanceChangeStrength;
                    } else
                    {
                        // Scroll that would push the body out of bounds is dropped and not queued.
                        mouseScrollDelta = 0;
                    }
                    planePosition = checkedDistancePosition;
                }
                else
                {
                    planePosition = changedDistancePosition;
                    mouseScrollDelta -= changedDistance / distanceChangeStrength;
                }

            } else
            {
                // Scroll that happens while distance change is turned off is thrown away, so it is
                // not applied later.
                mouseScrollDelta = 0;
            }   

            //Flytter dragJointets position.
            dragJoint.transform.position = planePosition;

            //Hvis der er noget at tracke i forhold til bevægelsen på joint og RB'et, synkroniseres transform components for RB'et i forhold til joint objektet. 
            if (Time.timeScale == 0)
            {
                // While time is frozen the joint applies no force, so the body is moved directly,
                // keeping the grab anchor under the joint. SyncTransforms lets raycasts see the
                // new pose at once.
                draggedRB.transform.position = planePosition - draggedRB.transform.rotation
                                             * dragJoint.connectedAnchor;

                Physics.SyncTransforms();
            }
            // opdaterer lastJointPosition til positionen af drag joint nuværende position.
            lastJointPosition = planePosition;
        }
    }

    private void ClearDragJoint()
    {
        // slipper draggedRB og kobler dragJointet til at være et selvstående objekt igen.
        if (dragJoint != null)
        {
            dragJoint.connectedBody = null;
            dragJoint.gameObject.SetActive(false);
        }
    }

    private void SaveDraggedRBParameters()
    {
        // Fastsætter de bevægelsesmæssige parametre for det aktuelle RB der bliver draggad, ved at gemme position og rotation for dette i en frame.
        if (draggedRB != null)
        {
            lastRBPosition = draggedRB.transform.position;
            lastRBRotation = draggedRB.transform.rotation;
        }
    }

    /// <summary>
    /// A zero interval returns zero velocity instead of dividing by zero.
    /// </summary>
    private Vector3 CalculateRBVelocity(Vector3 firstPosition, Vector3 secondPosition, float interval)
    {
        //Metode til at beregne hastigheden af et RB der flytter sig.
        Vector3 calculatedVelocity = Vector3.zero;
        if (interval != 0)
        {
            calculatedVelocity = (secondPosition - firstPosition) / interval;
        }
        return calculatedVelocity;
    }

    private Vector3 CalculateRBAngularVelocity(Quaternion firstRotation, Quaternion secondRotation, float interval)
    {
        //Metode til at beregne angularVelocity for et RB der roterer.
        Vector3 calculatedAngularVelocity = Vector3.zero;

        if (interval != 0)
        {
            //Rumetals fart i grader per sekund.
            float angleInDegrees;

            //3D vektoren der repræsenterer den momentane rotationsakse.
            Vector3 rotationAxis;

            //Beregner den relative rotation ud fra det der er effektuerede rotationer fra første frame til den anden frame.
            Quaternion relativeRotation = secondRotation * Quaternion.Inverse(firstRotation);

            //Få angleInDegrees og RotationAxis fra quaternionen der er relativ rotation imellem de to frames.
            relativeRotation.ToAngleAxis(out angleInDegrees, out rotationAxis);
            // ToAngleAxis gives 0 to 360 degrees; above 180 the shorter way round is the other way.
            if (angleInDegrees > 180.0f)
            {
                angleInDegrees -= 360.0f;
            }

            //Omregner til grader til rad/sek.
            angleInDegrees *= Mathf.Deg2Rad;

            //Findere den angularVelocity udfra tidskoeffisient, omskålet til Rad*rotationis-koeffisient, unitære vektor der indentificerer den vinkelrette orientation.
            calculatedAngularVelocity = 1f / Time.deltaTime * angleInDegrees * rotationAxis;
        }

        return calculatedAngularVelocity;
    }

    public void ToggleIsEnabled(bool enable)
    {
        // Gør at dragging ikke er interagerbart hvis det ikke bruges.
        isEnabled = enable;
        // Disabling also drops any pending clicks and scroll and releases the body, so nothing
        // stays attached.
        if (enable == false)
        {
            wasMouse1Pressed = false;
            wasMouse1Released = false;
            mouseScrollDelta = 0;
            DetachDragJoint();
        }
    }
}
