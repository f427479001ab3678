/*
 * Reveals a TextMeshPro text gradually by raising maxVisibleCharacters in batches, with a pause
 * after each batch. An optional callback runs when the count reaches the text length. Starting
 * again stops the running reveal, while skipping only jumps the count to the end.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Effects
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextTypeWriterEffect : MonoBehaviour
    {
        [SerializeField] private float _pauseBetweenCharacters;
        [SerializeField] private int _numberCharactersPerBatch;

        private TextMeshProUGUI _textField;
        private int _numberCharacters;
        private Action _onEffectOverCallback;
        private Coroutine _typingCoroutine;

        private void Awake()
        {
            _textField = GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// With resetNumberVisibleCharacters set to false, the reveal continues from the current
        /// visible count instead of starting from zero.
        /// </summary>
        public void StartEffect(bool resetNumberVisibleCharacters = true, Action onEffectOverCallback = null)
        {
            _onEffectOverCallback = onEffectOverCallback;
            if(resetNumberVisibleCharacters)
                _textField.maxVisibleCharacters = 0;
            // The target is fixed when the effect starts, so text changed later does not move the
            // end point.
            _numberCharacters = _textField.text.Length;
            if (_typingCoroutine != null)
                StopCoroutine(_typingCoroutine);
            _typingCoroutine = StartCoroutine(UpdateTypingEffect());
        }

        public void SkipEffect()
        {
            // The loop sees the full count once its current wait ends, and then runs the callback.
            _textField.maxVisibleCharacters = _numberCharacters;
        }

        private IEnumerator UpdateTypingEffect()
        {
            while (_textField.maxVisibleCharacters < _numberCharacters)
            {
                // Can go past _numberCharacters by up to one batch. The loop condition ends on any
                // value at or above it.
                _textField.maxVisibleCharacters += _numberCharactersPerBatch;
                yield return new WaitForSeconds(_pauseBetweenCharacters);
            }

            _onEffectOverCallback?.Invoke();
        }
    }
}
