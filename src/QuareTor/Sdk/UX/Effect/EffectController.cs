using UnityEngine;

namespace QuareTor.Sdk.UX.Effect
{
    /// <summary>
    /// Sits on a spawned effect and destroys its object once its lifetime has passed; a lifetime
    /// of 0 or less keeps it until someone destroys it.
    /// </summary>
    public class EffectController : MonoBehaviour
    {
        public float Lifetime;

        private float _age;

        private void Update()
        {
            if (Lifetime <= 0f)
            {
                return;
            }

            _age += Time.deltaTime;
            if (_age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }
    }
}
