/*
 * Adds itself to the camera controller's focus list on Start and, while active, eases focusRatio
 * toward 1 each frame. TurnOn and TurnOff set the active flag.
 */
using UnityEngine;

public class CameraFocusPoint : LittleMissBehaviour
{
    [HideInInspector]
    public float focusRatio;
    public bool isActive = true;

    // Use this for initialization
    void Start()
    {
        LevelState.Instance.camController.cameraFocusPoints.Add(this);
    }

    [Signal]
    void TurnOn()
    {
        isActive = true;
    }

    [Signal]
    void TurnOff()
    {
        isActive = false;
    }

    // Update is called once per frame
    void Update()
    {
        float vel = 0.0f;
        if (isActive)
        {
            focusRatio = Mathf.SmoothDamp(focusRatio, 1.0f, ref vel, 0.37f);
        }
    }
}
