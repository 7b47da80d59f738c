// Stand-in for the blood-effect asset pack (BFX): the settings component on its blood prefabs.
using UnityEngine;

public class BFX_BloodSettings : MonoBehaviour
{
    public float GroundHeight;
}
