// Stands in for iTween, the tweening asset: ScaleFrom, ScaleTo, MoveTo, PunchPosition, ShakePosition
// and ShakeScale with (target, amount, time), as the game calls them. Each call adds an iTween
// component to the target that moves the value every frame by Time.deltaTime over the time given
// and then lands on the end value; a punch or a shake ends where it started. A new tween of the
// same value (scale or position) on the same object stops the one running.
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	enum KIND { SCALE_TO, MOVE_TO, PUNCH_POSITION, SHAKE_POSITION, SHAKE_SCALE }

	static List<iTween> running = new List<iTween>();
	const float TWO_PI = (float)(2 * System.Math.PI);

	KIND kind;
	Vector3 from;
	Vector3 to;
	Vector3 amount;
	float time;
	float elapsed;
	bool done;

	/// <summary>Sets the scale to the one given at once, then grows or shrinks back to the scale it had.</summary>
	public static void ScaleFrom(GameObject target, Vector3 scale, float time)
	{
		StopConflicting(target, true);
		Vector3 end = target.transform.localScale;
		Launch(target, KIND.SCALE_TO, scale, end, Vector3.zero, time);
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		StopConflicting(target, true);
		Launch(target, KIND.SCALE_TO, target.transform.localScale, scale, Vector3.zero, time);
	}

	/// <summary>Moves to a world position.</summary>
	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		StopConflicting(target, false);
		Launch(target, KIND.MOVE_TO, target.transform.position, position, Vector3.zero, time);
	}

	/// <summary>A decaying swing of the local position by up to amount, back to where it was.</summary>
	public static void PunchPosition(GameObject target, Vector3 amount, float time)
	{
		StopConflicting(target, false);
		Launch(target, KIND.PUNCH_POSITION, target.transform.localPosition, target.transform.localPosition, amount, time);
	}

	/// <summary>Random offsets of the local position within amount, fading out, back to where it was.</summary>
	public static void ShakePosition(GameObject target, Vector3 amount, float time)
	{
		StopConflicting(target, false);
		Launch(target, KIND.SHAKE_POSITION, target.transform.localPosition, target.transform.localPosition, amount, time);
	}

	/// <summary>Random offsets of the scale within amount, fading out, back to the scale it had.</summary>
	public static void ShakeScale(GameObject target, Vector3 amount, float time)
	{
		StopConflicting(target, true);
		Launch(target, KIND.SHAKE_SCALE, target.transform.localScale, target.transform.localScale, amount, time);
	}

	static bool IsScale(KIND kind)
	{
		return kind == KIND.SCALE_TO || kind == KIND.SHAKE_SCALE;
	}

	/// <summary>
	/// Stops the tween of the same value on the target; a punch or shake is put back to its rest
	/// first, so the new tween starts from there.
	/// </summary>
	static void StopConflicting(GameObject target, bool scale)
	{
		for (int i = running.Count - 1; i >= 0; i--)
		{
			iTween other = running[i];
			if (other == null || other.done)
			{
				running.RemoveAt(i);
				continue;
			}
			if (other.gameObject == target && IsScale(other.kind) == scale)
			{
				if (other.kind != KIND.SCALE_TO && other.kind != KIND.MOVE_TO)
					other.Apply(other.to);
				other.Stop();
			}
		}
	}

	static void Launch(GameObject target, KIND kind, Vector3 from, Vector3 to, Vector3 amount, float time)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.from = from;
		tween.to = to;
		tween.amount = amount;
		tween.time = time;
		tween.elapsed = 0;
		running.Add(tween);

		if (kind == KIND.SCALE_TO || kind == KIND.MOVE_TO)
			tween.Apply(from);
		if (time <= 0)
			tween.Finish();
	}

	void Update()
	{
		if (done)
			return;

		elapsed += Time.deltaTime;
		if (elapsed >= time)
		{
			Finish();
			return;
		}

		float t = elapsed / time;
		switch (kind)
		{
		case KIND.SCALE_TO:
		case KIND.MOVE_TO:
			Apply(from + (to - from) * t);
			break;
		case KIND.PUNCH_POSITION:
			Apply(to + amount * Punch(t));
			break;
		case KIND.SHAKE_POSITION:
		case KIND.SHAKE_SCALE:
			float fade = 1 - t;
			Apply(to + new Vector3(amount.x * Random.Range(-1f, 1f), amount.y * Random.Range(-1f, 1f), amount.z * Random.Range(-1f, 1f)) * fade);
			break;
		}
	}

	/// <summary>iTween's punch curve: a sine of period 0.3 under an exponential decay, 0 at both ends.</summary>
	static float Punch(float t)
	{
		return Mathf.Pow(2, -10 * t) * Mathf.Sin(t * TWO_PI / 0.3f);
	}

	void Apply(Vector3 value)
	{
		switch (kind)
		{
		case KIND.SCALE_TO:
		case KIND.SHAKE_SCALE:
			transform.localScale = value;
			break;
		case KIND.MOVE_TO:
			transform.position = value;
			break;
		default:
			transform.localPosition = value;
			break;
		}
	}

	void Finish()
	{
		Apply(to);
		Stop();
	}

	void Stop()
	{
		done = true;
		running.Remove(this);
		Destroy(this);
	}
}
