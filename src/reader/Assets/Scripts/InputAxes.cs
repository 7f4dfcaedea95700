/*
 * Holds raw control axis values and derives shaped versions from the quick settings' dead zones
 * and sensitivities. Each setter remembers the value it replaced, and RestoreAxes writes those
 * back for four of the axes, not the throttle slider.
 */
using UnityEngine;
using static Main;

public class InputAxes {
	public Vector2 mouseAxis;

	float _leftRight;
	public float leftRight {
		get { return _leftRight; }
		set {
			if (value != _leftRight) {
				_leftRightOld = _leftRight;
				_leftRight = value;
			}
		}
	}

	float _upDown;
	public float upDown {
		get { return _upDown; }
		set {
			if (value != _upDown) {
				_upDownOld = _upDown;
				_upDown = value;
			}
		}
	}

	float _twist;
	public float twist {
		get { return _twist; }
		set {
			if (value != _twist) {
				_twistOld = _twist;
				_twist = value;
			}
		}
	}

	float _throttleSlider;
	public float throttleSlider {
		get { return _throttleSlider; }
		set {
			if (value != _throttleSlider) {
				_throttleSliderOld = _throttleSlider;
				_throttleSlider = value;
			}
		}
	}

	float _pitch;
	public float pitch {
		get { return _pitch; }
		set {
			if (value != _pitch) {
				_pitchOld = _pitch;
				_pitch = value;
			}
		}
	}

	/// <summary>
	/// Hard dead zone: inside ±axisXdeadZone the output is zero, outside it the raw value passes
	/// through unshifted, e.g. with a zone of 0.1, 0.05 gives 0 and 0.3 gives 0.3 × axisXsens.
	/// </summary>
	public float leftRightP {
		get {
			float p0 = _leftRight;
			if (p0 > -reader.quickSettings.axisXdeadZone && p0 < reader.quickSettings.axisXdeadZone) {
				p0 = 0f;
			}
			return p0 * reader.quickSettings.axisXsens;
		}
	}

	public float twistP {
		get {
			// The magnitude is remapped from deadZone..1 and clamped to 0..1, the sign is put
			// back, then sensitivity scales it.
			float p0 = Mathf.Clamp01(Main.Remap(Mathf.Abs(_twist), reader.quickSettings.axisZdeadZone, 1f, 0f, 1f));
			if (_twist < 0) { p0 *= -1f; }
			return p0 * reader.quickSettings.axisZsens;
		}
	}

	public float throttleSliderP {
		get {
			// Uses a fixed 0.125 dead zone and no sensitivity factor.
			float p0 = Mathf.Clamp01(Main.Remap(Mathf.Abs(_throttleSlider), 0.125f, 1f, 0f, 1f));
			if (_throttleSlider < 0) { p0 *= -1f; }
			return p0;
		}
	}

	public float pitchP {
		get {
			float p0 = Mathf.Clamp01(Main.Remap(Mathf.Abs(_pitch), reader.quickSettings.axisYdeadZone, 1f, 0f, 1f));
			if (_pitch < 0) { p0 *= -1f; }
			return p0 * reader.quickSettings.axisYsens;
		}
	}

	float _leftRightOld;
	float _upDownOld;
	float _twistOld;
	float _pitchOld;
	float _throttleSliderOld;

	public float twistRaw {
		get {
			float p0 = Mathf.Clamp01(Main.Remap(Mathf.Abs(_twist), reader.quickSettings.axisZdeadZone, 1f, 0f, 1f));
			if (_twist < 0) { p0 *= -1f; }
			// Only the sign of the sensitivity is used, so an inverted axis stays inverted at unit
			// scale.
			if (reader.quickSettings.axisZsens < 0) { p0 *= -1f; }
			return p0;
		}
	}

	public float pitchRaw {
		get {
			float p0 = Mathf.Clamp01(Main.Remap(Mathf.Abs(_pitch), reader.quickSettings.axisYdeadZone, 1f, 0f, 1f));
			if (_pitch < 0) { p0 *= -1f; }
			if (reader.quickSettings.axisYsens < 0) { p0 *= -1f; }
			return p0;
		}
	}

	public void RestoreAxes() {
		_leftRight = _leftRightOld;
		_upDown = _upDownOld;
		_twist = _twistOld;
		_pitch = _pitchOld;
	}
}
