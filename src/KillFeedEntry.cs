/*
 * Displays one kill-feed message that stays fully visible for the first half of its lifetime, then
 * fades out and destroys its GameObject.
 */
using TMPro;
using UnityEngine;

public class KillFeedEntry : MonoBehaviour
{
    public TMP_Text Text;
    public float Lifetime = 5;

    private float _remainingLifetime;
    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Initialize(string message)
    {
        Text.text = message;
        // If Initialize is never called, the timer starts at zero and the entry is destroyed on
        // its first Update.
        _remainingLifetime = Lifetime;

        if (_canvasGroup)
        {
            _canvasGroup.alpha = 1;
        }
    }

    private void Update()
    {
        _remainingLifetime -= Time.deltaTime;

        if (_remainingLifetime <= 0)
        {
            Destroy(gameObject);
            return;
        }

        if (_canvasGroup)
        {
            var startFadeoutAfter = Lifetime * 0.5f;

            if (_remainingLifetime < startFadeoutAfter)
            {
                // Alpha falls linearly over the second half. With Lifetime 5, fading starts at 2.5
                // seconds remaining, and at 1.25 seconds remaining the alpha is 0.5.
                _canvasGroup.alpha = _remainingLifetime / startFadeoutAfter;
            }
        }
    }
}
