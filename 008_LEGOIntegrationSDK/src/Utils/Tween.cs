/*
 * Moves a UI object between two points and fades a TextMeshPro colour over time with a coroutine.
 * Callers first choose what to animate with SetPositionTween and/or SetTextColorTween, then call
 * StartTween with a duration and an optional callback. Each step advances progress by a fixed
 * interval rather than by measured time. The last step goes through StopTween, which snaps to the
 * targets, clears the chosen channels and raises the callback once; calling StopTween early does
 * the same, so an interrupted tween still ends at its target.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace LEGO.IntegrationSDK.Utils
{
    public class Tween : MonoBehaviour
    {
        /// <summary>
        /// Serves both as the wait between steps and as the progress added per step, so progress is
        /// counted in steps. With timeToComplete 0.3, about ten steps run.
        /// </summary>
        private const float COROUTINE_INTERVAL = 0.03f;

        private float _totalDuration;
        private float _currentDuration;

        private Vector2 _startPosition;
        private Vector2 _targetPosition;

        private TextMeshProUGUI _textToTween;

        private Color _textStartColor;
        private Color _textTargetColor;

        private RectTransform _rectTransform;

        private Coroutine _tweenRoutine;

        private bool _tweenPosition;
        private bool _tweenColor;

        private bool _useLocalPosition;
        
        private System.Action _onComplete;

        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }

                return _rectTransform;
            }
        }

        public TextMeshProUGUI Text
        {
            get
            {
                if (_textToTween == null)
                {
                    _textToTween = GetComponent<TextMeshProUGUI>();
                }

                return _textToTween;
            }
        }
        
        public void StartTween(float timeToComplete, System.Action onComplete = null)
        {
            //This is could prevent null exception if a tween is called while 
            //the object is reactivated
            if (!gameObject.activeInHierarchy)
            {
                // Returns without starting and without calling onComplete, since Unity cannot
                // start a coroutine on an inactive object.
                return;
            }
            
            if (_tweenRoutine != null)
            {
                // A running tween is finished first. That snaps it to its target and raises its
                // own callback before the new one is stored.
                StopTween();
            }

            _onComplete = onComplete;

            _currentDuration = 0f;
            _totalDuration = timeToComplete;
            _tweenRoutine = StartCoroutine(TweenRoutine());
        }

        public void SetPositionTween(Vector2 start, Vector2 target, bool useLocalPosition = false)
        {
            // A running tween is finished at its own target before its values are replaced.
            StopTween();
            _useLocalPosition = useLocalPosition;
            _tweenPosition = true;
            _startPosition = start;
            _targetPosition = target;
        }

        public void SetTextColorTween(Color startColor, Color targetColor)
        {
            // Equal colours change nothing: a running tween is left alone and the colour channel
            // is not enabled.
            if (startColor == targetColor)
            {
                return;
            }

            StopTween();
            _tweenColor = true;

            _textStartColor = startColor;
            _textTargetColor = targetColor;
        }

        public void StopTween()
        {
            // Without a running coroutine nothing happens, so set-up values and the callback wait
            // for StartTween.
            if (_tweenRoutine == null)
            {
                return;
            }

            StopCoroutine(_tweenRoutine);
            _tweenRoutine = null;
            
            if (_tweenPosition)
            {
                if (_useLocalPosition)
                {
                    transform.localPosition = _targetPosition;  
                }
                else
                {
                    // Assigning a Vector2 to position sets z to 0.
                    transform.position = _targetPosition;    
                }
                
                // The channels are cleared, so the next tween needs its Set calls again.
                _tweenPosition = false;
                _useLocalPosition = false;
            }

            if (_tweenColor)
            {
                Text.color = _textTargetColor;
                _tweenColor = false;
            }

            if (_onComplete != null)
            {
                // Cleared before invoking, so a callback that starts a new tween with its own
                // callback does not have that callback wiped afterwards.
                var onComplete = _onComplete;
                _onComplete = null;
                onComplete();
            }
        }

        private IEnumerator TweenRoutine()
        {
            var tweenProgress = 0f;
            
            var lastPosition = Vector2.zero;

            // The first pass applies progress 0, the start values. With timeToComplete 0 the
            // division gives infinity, so StopTween finishes right after that pass.
            _currentDuration = 0f;
            while (tweenProgress < 1f)
            {
                if (_tweenPosition)
                {
                    lastPosition = Vector2.Lerp(_startPosition, _targetPosition, tweenProgress);
                    if (_useLocalPosition)
                    {
                        transform.localPosition = lastPosition;  
                    }
                    else
                    {
                        transform.position = lastPosition;    
                    }
                 
                }

                if (_tweenColor)
                {
                    Text.color = Color.Lerp(_textStartColor, _textTargetColor, tweenProgress);
                }

                _currentDuration += COROUTINE_INTERVAL;
                tweenProgress = _currentDuration / _totalDuration;
                
                //ensure to set the end position
                if (tweenProgress >= 1f)
                {
                    // The last lerp used progress below 1, so StopTween sets the exact targets; it
                    // also stops this coroutine.
                    StopTween();
                }
                else
                {
                    yield return new WaitForSeconds(COROUTINE_INTERVAL);
                }
            }
        }
    }
}
