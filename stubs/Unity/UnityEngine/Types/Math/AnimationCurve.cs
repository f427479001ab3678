// Stands in for Unity's AnimationCurve and Keyframe: a curve through keyframes, evaluated with cubic
// Hermite interpolation from the key tangents and held at the end values outside the keys.
using System;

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

  [Serializable]
  public class AnimationCurve
  {
    private Keyframe[] _keys;

    public AnimationCurve(params Keyframe[] keys)
    {
      _keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
      Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
    }

    public AnimationCurve() : this(new Keyframe[0])
    {
    }

    /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
      if (timeStart == timeEnd)
      {
        return new AnimationCurve(new Keyframe(timeStart, valueStart));
      }
      float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
    }

    /// <summary>An S-curve from (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.</summary>
    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
      if (timeStart == timeEnd)
      {
        return new AnimationCurve(new Keyframe(timeStart, valueStart));
      }
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
    }

    /// <summary>The curve's value at time; 0 for a curve without keys.</summary>
    public float Evaluate(float time)
    {
      if (_keys.Length == 0)
      {
        return 0f;
      }
      if (time <= _keys[0].time)
      {
        return _keys[0].value;
      }
      Keyframe last = _keys[_keys.Length - 1];
      if (time >= last.time)
      {
        return last.value;
      }
      int i = 1;
      while (_keys[i].time < time)
      {
        i++;
      }
      Keyframe k0 = _keys[i - 1];
      Keyframe k1 = _keys[i];
      float dt = k1.time - k0.time;
      if (dt <= 0f)
      {
        return k1.value;
      }
      if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
      {
        return k0.value;
      }
      float s = (time - k0.time) / dt;
      float s2 = s * s;
      float s3 = s2 * s;
      float h00 = 2f * s3 - 3f * s2 + 1f;
      float h10 = s3 - 2f * s2 + s;
      float h01 = -2f * s3 + 3f * s2;
      float h11 = s3 - s2;
      return h00 * k0.value + h10 * k0.outTangent * dt + h01 * k1.value + h11 * k1.inTangent * dt;
    }
  }
}
