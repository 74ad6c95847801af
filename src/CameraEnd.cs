/*
 * Outro target marker; negative times fall back to computed ones.
 */
using UnityEngine;

public class CameraEnd : LittleMissBehaviour 
{
    public float transitionTimeOverride = -1.0f;
    public float zoomTimeOverride = -1.0f;
}
