/*
 * A two-state lever. On and Off change the state, ignore repeated calls, set a new target tilt and
 * fire the matching Signal. Update eases the lever's local z rotation toward that target every
 * frame.
 */
using UnityEngine;

public class Switch : LittleMissBehaviour {
    private const float LEVER_ANGLE = 15;
    private const float SMOOTH_TIME = 0.05f;

    public bool startOn = false;
    public bool onToTheRight = true;
    public Transform lever;

    public Signal onOn;
    public Signal onOff;

    private bool isOn;
    private float targetAngle;

    void Awake()
    {
        isOn = startOn;
        targetAngle = GetAngle();
    }

    void Update()
    {
        float eulVelocity = 0;
        Vector3 temp = lever.localEulerAngles;
        // localEulerAngles reports 0–360, so a -15 target is compared with readings like 345.
        // SmoothDampAngle takes the shorter way round.
        temp.z = Mathf.SmoothDampAngle(temp.z, targetAngle, ref eulVelocity, SMOOTH_TIME);
        lever.localEulerAngles = temp;
    }

    float GetAngle()
    {
        // With onToTheRight and isOn both true the result is -15. Off gives +15, and onToTheRight
        // false mirrors both.
        float dir = onToTheRight ? -1 : 1;
        dir *= isOn ? 1 : -1;
        return dir * LEVER_ANGLE;
    }

    [Signal]
    void On()
    {
        if (isOn) return;
        isOn = true;
        LeanTween.cancel(gameObject);
        targetAngle = GetAngle();
        onOn.Invoke();
    }

    [Signal]
    void Off()
    {
        if (!isOn) return;
        isOn = false;
        LeanTween.cancel(gameObject);
        targetAngle = GetAngle();
        onOff.Invoke();
    }
}
