/*
 * Slides the camera sideways across a background sprite wider than the view, mapping a 0 to 1
 * shift onto the range the image can cover.
 */
using UnityEngine;


public class BgCamera : MonoBehaviour
{
    // For optimization
    private Camera  self;
    private Transform  tr;

    // bg (backgound) SpriteRenderer
    public Transform bgSprite;

    private float xMax;

    private void Awake()
    {
        self = GetComponent<Camera>();
        tr = GetComponent<Transform>();
    }
    /// <summary>
    /// Looking for an image that fits to the screen
    /// </summary>
    private void CalcXMax()
    {
        float xImgWidth = bgSprite.GetComponent<SpriteRenderer>().bounds.size.x;
        float distance = Mathf.Abs(

                transform.position.z-bgSprite.position.z
                );

            // Visible width at the sprite's depth is 2 * distance * tan(half vertical FOV) times
            // the screen aspect; an image 20 wide with a view 12 wide gives xMax = -4.
            float xViewSize = distance * Mathf.Tan(self.fieldOfView/180 *Mathf.PI/2) * 2 * (float)ScreenResolution.width/ScreenResolution.height;

            xMax = -(xImgWidth-xViewSize)/2;
    }


    public void SetHorizontalShift(float shift)
    {
        if(xMax==0)
        {
            CalcXMax();
        }

        shift = Mathf.Clamp(shift, 0f, 1f);
        // Shift 0 gives x = xMax, 0.5 gives 0 and 1 gives -xMax; an xMax of exactly zero is
        // recomputed on every call.
        float x = xMax*(0.5f-shift)*2;

        Utils.SetPositionX(tr, x);

    }

}
