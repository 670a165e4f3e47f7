/*
 * The battle pet panel. SetPetInfo loads the icon, the affinity colours and the current values
 * with no animation. The Update methods record a new target, and the per-frame Update moves the
 * shown attack, defense and health toward it. Each Display property writes its label or slider
 * when set, and the health setter also shows the blocker at exactly 0.
 */
using UnityEngine;

//UI of the pet in battle
public class BattlePetUI : MonoBehaviour {

	//Editor
	public UILabel attackLabel;
	public UILabel defLabel;
	public UISprite petIcon;
	public UISprite backgroundCircleSprite;
	public UISprite healthBackgroundSprite;
	public UISlider progressBar;
	public UISprite affinitySprite;

	public UISprite blocker;

	//pet icon's orignia scale
	private Vector2 petIconOriginScale;

	/// <summary>
	/// Each stat has a target set by the Update methods and a display value that moves toward it
	/// each frame.
	/// </summary>
	int targetAttack = 0;
	int displayAttack = 0;

	int targetDef = 0;
	int displayDef = 0;

	float targetHealthRatio = 0;
	float displayHealthRatio = 0;

	//How much to increment each update
	public int minAttackChangeRate = 1;

	//Attack and def
	public float attackChangeRate = 0.5f;
	
	//Health and heal
	public float minHealthChangeRate = 0.05f;
	public float healthChangeRate = 0.02f;

	int DisplayAttack
	{
		get
		{
			return displayAttack;
		}
		set
		{
			displayAttack = value;

			if (attackLabel != null)
			{
				attackLabel.text = displayAttack.ToString();
			}
		}
	}

	int DisplayDef
	{
		get
		{
			return displayDef;
		}
		set
		{
			displayDef = value;
			
			if (defLabel != null)
			{
				defLabel.text = displayDef.ToString();
			}
		}
	}

	float DisplayHealthRatio
	{
		get
		{
			return displayHealthRatio;
		}
		set
		{
			// Ratios above 1 are logged but still applied.
			if (value > 1)
			{
				Debug.LogError("value is " + value);
			}
			displayHealthRatio = value;

			progressBar.sliderValue = value;

			//Blocker
			blocker.enabled = value == 0;
		}
	}

	public void SetPetInfo(BattlePet pet)
	{
		//Set Icon
		if (petIconOriginScale == Vector2.zero)
		{
			// Captured on the first call only, so later calls rescale from the original icon size
			// instead of compounding.
			petIconOriginScale = petIcon.transform.localScale;
		}
		AssetInfo assetInfo = pet.PetInfo.GetAssetInfo();
		
		// The icon atlas is loaded from the "Sprite" bundle by the pet's atlas name.
		UIAtlas iconAtlas = LORVINOR.Services.BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", pet.PetInfo.atlasName);
		petIcon.atlas = iconAtlas;
		petIcon.spriteName = pet.PetInfo.spriteName;
		UIAtlas.Sprite iconSprite = petIcon.GetAtlasSprite();
		petIcon.transform.localScale =  UIPositionHelpUtil.GetSpriteRelativeSpriteSize(petIcon, petIconOriginScale);
		InputInfo(pet.PetInfo);
		
		//Set health
		progressBar.sliderValue = ((float)pet.CurrentHealth) / ((float)pet.MaxHealth);
		// Target and display start equal, so no health animation plays after setup.
		targetHealthRatio = progressBar.sliderValue;
		DisplayHealthRatio = progressBar.sliderValue;
		// Shown only when IsDead reports health of exactly 0.
		blocker.enabled = pet.IsDead();

		//Set values
		if (attackLabel != null)
		{
			attackLabel.text = pet.CurrentAttack.ToString();
		
			// Target and display match so the value appears at once. Each block is skipped when
			// its label is not assigned.
			targetAttack = pet.CurrentAttack;
			DisplayAttack = pet.CurrentAttack;
		}

		if (defLabel != null)
		{		
			defLabel.text = pet.CurrentDef.ToString();

			targetDef = pet.CurrentDef;
			DisplayDef = pet.CurrentDef;
		}
	}

	void InputInfo(Pet pet)
	{
		if (pet.affinity ==  Affinity.Fire)
		{
			// Each affinity sets two tint colours and the same icon names that AffinityDisplay
			// uses.
			backgroundCircleSprite.color = new Color(0.761f, 0.357f, 0.212f);
			healthBackgroundSprite.color = new Color(0.922f, 0.780f, 0.263f);
			affinitySprite.spriteName = "icon_fireSymbol";
			
		}
		else if (pet.affinity ==  Affinity.Water)
		{
			backgroundCircleSprite.color = new Color(0.161f, 0.565f, 0.776f);
			healthBackgroundSprite.color = new Color(0.494f, 0.784f, 0.891f);
			affinitySprite.spriteName = "icon_waterSymbol";
		}
		else if (pet.affinity ==  Affinity.Earth)
		{
			backgroundCircleSprite.color = new Color(0.306f, 0.439f, 0.137f);
			healthBackgroundSprite.color = new Color(0.627f, 0.718f, 0.196f);
			affinitySprite.spriteName = "icon_plantSymbol";
		}
		else if (pet.affinity ==  Affinity.Air)
		{
			backgroundCircleSprite.color = new Color(0.620f, 0.431f, 0.643f);
			healthBackgroundSprite.color = new Color(0.686f, 0.616f, 0.839f);
			affinitySprite.spriteName = "icon_windSymbol";
		}
		
		
		// Uses the sprite's current scale as the base, not a stored original.
		affinitySprite.transform.localScale =  UIPositionHelpUtil.GetSpriteRelativeSpriteSize(affinitySprite, affinitySprite.transform.localScale);
	}
	
	public void UpdateAttack(int value)
	{
		// The shown value first jumps to the previous target, so only the newest change is
		// animated. Going from 10 to 20 and then to 25 shows 20 at once and counts up to 25.
		DisplayAttack = targetAttack;
		targetAttack = value;
	}

	public void UpdateDef(int value)
	{
		DisplayDef = targetDef;
		targetDef = value;
	}
	
	
	public void UpdateHealth(float value)
	{
		DisplayHealthRatio = targetHealthRatio;
		targetHealthRatio = value;
	}

	void Update()
	{
		if (DisplayAttack != targetAttack)
		{
			// For an increase, the step is the proportional amount, at least minAttackChangeRate
			// and never past the target. A remainder of 100, a 0.02 s frame and a rate of 0.5 give
			// 1, so the step is the minimum of 1.
			int remainder = targetAttack - DisplayAttack;
			
			int min = minAttackChangeRate;
			if (remainder < 0)
			{
				min = -minAttackChangeRate;
			}
			
			DisplayAttack += Mathf.Min(remainder, Mathf.Max(min, (int)(remainder * Time.deltaTime * attackChangeRate)));
		}

		if (DisplayDef != targetDef)
		{
			int remainder = targetDef - DisplayDef;
			
			// Defense reuses the attack rates.
			int min = minAttackChangeRate;
			if (remainder < 0)
			{
				min = -minAttackChangeRate;
			}
			
			DisplayDef += Mathf.Min(remainder, Mathf.Max(min, (int)(remainder * Time.deltaTime * attackChangeRate)));
		}

		if (DisplayHealthRatio != targetHealthRatio)
		{
			float remainder = targetHealthRatio - DisplayHealthRatio;

			float min = minHealthChangeRate;
			if (remainder < 0)
			{
				min = -minHealthChangeRate;
			}
			
			DisplayHealthRatio += Mathf.Max(remainder, Mathf.Min(min, (int)(remainder * Time.deltaTime * healthChangeRate))); 
		}
	}

	void OnDestroy()
	{
		attackLabel = null;
		defLabel = null;
		petIcon = null;
		backgroundCircleSprite = null;
		healthBackgroundSprite = null;
		progressBar = null;
		affinitySprite = null;
		blocker = null;
	}

}
