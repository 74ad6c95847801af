/*
 * Start marker chosen instead of plain ones once the game is finished.
 */
using UnityEngine;

public class CameraStart_GameFinished : CameraStart
{
	
}
