/*
 * Throws a batch of coins from a source point to a destination point. Init stores both world
 * positions, creates the two blink particle systems on the first call, and starts one Scatter
 * coroutine per call. Scatter throws one coin per item, with a pause between coins. Each coin
 * flies a random parabola for flightTime, waits, and is tweened to the destination. There it plays
 * the destination blink, fades out and invokes its item's callback. The scatters count tracks
 * running batches, so Init can be called again while earlier coins are still flying.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CoinCollectEffectController : MonoBehaviour
{
    public GameObject coinPrefab;
    public GameObject tailPrefab;
    public GameObject sourceBlinkPrefab;
    public GameObject destBlinkPrefab;
    private ParticleSystem sourceBlink;
    private ParticleSystem destBlink;
    private Transform tr;
    private Vector3 sourcePos;
    private Vector3 destPos;
    private int scatters;
    public float coinQueueWaitTime = 0.2f;
    public float flightDuration = 0.6f;
    public float dropWaitDuration = 0.2f;
    public float goToDestDuration = 0.6f;
    public float coinStartSpeed = 6f;
    public Vector2 coinGravity = new Vector2(1,6);
    public float flightTime = 0.6f;
    public float sourceJitter = 0.4f;

    public ZergRush.EventStream finished = new ZergRush.EventStream();

    public void Init(RectTransform sourceTransform, RectTransform destTransform, List<CoinItem> coinsToScatter)
    {
        tr = transform;
        sourcePos = sourceTransform.position;
        destPos = destTransform.position;
        // Both particle systems are created together, so checking one of them is enough to know
        // both exist.
        if (sourceBlink == null)
        {
            destBlink = Instantiate(destBlinkPrefab, tr, false).GetComponent<ParticleSystem>();
            sourceBlink = Instantiate(sourceBlinkPrefab, tr, false).GetComponent<ParticleSystem>();
        }
        // Repositioned on every Init, because each call may pass different source and destination
        // transforms.
        destBlink.transform.position = destPos;
        sourceBlink.transform.position = sourcePos;
        // Counted before the coroutine starts; Scatter decrements it when it ends.
        scatters++;
        StartCoroutine(Scatter(coinsToScatter));
    }

    IEnumerator Scatter(List<CoinItem> coins)
    {
        foreach (var coinItem in coins)
        {
            Throw(coinItem);
            yield return new WaitForSeconds(coinQueueWaitTime);
        }

        // With the default values a coin's path takes 0.6 + 0.2 + 0.6 = 1.4 s. The last coin is
        // followed by 0.2 + 3 s of waiting, so its callback has fired before the count drops.
        yield return new WaitForSeconds(3);
        // Only this component is destroyed, not its GameObject, and only once no later Init's
        // scatter still runs; coins are its children and stay until their own delayed Destroy.
        if (--scatters == 0)
            Destroy(this);
    }


    private void Throw(CoinItem coinItem)
    {
        var coin = Instantiate(coinPrefab, tr, false);
        Instantiate(tailPrefab, coin.transform, false);

        // Applying one random scalar to (1,1,1) shifts x, y and z by the same amount, along the
        // diagonal. With sourceJitter 0.4 the shift lies between -0.2 and 0.2.
        var jitter = new Vector3(1, 1, 1);

        var pos = sourcePos;
        pos += jitter * sourceJitter * (Random.value - 0.5f);
        coin.transform.position = pos;

        var toMove = coin.transform;
        var seq = DOTween.Sequence();
        // The source blink restarts at the jittered start, not at sourcePos.
        SourceBlink(pos);
        // The parabola coroutine moves the coin for flightTime while the sequence idles for the
        // same time, so the two don't write the position together.
        StartCoroutine(ParabolaMovement(coin.transform, pos, flightTime));
        seq.AppendInterval(flightTime);
        seq.AppendInterval(dropWaitDuration);
        // X and Y are joined and run together over goToDestDuration from wherever the flight left
        // the coin. Only Y gets OutCubic, so the path bends.
        seq.Append(toMove.DOMoveX(destPos.x, goToDestDuration));
        seq.Join(toMove.DOMoveY(destPos.y, goToDestDuration).SetEase(Ease.OutCubic));
        // Runs after the whole sequence, about flightTime + dropWaitDuration + goToDestDuration
        // after the throw.
        seq.AppendCallback(() =>
        {
            DestBlink();
            coin.GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 0.4f);
            coinItem.onCollectCallback();
            // The one-second delay outlasts the 0.4 s fade started above.
            Destroy(coin.gameObject, 1);
        });

    }


    /// <summary>
    /// The start position arrives as a Vector2, so the coin's z is set to 0 for the whole flight.
    /// </summary>
    IEnumerator ParabolaMovement(Transform target, Vector2 start, float timeLimit)
    {
        // Picks left or right at random, and the horizontal acceleration below is mirrored the
        // same way.
        var sign = Random.Range(0, 2) != 0 ? 1 : -1;
        // The launch angle is in radians, between about 23 and 69 degrees above horizontal.
        var angle = Random.Range(0.4f, 1.2f);
        // Random.value + 0.5 lies in 0.5..1.5, so with coinStartSpeed 6 the launch speed is 3 to
        // 9.
        var speedMod = (Random.value + 0.5f) * coinStartSpeed;
        var speed = new Vector2(Mathf.Cos(angle) * speedMod * sign, Mathf.Sin(angle) * speedMod);
        var acc = coinGravity;
        acc.x *= sign;
        var pos = start;
        var tAccum = 0f;
        while (tAccum < timeLimit)
        {
            var delta = Time.deltaTime;
            // Euler step: position advances with the old speed, then acceleration updates it.
            pos += speed * delta;
            target.position = pos;
            speed += acc * delta;
            tAccum += delta;
            // In the last 0.4 s the speed shrinks by 2% per frame. With flightTime 0.6 this starts
            // after 0.2 s, and the slowdown depends on frame rate.
            speed *= (timeLimit - tAccum) < 0.4f ? 0.98f : 1f;
            yield return null;
        }
    }

    void DestBlink()
    {
        if (destBlink != null)
            destBlink.Play();
    }

    void SourceBlink(Vector3 pos)
    {
        sourceBlink.transform.position = pos;
        // Stopping first makes Play restart the burst even if the previous one is still running.
        sourceBlink.Stop();
        sourceBlink.Play();
    }
}
