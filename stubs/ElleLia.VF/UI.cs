// Replacement of the game's HUD (ElleLia.VF.UI.Presentation): a panel controller whose fades run on the frame clock and leave a readable alpha.
using System;
using System.Collections;
using ElleLia.Core.UI.Logic;
using UnityEngine;

namespace ElleLia.VF.UI.Presentation
{
    public class HUDPanelController : PanelController
    {
        /// <summary>Fade alpha of the HUD's black overlay: 0 clear, 1 black.</summary>
        public float FadeAlpha { get; private set; }
        public bool IsFadedOut => FadeAlpha >= 1f;

        public HUDPanelController(ref PanelControllerBaseData p_baseData) : base(ref p_baseData) { }

        /// <summary>Fades to black over the duration on the frame clock, then calls back.</summary>
        public void FadeOut(float p_duration, Action p_onComplete) => PlayerLoop.StartCoroutine(Fade(1f, p_duration, p_onComplete));

        public IEnumerator FadeOutRoutine(float p_duration) => Fade(1f, p_duration, null);

        public IEnumerator FadeInRoutine(float p_duration) => Fade(0f, p_duration, null);

        private IEnumerator Fade(float p_target, float p_duration, Action p_onComplete)
        {
            var start = FadeAlpha;
            var elapsed = 0f;
            while (elapsed < p_duration)
            {
                FadeAlpha = Mathf.Lerp(start, p_target, elapsed / p_duration);
                yield return null;
                elapsed += Time.deltaTime;
            }
            FadeAlpha = p_target;
            p_onComplete?.Invoke();
        }
    }
}
