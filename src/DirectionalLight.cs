using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering;

public class DirectionalLight : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void setRotation(string input)
    {
        string str = ",";
        // Expects "x,y,z" in degrees, with a decimal point whatever the device's locale; with a
        // limit of 3, any further commas stay in the third part, which float.Parse then rejects.
        string[] parts = input.Split(str.ToCharArray(), 3);
        float eulerx = float.Parse(parts[0], CultureInfo.InvariantCulture);
        float eulery = float.Parse(parts[1], CultureInfo.InvariantCulture);
        float eulerz = float.Parse(parts[2], CultureInfo.InvariantCulture);
        gameObject.transform.rotation = Quaternion.Euler(eulerx, eulery, eulerz);
    }
}
