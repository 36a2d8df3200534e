using UnityEngine;

/// <summary>
/// Has no behaviour; Start is empty.
/// </summary>
public class AdjustCameraToScreen : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }


}
