/*
 * The battle copy of a Pet. The constructor copies the base stats into clamped properties.
 * ApplyPetBoosts and the Reset methods fold in the boosts gathered in BattlePetBoost, while
 * feeding, hits and affinity multipliers change the live values. Each change is sent to the
 * attached BattlePetUI when one is set, and SaveHealthToPet writes the final health back to the
 * Pet.
 */
using UnityEngine;
using System.Collections.Generic;

//Pet object used only in battle
public class BattlePet {
	
	//UI
	public BattlePetUI ui;

	private int currentAttack;
	private int currentDef;
	
	private int currentHealth;
	private int maxHealth;
	
	private int numSling;
	private int numBounces;
	private float heavyness;
	private float launchSpeed;
	private float bounciness;
	
	//Original pet info
	private Pet pet;

	public PetSkill passiveSkill;

	//Boosts
	public BattlePetBoost boostInfo;

	public BattlePet(Pet pet, BattlePetUI ui)
	{
		this.pet = pet;
		// MaxHealth must be set before CurrentHealth, because the health setter clamps to
		// MaxHealth. CurrentDef is 0 here, so its MaxHealth/2 cap has no effect yet.
		CurrentAttack = pet.attack;
		CurrentDef = 0;
		MaxHealth = pet.maxHealth;
		CurrentHealth = pet.currentHealth;
		
		NumBounces = pet.numBounces;
		Heavyness = pet.heavyness;
		LaunchSpeed = pet.launchSpeed;
		Bounciness = pet.bounciness;

		NumSling = pet.numSling;

		passiveSkill = new PetSkill(pet.passiveSkill);


		boostInfo = new BattlePetBoost();

		SetUI(ui);
	}

	//Overall stats of a pet after calculating all feeds
	#region Stats
	public int CurrentAttack
	{
		get
		{ 
			return currentAttack;
		}
		set
		{
			currentAttack = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}
	
	public int CurrentDef
	{
		get
		{ 
			return currentDef;
		}
		set
		{
			// Defense is capped at half of max health, so a max of 90 allows at most 45.
			currentDef = Mathf.Clamp(value, 0, MaxHealth/2);
		}
	}
	
	public int CurrentHealth
	{
		get
		{ 
			return currentHealth;
		}
		set
		{
			currentHealth = Mathf.Clamp(value, 0, MaxHealth);
		}
	}
	
	public int MaxHealth
	{
		get
		{ 
			return maxHealth;
		}
		set
		{
			maxHealth = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}

	public int NumSling
	{
		get
		{ 
			return numSling;
		}
		set
		{
			numSling = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}
	
	public int NumBounces
	{
		get
		{ 
			return numBounces;
		}
		set
		{
			numBounces = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}
	
	public float Heavyness
	{
		get
		{ 
			return heavyness;
		}
		set
		{
			heavyness = Mathf.Clamp(value, 0.0f, 5.0f);
		}
	}
	
	public float LaunchSpeed
	{
		get
		{ 
			return launchSpeed;
		}
		set
		{
			launchSpeed = Mathf.Clamp(value, 0.0f, float.MaxValue);
		}
	}
	
	public float Bounciness
	{
		get
		{ 
			return bounciness;
		}
		set
		{
			bounciness = Mathf.Clamp(value, 0.0f, 1.0f);
		}
	}

	public Pet PetInfo
	{
		get
		{
			return pet;
		}
	}

	/// <summary>
	/// Stat names that BattlePetBoost does not seed are ignored. Repeated calls add up.
	/// </summary>
	public void AddPetBoost(string stat, float value)
	{
		if (boostInfo.boostDict.ContainsKey(stat))
		{
			boostInfo.boostDict[stat] += value;
		}
	}

	//Update pet stats by boost
	public void ApplyPetBoosts()
	{
		// Boosts are added to the base Pet values, not to the current ones, so calling this twice
		// does not stack them.
		CurrentAttack = pet.attack + (int)boostInfo.boostDict["attack"];
		
		MaxHealth = pet.maxHealth + (int)boostInfo.boostDict["maxHealth"];
		// Health also gains the max-health boost and is clamped to the new max: 80 of 100 with a
		// boost of 20 becomes 100 of 120.
		CurrentHealth = pet.currentHealth + (int)boostInfo.boostDict["maxHealth"];
		
		NumBounces = pet.numBounces + (int)boostInfo.boostDict["numBounces"];
		Heavyness = pet.heavyness + boostInfo.boostDict["heavyness"];
		LaunchSpeed = pet.launchSpeed + boostInfo.boostDict["launchSpeed"];
		Bounciness = pet.bounciness + boostInfo.boostDict["bounciness"];
		NumSling = pet.numSling +  (int)boostInfo.boostDict["numSling"];

		SetUI(ui);
	}
	#endregion




	//UI 
	public void SetUI(BattlePetUI ui)
	{
		if (ui != null)
		{
			this.ui = ui;
			this.ui.SetPetInfo(this);
		}
	}
	
	//Reset values on next sling
	public void ResetBattleAttack()
	{
		CurrentAttack = pet.attack + (int)boostInfo.boostDict["attack"];
		
		if (ui != null)
		{
			ui.SetPetInfo(this);
		}
	}
	
	//Reset values on next sling
	public void ResetBattleStats()
	{
		CurrentAttack = pet.attack + (int)boostInfo.boostDict["attack"];
		// Defense is reset to its boost alone, which replaces any defense fed before.
		CurrentDef = (int)boostInfo.boostDict["def"];
		
		if (ui != null)
		{
			ui.SetPetInfo(this);
		}
	}
	
	//UI for calculation
	public void FeedPet(FeedType type, int feedValue, float comboBonus)
	{
		if (type == FeedType.Attack)
		{
			// The combo bonus scales the feed and the product is truncated, so 5 at 1.5 adds 7.
			CurrentAttack += (int)(feedValue * comboBonus);
			
			if (ui != null)
			{
				ui.UpdateAttack(CurrentAttack);
			}
		}
		else if (type == FeedType.Defense)
		{
			CurrentDef += (int)(feedValue * comboBonus);
			
			if (ui != null)
			{
				ui.UpdateDef(CurrentDef);
			}
		}
		else if (type == FeedType.Health)
		{
			CurrentHealth += (int)(feedValue * comboBonus);
			
			if (ui != null)
			{
				ui.UpdateHealth((float)CurrentHealth / (float)MaxHealth);
			}
		}
	}
	
	public void OnHit(BattlePet enemy, int damage)
	{
		// The multiplier is worked out from the enemy's own affinity against this pet's affinity.
		int finalAtk = enemy.GetPetAttack(pet.affinity, damage);
		
		// Defense absorbs damage first: defense 10 against 25 damage leaves defense at 0 and takes
		// 15 health.
		int def = Mathf.Min(CurrentDef, finalAtk);
		
		int remainingAtk = finalAtk - def;
		
		CurrentDef -= def;
		CurrentHealth -= remainingAtk;
		
		if (ui != null)
		{
			ui.UpdateDef(CurrentDef);
			ui.UpdateHealth((float)CurrentHealth / (float)MaxHealth);
		}
	}
	
	//Gettings affinity buffs
	public int GetPetAttack(Affinity enemyAffinity, int damage)
	{
		AffinityResult result = AffinityUtils.Compare(pet.affinity, enemyAffinity);
		if (result == AffinityResult.StrongAgainst)
		{
			// The result is truncated, so 7 damage becomes 10.
			return (int)(damage * 1.5f);
		}
		else if (result == AffinityResult.WeakAgainst)
		{
			// A damage of 1 is kept at 1, because 0.75 would truncate to 0. Otherwise 3 becomes 2.
			if (damage == 1)
			{
				return damage;
			}
			else
			{
				return (int)(damage * 0.75f);
			}
		}
		else
		{
			return damage;
		}
	}
	
	//Save health to pet
	public void SaveHealthToPet()
	{
		// Capped at the base max, because a max-health boost can raise battle health above it.
		pet.currentHealth = Mathf.Min(CurrentHealth, pet.maxHealth);
		pet.SaveData();
	}
	
	// return true if dead
	public bool IsDead()
	{
		// This works because the health setter clamps health at 0.
		return CurrentHealth == 0;
	}


	void OnDestroy()
	{
		ui = null;
		passiveSkill = null;
		boostInfo = null;
	}

}



//Using dictionary to add boosts
public class BattlePetBoost {

	//Each item describes amount of stat increased via battle items
	//Not to overflow pet's max capabilities
	public Dictionary<string, float> boostDict;

	/// <summary>
	/// Each key that BattlePet reads is seeded with 0. The indexers there therefore find every key,
	/// and AddPetBoost accepts only these names.
	/// </summary>
	public BattlePetBoost()
	{
		boostDict = new Dictionary<string, float>();

		boostDict["attack"] = 0;
		boostDict["def"] = 0;
		boostDict["maxHealth"] = 0;

		boostDict["numBounces"] = 0;
		boostDict["heavyness"] = 0;
		boostDict["launchSpeed"] = 0;
		boostDict["bounciness"] = 0;
		boostDict["numSling"] = 0;
	}
}
