/*
 * Test driver that creates one coin effect under this object and, every 5 seconds, scatters ten
 * coins whose callbacks only log. With the default timings one batch takes 10 × 0.2 + 3 = 5 s, the
 * same as the loop period.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CoinEffectTest : MonoBehaviour
{
    public CoinCollectEffectController coinsPrefab;
    public RectTransform source;
    public RectTransform dist;

    IEnumerator Start()
    {

        var coins = Instantiate(coinsPrefab, transform, false);
        while (true)
        {
            coins.Init(source, dist, Enumerable.Range(0, 10).Select(_ =>
            {
                var t = new CoinItem();
                t.onCollectCallback = () => Debug.Log("collected");
                return t;
            }).ToList());
            yield return new WaitForSeconds(5);
        }
        
	}
}
