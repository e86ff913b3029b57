/*
 * Each frame, while toggled on, sets the skybox rotation to Time.time × RotationPerSecond. Turning
 * it back on therefore jumps to the current angle instead of resuming.
 */
using UnityEngine;

public class SkyboxRotator : MonoBehaviour
{
    public float RotationPerSecond = 1f;

    private bool _rotate;

    protected void Update()
	{
        if (_rotate)  RenderSettings.skybox.SetFloat("_Rotation", Time.time * RotationPerSecond);
	}

    public void ToggleSkyboxRotation()
    {
	    _rotate = !_rotate;
	}
}
