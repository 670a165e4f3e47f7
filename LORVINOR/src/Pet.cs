/*
 * Holds a pet's combat and display stats together with its saved health. The data constructor
 * reads the stats from the asset's custom values. It then takes the saved health and its timestamp
 * from the entitlement, and RecalculateHealth adds the health regained since that timestamp. This
 * order matters because regeneration needs maxHealth, regenRate and lastHealthUpdate to be set
 * first. SaveData writes the current health and a fresh timestamp back to the entitlement and
 * saves it. A "PetFullyHealed" broadcast carrying this pet's entitlement id sets health to maximum
 * and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Base;

public class Pet
{
    public int attack;

    public int maxHealth;
	
	public int regenRate;

    public int numBounces;
    public int numSling;
    public float heavyness;
    public float launchSpeed;
    public float bounciness;
    public Dictionary<string, object>passiveSkill;
    public string activeSkill;
    public string skillReadyEffect;
    public Affinity affinity;
    public string prefab;
    public string attackEffect;
    public string shieldEffect;
    public string attackingEffect;
    public string atlasName;
    public string spriteName;
    public string displayTitle;
	
	public int currentHealth;
	/// <summary>
	/// Time of the last health change, in DateTime ticks; zero means none has been recorded.
	/// </summary>
	public long lastHealthUpdate;

    AssetInfo assetInfo;
    FENREREN.Collections.Entitlement entitlement;

    /// <summary>
    /// Holds the pet weakly so the Messenger subscription does not keep it alive. Once the pet
    /// is collected, the next broadcast removes the relay on the main thread.
    /// </summary>
    private sealed class HealRelay
    {
        readonly System.WeakReference target;

        public HealRelay(Pet pet)
        {
            target = new System.WeakReference(pet);
        }

        public void OnHealed(string petEntitlementId, int health)
        {
            Pet pet = target.Target as Pet;
            if(pet != null)
                pet.PetFullyHealed(petEntitlementId, health);
            else
                Messenger<string, int>.RemoveListener("PetFullyHealed", OnHealed);
        }
    }

    #region Constructors
    /// <summary>
    /// Fixed test values with no entitlement attached, so SaveData writes nothing for such a pet.
    /// </summary>
    public Pet()
    {
        attack  = 20;
        maxHealth  = 120;
		regenRate  = 00;
        numBounces  = 20;
        heavyness  = 1.0f;
        launchSpeed  = 5.0f;
        bounciness  = 0.5f;
        numSling  = 5;
        passiveSkill = null;
        activeSkill  = "HopSkill1";
        skillReadyEffect  = "EarthCharge1";
        affinity  = Affinity.Earth;
        prefab  = "pig/creature_pigevo1";
        atlasName  = "pet_collectionatlas1";
        spriteName  = "pig1_collectionicon";
        displayTitle = "Test Pig";
		
		currentHealth = maxHealth;
    }

    public Pet(AssetInfo assetInfo, FENREREN.Collections.Entitlement entitlement)
    {
        SetData(assetInfo, entitlement);
        
		// Only this constructor subscribes; pets built with the default constructor never react to
		// PetFullyHealed.
		Messenger<string, int>.AddListener("PetFullyHealed", new HealRelay(this).OnHealed);
    }

    /// <summary>
    /// String values under the same keys SetEntitlement reads. The zero timestamp makes
    /// RecalculateHealth fill health to maxHealth, despite the stored "0" health.
    /// </summary>
    public static Dictionary<string, object> GetDefaultCustomData()
    {
        Dictionary<string, object> defaultCustom = new Dictionary<string, object>();
		defaultCustom.Add("currentHealth", "0");
		defaultCustom.Add("lastHealthUpdate", "0");

        return defaultCustom;
    }
    #endregion

    #region Methods
    public void SetData(AssetInfo assetInfo, FENREREN.Collections.Entitlement entitlement)
    {
        // Keys given a null default have no fallback value here. The later keys pass string
        // defaults, which are parsed the same way as stored values.
        attack = int.Parse(assetInfo.asset.GetCustom("attack", null).ToString());
        maxHealth = int.Parse(assetInfo.asset.GetCustom("maxHealth", null).ToString());
		regenRate = int.Parse(assetInfo.asset.GetCustom("regenRate", null).ToString());
		// The stored text must name an Affinity member; this Enum.Parse overload is case-sensitive
		// and throws on anything else.
		affinity = (Affinity)System.Enum.Parse(typeof(Affinity), assetInfo.asset.GetCustom("affinity", null).ToString());
		prefab = assetInfo.asset.GetCustom("Resource", null).ToString();
		attackEffect = assetInfo.asset.GetCustom("attackEffect", null).ToString();
        shieldEffect = assetInfo.asset.GetCustom("shieldEffect", null).ToString();
		attackingEffect = assetInfo.asset.GetCustom("attackingEffect", null).ToString();
		atlasName = assetInfo.asset.GetCustom("icon_sprite_atlas", null).ToString();
		spriteName = assetInfo.asset.GetCustom("icon_sprite_index", null).ToString();
		displayTitle = assetInfo.asset.GetCustom("displayTitle", null).ToString();
        numBounces = int.Parse(assetInfo.asset.GetCustom("numBounces", "20").ToString());
        numSling = int.Parse(assetInfo.asset.GetCustom("numSling", "7").ToString());
        heavyness = float.Parse(assetInfo.asset.GetCustom("heavyness", "1.0").ToString());
		launchSpeed = float.Parse(assetInfo.asset.GetCustom("launchSpeed", "5.0").ToString());
		bounciness = float.Parse(assetInfo.asset.GetCustom("bounciness", "1.0").ToString());
        // The as cast leaves passiveSkill null whenever the value is not a string-keyed
        // dictionary, including the empty-string default.
        passiveSkill = assetInfo.asset.GetCustom("skill", string.Empty) as Dictionary<string, object>;
        activeSkill = assetInfo.asset.GetCustom("activeSkill", "SplitterSkill").ToString();
        skillReadyEffect = assetInfo.asset.GetCustom("skillReadyEffect", "AirCharge1").ToString();

        SetAssetInfo(assetInfo);
        SetEntitlement(entitlement);
		
		// Runs after SetEntitlement so that the loaded health and timestamp are the starting point
		// for regeneration.
		currentHealth = RecalculateHealth();
    }

    public void SetAssetInfo(AssetInfo _assetInfo)
    {
        assetInfo = _assetInfo;
    }

    public void SetEntitlement(FENREREN.Collections.Entitlement _entitlement)
    {
        entitlement = _entitlement;
		if(entitlement != null)
		{
			if(entitlement.ContainsCustom("currentHealth"))
        		currentHealth = int.Parse((string)entitlement.GetCustom("currentHealth", null));
			
			if(entitlement.ContainsCustom("lastHealthUpdate"))
        	{
				long intData = 0;
				// An unparsable timestamp becomes zero, which RecalculateHealth treats as never
				// updated, so health is refilled.
				long.TryParse((string)entitlement.GetCustom("lastHealthUpdate", null), out intData);
				lastHealthUpdate = intData;
        	}
		}
    }
	
	/// <summary>
	/// Adds whole units of health earned since lastHealthUpdate: seconds elapsed, divided by the
	/// config health_regen_rate, times regenRate. For example, 600 seconds at rate 60 with
	/// regenRate 2 gives 20 health, capped at maxHealth. The timestamp advances only when at least
	/// one unit is added, so partial progress keeps building across calls. With no timestamp, or at
	/// full health, it sets health to maximum and stamps the current time.
	/// </summary>
	public int RecalculateHealth()
	{
		if(lastHealthUpdate != 0 && currentHealth != maxHealth)
		{
			System.DateTime currentDateTime = Singleton<AppController>.Instance.GetAppTime().GetDateTime();
			int totalSeconds = (int)currentDateTime.ToUniversalTime().Subtract(new System.DateTime(lastHealthUpdate)).TotalSeconds;
			int healthRegenRate = int.Parse((string)Singleton<ConfigDataManager>.Instance.GetConfigValue("health_regen_rate", null));
			float regenHealth = (float)totalSeconds / healthRegenRate * regenRate;
			
			if((int)regenHealth > 0)
			{
				currentHealth += (int)regenHealth;
				
				if(currentHealth > maxHealth)
					currentHealth = maxHealth;

				lastHealthUpdate = currentDateTime.ToUniversalTime().Ticks;
			}
		}
		else
		{
			currentHealth = maxHealth;
			lastHealthUpdate = Singleton<AppController>.Instance.GetAppTime().GetDateTime().Ticks;
		}
		
		return currentHealth;
	}
	
	/// <summary>
	/// Clamps to the range 0..maxHealth and restamps, so regeneration counts from this change.
	/// </summary>
	public void SetHealth(int value)
	{
		currentHealth = Mathf.Clamp(value, 0, maxHealth);
		lastHealthUpdate = Singleton<AppController>.Instance.GetAppTime().GetDateTime().Ticks;
	}
	
	public void SaveData()
	{
		Dictionary<string, object> _customData = new Dictionary<string, object>();
		_customData.Add("currentHealth", currentHealth.ToString());
		// The stored timestamp is the save time, so after reloading, regeneration counts from this
		// save.
		_customData.Add("lastHealthUpdate", Singleton<AppController>.Instance.GetAppTime().GetDateTime().Ticks.ToString());

		if(entitlement != null)
		{
			entitlement.SetAllCustom(_customData);
			Singleton<CollectionCore>.Instance.entitlementsHandler.SaveEntitlement(entitlement);
		}
	}
	
	public AssetInfo GetAssetInfo()
	{
		return assetInfo;
	}
	
	public FENREREN.Collections.Entitlement GetEntitlement()
	{
		return entitlement;
	}
	
	/// <summary>
	/// Ignores broadcasts for other pets, as well as any broadcast when no entitlement is attached.
	/// </summary>
	void PetFullyHealed(string petEntitlementId, int currentHealth)
	{
		if(!string.IsNullOrEmpty(petEntitlementId) && entitlement != null && petEntitlementId.Equals(entitlement.Id))
		{
			this.currentHealth = maxHealth;
			
			SaveData();
		}
	}

    #endregion
}
