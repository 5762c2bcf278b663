/*
 * Shakes this object's local position around the spot it held at Awake, with strength set through
 * SetShakeRatio. While the ratio is nonzero, Update picks a random offset between minShake and
 * maxShake on a timer, scales it by the shake factor and the ratio, and eases toward it each
 * frame. At a ratio of zero Update does nothing, and the position stays where it last was.
 */
using UnityEngine;

public class CarCameraShake : MonoBehaviour
{
    [SerializeField]
    private float _delay;
    [SerializeField]
    private float _shake_factor;
    private float _shake_ratio;

    public Vector3 minShake;
    public Vector3 maxShake;

    private Vector3 startPosition;

    private Vector3 target;

    float targetTimer;

    void Awake()
    {
        startPosition = transform.localPosition;
        _shake_ratio = 0f;
    }

    void Update()
    {
        if (_shake_ratio != 0)
        {
            targetTimer -= Time.deltaTime;
            if (targetTimer < 0)
            {
                target = startPosition + _shake_factor * _shake_ratio * new Vector3(
                                                                    Mathf.Lerp(minShake.x, maxShake.x, Random.value),
                                                                    Mathf.Lerp(minShake.y, maxShake.y, Random.value),
                                                                    Mathf.Lerp(minShake.z, maxShake.z, Random.value)
                                                                    );
                // With _delay at 2 the timer resets to 0.05 seconds, so a new target is picked
                // twenty times a second.
                targetTimer = .1f / _delay;
            }

            // Moves 10 × deltaTime of the remaining distance each frame, which is about one sixth
            // at 60 fps.
            transform.localPosition = Vector3.Lerp(transform.localPosition, target, 10 * Time.deltaTime);
        }
    }

    public void SetShakeRatio(float shake_ratio)
    {
        // Values outside 0 to 1 are clamped, so a ratio of 3 gives the same shake as 1.
        _shake_ratio = Mathf.Clamp(shake_ratio, 0f, 1f);
    }
}
