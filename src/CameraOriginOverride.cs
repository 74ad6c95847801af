/*
 * Marker whose position replaces the camera origin, optionally on phones only.
 */
using UnityEngine;

public class CameraOriginOverride : LittleMissBehaviour
{
    public bool iPhoneOnly;
}
