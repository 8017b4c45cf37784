/*
 * Gives a UI button a press-and-release feel: on pointer down it sinks the RectTransform 6 units
 * and plays a press sound, and on release it returns to its rest position and plays a release
 * sound. If the pointer is still over the button on release, the Pop coroutine briefly scales it
 * up and back. Enter and exit only track hover; leaving while pressed ends the press without a
 * pop. _startPos is captured at each press, so the button returns to wherever layout last placed
 * it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CollectionQualityOfLife
{
    /// <summary>A sunken rest state, and a squash-and-stretch "pop" when the button is released.</summary>
    public class ButtonFeel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _rt;
        private Vector2 _startPos;
        private bool _pressed;
        private bool _hovered;
        /// <summary>
        /// Handle to the running Pop coroutine, or null; kept so a new press or release can stop an
        /// unfinished pop before starting over.
        /// </summary>
        private Coroutine _pop;

        private void Awake()
        {
            _rt = GetComponent<RectTransform>();
            if (_rt != null)
            {
                _startPos = _rt.anchoredPosition;
            }
        }

        // Hiding the button (as its own click often does) stops the pop part-way; put the size back.
        private void OnDisable()
        {
            // Only the handle is cleared here. If it stayed set, a later OnPointerDown would pass
            // a stale handle to StopCoroutine.
            _pop = null;
            if (_rt != null)
            {
                _rt.localScale = Vector3.one;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            if (_pressed)
            {
                // Clearing _pressed here makes the following OnPointerUp return early. Because
                // _hovered is already false, a drag-off never pops.
                _pressed = false;
                Restore();
                PlayRelease();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_rt == null)
            {
                _rt = GetComponent<RectTransform>();
            }
            if (_rt == null)
            {
                return;
            }

            // A fresh press stops any pop still running and resets the scale, so the sink always
            // starts from normal size.
            if (_pop != null)
            {
                StopCoroutine(_pop);
                _pop = null;
            }
            _rt.localScale = Vector3.one;

            _startPos = _rt.anchoredPosition;
            _pressed = true;
            // Moves the button 6 units down from the position captured on the line above. Restore
            // undoes it.
            _rt.anchoredPosition = _startPos - Vector2.up * 6f;

            // Any exception from the sound controller is swallowed, so the visual press still
            // happens without sound.
            try
            {
                if (PersistentSound.SingletonSoundController != null)
                {
                    PersistentSound.SingletonSoundController.ButtonPress();
                }
            }
            catch { }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_pressed)
            {
                return;
            }
            _pressed = false;
            Restore();
            PlayRelease();

            // Only a release over the button pops; the previous pop, if any, is stopped so two
            // coroutines never write the scale at once.
            if (_hovered && _rt != null)
            {
                if (_pop != null)
                {
                    StopCoroutine(_pop);
                }
                _pop = StartCoroutine(Pop());
            }
        }

        private void Restore()
        {
            if (_rt != null)
            {
                _rt.anchoredPosition = _startPos;
            }
        }

        private static void PlayRelease()
        {
            try
            {
                if (PersistentSound.SingletonSoundController != null)
                {
                    PersistentSound.SingletonSoundController.ButtonRelease();
                }
            }
            catch { }
        }

        private IEnumerator Pop()
        {
            float duration = 0.22f;
            float t = 0f;
            while (t < duration)
            {
                // Unscaled time keeps the pop running while the game is paused with timeScale 0.
                t += Time.unscaledDeltaTime;
                float n = Mathf.Clamp01(t / duration);
                // The scale starts at 1 when n is 0 and peaks near n ≈ 0.37 at about 1.14. At n =
                // 1, sin(1.35π) ≈ -0.89 damped by 0.45 gives about 0.93, a small undershoot. The
                // lines after the loop then snap it to exactly 1.
                float s = 1f + 0.18f * Mathf.Sin(n * Mathf.PI * 1.35f) * (1f - n * 0.55f);

                if (_rt == null)
                {
                    yield break;
                }
                _rt.localScale = new Vector3(s, s, 1f);
                yield return null;
            }

            if (_rt != null)
            {
                _rt.localScale = Vector3.one;
            }
            _pop = null;
        }
    }
}
