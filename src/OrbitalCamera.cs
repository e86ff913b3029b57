/*
 * Singleton helper for the ExampleCharacterCamera on the same object. While orbital mode is on,
 * each LateUpdate reads the mouse axes and scroll wheel and passes them to that camera. SetOrbital
 * switches the mode and, when turning it on, sets the transform the camera follows.
 */
using UnityEngine;
using KinematicCharacterController.Examples;

public class OrbitalCamera : MonoBehaviour
{
    public static OrbitalCamera Instance;

    public bool NeedOrbital { get; private set; }

    private const string MouseXInput = "Mouse X";
    private const string MouseYInput = "Mouse Y";
    private const string MouseScrollInput = "Mouse ScrollWheel";

    [SerializeField]
    private string MouseXInputMobile;
    [SerializeField]
    private string MouseYInputMobile;
    [SerializeField]
    private string ScrollMobilePlus;
    [SerializeField]
    private string ScrollMobileMinus;
    private Vector3 m_vectorLook;

    private ExampleCharacterCamera _characterCamera;

    public void Awake()
    {
        // If several instances exist, the one that ran Awake last is the one stored here.
        Instance = this;

        _characterCamera = GetComponent<ExampleCharacterCamera>();
        _characterCamera.IgnoredColliders.Clear();
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so camera input is applied after other
    /// objects have moved.
    /// </summary>
    private void LateUpdate()
    {
        if (NeedOrbital)
        {
            HandleCameraInput();
        }
    }

    private void HandleCameraInput()
    {
        float mouseLookAxisUp = Input.GetAxisRaw(MouseYInput);
        float mouseLookAxisRight = Input.GetAxisRaw(MouseXInput);
        Vector3 lookInputVector = new Vector3(mouseLookAxisRight, mouseLookAxisUp, 0f);

        // Calculate the mouse scroll delta
        float scrollDelta = -Input.GetAxis(MouseScrollInput);

        m_vectorLook = lookInputVector;

        // Update camera rotation and zoom based on mouse input
        _characterCamera.UpdateWithInput(Time.deltaTime, scrollDelta, lookInputVector);
    }

    /// <summary>
    /// When value is false, followTransform is ignored and the camera keeps its previous follow
    /// target.
    /// </summary>
    public void SetOrbital(bool value, Transform followTransform)
    {
        NeedOrbital = value;

        if (value)
        {
            _characterCamera.SetFollowTransform(followTransform);
        }
    }
}
