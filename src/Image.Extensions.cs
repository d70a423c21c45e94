using UnityEngine;
using UnityEngine.UI;

public static class ImageExtension 
{
    public static void MakeUniqueMaterial(this Image img)
    {
        // Gives this image its own copy so property changes do not spread to every image sharing
        // the material.
        img.material = Object.Instantiate(img.material);
    }

    public static void SetBlackAndWhite(this Image img, float val, float darken = 0f)
    {
        // Instantiated materials are named with a "(Clone)" suffix, so the copy made here is
        // renamed to keep this check true on later calls.
        if (img.material == null || !img.material.name.Equals("UIGreyable"))
        {
            img.material = Object.Instantiate(Resources.Load("Images/FX/Materials/UIGreyable")) as Material;
            img.material.name = "UIGreyable";
        }

        img.material.SetFloat("isGrey", val);
        img.material.SetFloat("darken", darken);
    }
}
