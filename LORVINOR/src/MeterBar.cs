/*
 * Drives a UI meter and an optional label. SetUp sets the maximum and shows a value at once;
 * UpdateValue sets a target and a rate, and Update walks the shown value toward that target each
 * frame. Every change of the shown value rewrites the label and resizes the meter, by fill amount
 * or by x scale. When useEndColor is set, it also tints the meter toward endColor as it empties.
 */
using UnityEngine;
using System;

public class MeterBar : MonoBehaviour {

		public UILabel label;
		
		public UISprite meter;
		
		public GameObject effect;
		
		public GameObject guageEffect;
		
		public bool useEndColor = false;
		
		public Color endColor;
	
		private float startScale;
	
		private float displayVal;
		
		private float currentVal;
	
		private float maxVal;
	
		private float changeRate;
	
		private MeterTextStyle style;
		
		private Color startColor;
		
		private Vector4 colorDiff;
		
		private float DisplayVal
		{
			get {return this.displayVal;}
			set 
			{
				if (this.displayVal != value)
				{
					this.displayVal = value;
					//Display updates
					if (label != null)
					{
						switch (this.style)
						{
							case MeterTextStyle.valueOverMax: label.text = (int)this.displayVal + "/" + (int)maxVal; break;
							default: label.text = ((int)this.displayVal).ToString(); break;
						}
					}
					
					// Fraction of the maximum; e.g. 30 of 120 gives a 0.25 fill, or a quarter of
					// the starting x scale.
					float val = this.displayVal / this.maxVal;
					if (this.meter.type == UISprite.Type.Filled) 
					{
						meter.fillAmount = val;
						if (guageEffect != null) {
							Vector3 tempScale = guageEffect.transform.localScale;
							tempScale.x = val;
							guageEffect.transform.localScale = tempScale;
						}
						
					} 
					else 
					{
						Vector3 tempScale = meter.transform.localScale;
						tempScale.x =  startScale * val; 
						meter.transform.localScale = tempScale;
					}
					
					if (useEndColor) {
						// Inverted so a full meter uses startColor and an empty one endColor, with
						// halfway blending halfway; each channel is then scaled by 1.2.
						val = 1.0f - val;
						Color tempColor = new Color( (startColor.r + val * colorDiff.x) * 1.2f,
						                             (startColor.g + val * colorDiff.y) * 1.2f,
						                             (startColor.b + val * colorDiff.z) * 1.2f,
						                             (startColor.a + val * colorDiff.w) * 1.2f);

						meter.color = tempColor;
					}
					
				}
			}
			
		}

		void Awake()
		{
			if (effect != null) {
				effect.SetActive(false);
			}
			if (useEndColor) {
				startColor = meter.color;
				colorDiff = new Vector4(endColor.r - startColor.r, 
				                        endColor.g - startColor.g,
				                        endColor.b - startColor.b,
				                        endColor.a - startColor.a);
			}
			
			startScale = meter.transform.localScale.x;
			
			// Starts at -1 so that the first SetUp differs from it and runs the display setter.
			displayVal = -1;
		}
	
	
		//Sets the maximum and current value and displays the current value at once
		public void SetUp(float maxVal, float currentVal, MeterTextStyle style = MeterTextStyle.valueOverMax)
		{
			this.maxVal = maxVal;
			this.currentVal = currentVal;
			this.style = style;
			
			DisplayVal = currentVal;
		}
	
		//Animates the value UI and the meter display to val in overTime seconds
		public void UpdateValue(float val, float overTime, bool playEffect = false)
		{
			this.currentVal = val;
			// Rate in units per second; e.g. going from 20 to 80 over 2 s gives 30 per second.
			this.changeRate = (currentVal - displayVal)/overTime;
			if (playEffect && effect != null) {
				effect.SetActive(true);
			}
		}
	
	void Update() {
		if (currentVal != displayVal) {
			if (displayVal < currentVal)
			{
				// Clamping between the shown value and the target keeps the last step from
				// overshooting.
				DisplayVal = Mathf.Clamp(displayVal + changeRate * Time.deltaTime, displayVal, currentVal);
			}
			else
			{
				DisplayVal = Mathf.Clamp(displayVal + changeRate * Time.deltaTime, currentVal, displayVal);
			}
			
			// Turns the effect off on the frame the shown value lands on the target.
			if (currentVal == displayVal && effect != null) {
				effect.SetActive(false);
			}
		}
	}
	
	void OnDestroy()
	{
		label = null;
		meter = null;
		effect = null;
	}
	
}//End of Class
