/*
 * Shows an affinity matchup. Both public methods first set icons on the attacker and target
 * sprites through SetupSprite, then play a legacy Animation clip picked by the comparison result.
 * Both sprites are sized from the one scale captured in Awake.
 */
using UnityEngine;

//Stores information that an affinity has over the other
public class AffinityDisplay : MonoBehaviour {

	public UISprite attackerSprite;
	public UISprite targetSprite;

	private Vector3 startScale;
	
	void Awake()
	{
		// Read once from the attacker sprite and used as the base size for both sprites.
		startScale = attackerSprite.transform.localScale;
	}

	//Player is being attacked
	public void PlayerPlayAnimation(Affinity attackerAffinity, Affinity targetAffinity, AffinityResult result)
	{
		SetupSprite(attackerSprite, attackerAffinity);
		SetupSprite(targetSprite, targetAffinity);
		
		// Same and Neutral both fall through to the tie clip.
		if (result == AffinityResult.StrongAgainst)
		{
			animation.Play("BattleAffinity_EnemyStrongAgainst");
		}
		else if (result == AffinityResult.WeakAgainst)
		{
			animation.Play("BattleAffinity_EnemyWeakAgainst");
		}
		else
		{
			animation.Play("BattleAffinity_EnemyTie");
		}
	}

	//Player is attacking
	public void EnemyPlayAnimation(Affinity attackerAffinity, Affinity targetAffinity, AffinityResult result)
	{
		SetupSprite(attackerSprite, attackerAffinity);
		SetupSprite(targetSprite, targetAffinity);
		
		if (result == AffinityResult.StrongAgainst)
		{
			animation.Play("BattleAffinity_PlayerStrongAgainst");
		}
		else if (result == AffinityResult.WeakAgainst)
		{
			animation.Play("BattleAffinity_PlayerWeakAgainst");
		}
		else
		{
			animation.Play("BattleAffinity_PlayerTie");
		}
	}

	/// <summary>
	/// An affinity that matches none of the branches leaves the sprite's previous name in place.
	/// </summary>
	void SetupSprite(UISprite sprite, Affinity affinity)
	{
		if (affinity ==  Affinity.Fire)
			sprite.spriteName = "icon_fireSymbol";
		else if (affinity ==  Affinity.Water)
			sprite.spriteName = "icon_waterSymbol";
		else if (affinity ==  Affinity.Earth)
			sprite.spriteName = "icon_plantSymbol";
		else if (affinity ==  Affinity.Air)
			sprite.spriteName = "icon_windSymbol";

		// Reset first so the helper measures from the base scale, not from the size an earlier
		// call left.
		sprite.transform.localScale = startScale;
		sprite.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(sprite, startScale);

	}

	void OnDestroy()
	{
		attackerSprite = null;
		targetSprite = null;
	}

}
