// Stand-in for the Diffusion sharing plug-in: holds the object that receives its events.
using UnityEngine;

public class Diffusion : MonoBehaviour
{
	public GameObject eventReceiver;
}
