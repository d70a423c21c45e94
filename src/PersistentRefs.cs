/*
 * Holds scene-wide asset references through a static instance set in Awake, and switches a
 * hierarchy between gray-scale and normal materials.
 */
using UnityEngine;
using UnityEngine.UI;


public class PersistentRefs : MonoBehaviour
{
	public static PersistentRefs instance;

	[Header("Materials")]
	public Material				grayScaleMat;
	public Material defaultSpriteMat;
    
	[Header("UsefulCurves")]
	public AnimationCurveAsset	popupOpen;

	[Header("Sounds")]
	public AudioClip[]          openCardSoundByRarity;
	
	void Awake()
	{
		instance = this;
	}
	
	public static void GrayOutImagesAndSprites(GameObject gameObject, bool grayOut)
	{
		SpriteRenderer[] allSprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer sprite in allSprites)
		{
			// Sprites go back to defaultSpriteMat, while Images get null so that Unity UI falls
			// back to its default material; inactive children are included.
			sprite.material = grayOut ? instance.grayScaleMat : instance.defaultSpriteMat;
		}
		
		Image[] allImages = gameObject.GetComponentsInChildren<Image>(true);
		foreach (Image image in allImages)
		{
			image.material = grayOut ? instance.grayScaleMat : null;
		}
	}
}
