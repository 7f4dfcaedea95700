/*
 * Provides an integer spinner that combines decrease and increase buttons with an editable field.
 * The buttons keep the value between 0 and maxValue, and edits in the field are capped at
 * maxValue. Setting numValue fires the change delegates, while numValueRaw changes the value and
 * its display without notifying anyone.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumericSlider : MonoBehaviour
{
    public delegate void MultiDelegate();
    public NumericSlider.MultiDelegate IncreaseDelegate;

    public NumericSlider.MultiDelegate DecreaseDelegate;

    public NumericSlider.MultiDelegate EitherChangeDelegate;

	/// <summary>
	/// The upper bound is enforced by Increase and by field edits. The numValue setter itself
	/// rejects only negatives.
	/// </summary>
	public int maxValue = 32;

	private int _numValue = 0;

	public int numValue
	{
		get
		{
			return this._numValue;
		}
		set
		{
			// Negative or unchanged values are dropped without firing anything.
			// EitherChangeDelegate runs before the direction-specific delegate, and both run
			// before the field shows the new number.
			if (value != this._numValue && value >= 0)
			{
				int preChangeValue = this._numValue;
				this._numValue = value;
				if (EitherChangeDelegate != null)
				{
					EitherChangeDelegate.Invoke();
				}
				if (IncreaseDelegate != null)
				{
					if (this._numValue > preChangeValue)
					{
						IncreaseDelegate.Invoke();
					}
				}
				if (DecreaseDelegate != null)
				{
					if (this._numValue < preChangeValue)
					{
						DecreaseDelegate.Invoke();
					}
				}
				if (this.valueLabel != null)
				{
					this.valueLabel.text = this._numValue.ToString();
				}
			}
		}
	}

    /// <summary>
    /// Silent setter: fires no delegates and has no negative check.
    /// </summary>
    public int numValueRaw
	{
        get
		{
			return this._numValue;
		}
		set
		{
			if (value != this._numValue)
			{
				this._numValue = value;
				if (this.valueLabel != null)
				{
					this.valueLabel.text = this._numValue.ToString();
				}
			}
		}
	}

	public InputField valueLabel;

	public Button decrease;

	public Button increase;

	private void Start()
	{
		if (this.decrease != null)
		{
			this.decrease.onClick.RemoveAllListeners();
			this.decrease.onClick.AddListener(delegate()
			{
				this.Decrease();
			});
		}
		if (this.increase != null)
		{
			this.increase.onClick.RemoveAllListeners();
			this.increase.onClick.AddListener(delegate()
			{
				this.Increase();
			});
		}
		if (this.valueLabel != null)
		{
			this.valueLabel.contentType = InputField.ContentType.IntegerNumber;
			this.valueLabel.characterLimit = 3;
			this.valueLabel.text = this._numValue.ToString();
			this.valueLabel.textComponent.text = this.valueLabel.text;
			// A failed parse, such as empty text or a lone "-", yields 0 through TryParse. A typed
			// -5 passes the cap but is rejected by numValue, so the field is reset to the stored
			// value.
			this.valueLabel.onEndEdit.AddListener(delegate (string a)
			{
				int value = this.numValueRaw;
				int.TryParse(this.valueLabel.text, out value);
				if (value > this.maxValue)
				{
					value = this.maxValue;
					this.valueLabel.text = value.ToString();
				}
				if (value != this.numValueRaw)
				{
					this.numValue = value;
					this.valueLabel.text = this.numValueRaw.ToString();
				}
            
			});
		}
	}

	public void InputFieldForceUpdate()
	{
		if (this.valueLabel != null)
		{
			this.valueLabel.text = this.numValueRaw.ToString();
		}
	}

	public void Increase()
	{
		// Both buttons stop at the bounds: Increase at maxValue and Decrease at 0.
		if (this.numValue < this.maxValue)
		{
			this.numValue++;
		}
	}

	public void Decrease()
	{
		if (this.numValue > 0)
		{
			this.numValue--;
		}
	}
}
