/*
 * Intro start marker with a hold time and optional move and zoom times.
 */
using UnityEngine;

public class CameraStart : LittleMissBehaviour 
{
    public float holdTime = 1.0f;
    public float transitionTimeOverride = -1.0f;
    public float zoomTimeOverride = -1.0f;
}
