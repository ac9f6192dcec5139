using UnityEngine;

/// <summary>
/// Fades the attached light by LightMult intensity per second, e.g. 2 per second at the default.
/// </summary>
public class FlashLight : MonoBehaviour
{
	public float LightMult = 2.0f;
	// Update is called once per frame
	void Update () {
        // Without a Light component the script does nothing.
        if (!GetComponent<Light>())
            return;

        GetComponent<Light>().intensity -= (LightMult * Time.deltaTime);
            
	}
}
