/*
 * Stacks three tinted sprites into one strip and, when the visible line count changes, fades the
 * strip in, animates the mid sprite's vertical scale, then fades it out. Start caches the
 * renderers, applies the tint, makes the sprites transparent and picks a stacking direction from
 * IsForPlayer. SetVisibleLineCount builds a DOTween sequence whose callbacks raise and clear
 * _needUpdate. While that flag is set, LateUpdate re-stacks mid against bot and top against mid
 * each frame, so the pieces stay joined while the mid sprite scales.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;

namespace Assets.Scripts.Zone
{
    public class ZoneMap : MonoBehaviour
    {
        public bool IsForPlayer;
        public Color TintColor;

        public GameObject TopSprite;
        public GameObject MidSprite;
        public GameObject BotSprite;

        SpriteRenderer _topSpriteRenderer;
        SpriteRenderer _midSpriteRenderer;
        SpriteRenderer _botSpriteRenderer;

        static readonly float kFadeTime = 0.5f;
        static readonly int kAlwaysVisibleLineCount = 6;
        bool _needUpdate;
        /// <summary>
        /// Stacking sign: 1 places mid and top above the bottom sprite, -1 places them below it.
        /// </summary>
        float _k;
        int _visibleLineCount = 7;   // default line count
        Sequence _sequence;

        void Start()
        {
            _topSpriteRenderer = TopSprite.GetComponent<SpriteRenderer>();
            _midSpriteRenderer = MidSprite.GetComponent<SpriteRenderer>();
            _botSpriteRenderer = BotSprite.GetComponent<SpriteRenderer>();

            SetTintColor(TintColor);
            // Must follow SetTintColor, because SetAlpha copies the top renderer's current colour
            // and changes only its alpha.
            SetAlpha(0);

            _k = IsForPlayer ? 1 : -1;
        }

        void LateUpdate()
        {
            if (!_needUpdate)
                return;

            // Puts mid's centre half of bot's height plus half of mid's height away from bot,
            // using renderer bounds so current scale counts; bot 2 high and mid 4 high gives an
            // offset of 3 times _k.
            MidSprite.transform.localPosition = new Vector3(MidSprite.transform.localPosition.x,
                BotSprite.transform.localPosition.y + _k * _botSpriteRenderer.bounds.size.y / 2 + _k * _midSpriteRenderer.bounds.size.y / 2,
                    MidSprite.transform.localPosition.z);

            TopSprite.transform.localPosition = new Vector3(TopSprite.transform.localPosition.x,
                MidSprite.transform.localPosition.y + _k * _midSpriteRenderer.bounds.size.y / 2 + _k * _topSpriteRenderer.bounds.size.y / 2,
                    TopSprite.transform.localPosition.z);
        }

        void SetTintColor(Color color)
        {
            _topSpriteRenderer.color = color;
            _midSpriteRenderer.color = color;
            _botSpriteRenderer.color = color;
        }

        public void SetVisibleLineCount(int count)
        {
            if (count == _visibleLineCount)
                return;

            // Kill stops the old sequence without running its closing callback, and the new
            // sequence sets _needUpdate again in its first callback.
            if (_sequence != null)
                _sequence.Kill();

            _sequence = DOTween.Sequence();

            _sequence.AppendCallback(() =>
            {
                _needUpdate = true;
                Show();
            });

            _sequence.AppendInterval(kFadeTime);

            // Target Y scale is 6 plus count, taking 0.5 s per line of change; going from 7 to 5
            // lines scales to 11 over 1 s.
            _sequence.Append(MidSprite.transform.DOScaleY(kAlwaysVisibleLineCount + count, (_visibleLineCount - count) * kFadeTime));

            _sequence.AppendInterval(kFadeTime);

            _sequence.AppendCallback(() => {
                Hide();
                _needUpdate = false;
                _sequence = null;
            });

            // Stored at once, so a later call measures its duration from this target even while
            // the animation still runs.
            _visibleLineCount = count;
        }

        void Fade(float alpha, float duration)
        {
            _topSpriteRenderer.DOFade(alpha, duration);
            _midSpriteRenderer.DOFade(alpha, duration);
            _botSpriteRenderer.DOFade(alpha, duration);
        }

        void SetAlpha(float alpha)
        {
            // All three renderers get the top renderer's RGB with the new alpha.
            var c = _topSpriteRenderer.color;
            c.a = alpha;

            _topSpriteRenderer.color = c;
            _midSpriteRenderer.color = c;
            _botSpriteRenderer.color = c;
        }

        public void Show()
        {
            Fade(1, kFadeTime);
        }

        public void Hide()
        {
            Fade(0, kFadeTime);
        }

        public void Flash()
        {
            // Fades in at once, and starts the fade out one second later.
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(Show);
            sequence.AppendInterval(1);
            sequence.AppendCallback(Hide);
        }
    }
}
