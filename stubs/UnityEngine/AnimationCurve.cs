// Stands in for UnityEngine.AnimationCurve: a curve through keyframes, evaluated as Hermite splines over
// their tangents and held flat before the first and after the last key.
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A plain field here, so changing an element, or the array given to the constructor,
        /// changes the curve, whereas Unity's keys property gets and sets copies.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length
        {
            get { return keys.Length; }
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                var next = keys[i];
                if (time <= next.time)
                {
                    var previous = keys[i - 1];
                    float span = next.time - previous.time;
                    if (span <= 0f)
                    {
                        return next.value;
                    }
                    float t = (time - previous.time) / span;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    return (2f * t3 - 3f * t2 + 1f) * previous.value
                        + (t3 - 2f * t2 + t) * span * previous.outTangent
                        + (-2f * t3 + 3f * t2) * next.value
                        + (t3 - t2) * span * next.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
