/*
 * Fills one pet card with its icon, affinity colors and symbol, level, name, attack, health bar,
 * rarity stars, evolve marker and a skull for a pet at zero health. Both SetPetInfo overloads
 * build a Pet, either from an owned entitlement or from an asset definition alone, and pass it to
 * InputInfo for the affinity styling. Update then keeps the bar and health label in step with that
 * Pet each frame. A "PetFullyHealed" message, registered in Start and removed in OnDestroy, starts
 * a fill animation that Update advances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using FENREREN.Collections;

public class PetInfoContainerScript : MonoBehaviour
{
    /// <summary>
    /// Holds the icon scale as first seen, with Vector2.zero meaning it has not been captured yet.
    /// Assigning localScale, a Vector3, here keeps only x and y.
    /// </summary>
    Vector2 petIconOriginScale;
    Vector2 affinityOriginScale;

    #region
    public UISprite petIcon;
    public UISprite backgroundCircleSprite;
    public UISprite healthBackgroundSprite;
    public UISlider progressBar;
    public UISprite affinitySprite;

    public UILabel levelLabel;
    public UILabel nameLabel;
    public UILabel hpLabel;
    public UILabel atkLabel;

    /// <summary>
    /// Holds the Pet built by the latest SetPetInfo call. Update, InputInfo and PetFullyHealed read
    /// it, and TeamButtonReaction passes it to the detail view.
    /// </summary>
    public Pet aPet;

    public GameObject rarityContainer;
    public GameObject[] rarityStar;
    public GameObject evolveMark;

    /// <summary>
    /// InputInfo shows this when the pet's current health is 0, and Update hides it once that
    /// health rises above 0.
    /// </summary>
    public GameObject skullobj;
    #endregion

    bool isHealing;
    /// <summary>
    /// Holds the health shown during the fill animation, starting at the value sent with the
    /// message.
    /// </summary>
    float healthBeforeHealing;

    void Start ()
    {
        // This is paired with the RemoveListener in OnDestroy, so a destroyed card is no longer
        // called.
        Messenger<string, int>.AddListener("PetFullyHealed", PetFullyHealed);
    }

    void Update()
    {
        // Every health step below needs progressBar. A card without one never animates, never
        // tracks health and never hides its skull here.
        if (progressBar != null)
        {
            if (isHealing)
            {
                if (aPet != null)
                {
                    // Example: with maxHealth 400 and a message health of 100, the step is 10, so
                    // the value reaches 400 after 30 frames and healing stops.
                    healthBeforeHealing += aPet.maxHealth / 40;
                    if (healthBeforeHealing >= aPet.maxHealth)
                    {
                        healthBeforeHealing = aPet.maxHealth;
                        isHealing = false;
                    }
                    if (hpLabel != null)
                    {
                        hpLabel.text = healthBeforeHealing.ToString();
                    }
                    progressBar.sliderValue = healthBeforeHealing / aPet.maxHealth;
                }
            }

            // PetFullyHealed sets currentHealth to maxHealth, so during a fill animation this
            // block stops and only the animation above writes the bar.
            if (aPet != null && aPet.currentHealth < aPet.maxHealth)
            {
                int health = aPet.RecalculateHealth();
                if (hpLabel != null)
                {
                    hpLabel.text = health.ToString();
                }
                // Both sides are cast so integer division does not cut the ratio: 150 of 400 gives
                // 0.375 rather than 0.
                progressBar.sliderValue = (float)health / (float)aPet.maxHealth;
            }
            
            // When a pet that was at zero health recovers, the skull is hidden and InputInfo runs
            // again, which repaints the gray circle with the affinity color.
            if (skullobj != null && skullobj.activeSelf && aPet != null && aPet.currentHealth > 0)
            {
                skullobj.SetActive(false);
                AssetInfo storedPetInfo = aPet.GetAssetInfo();
                InputInfo(storedPetInfo, aPet);
            }
        }
    }
    
    /// <summary>
    /// Shows a pet the player owns. A null entitlement, or one whose asset name has no asset
    /// definition, destroys this card's GameObject instead. The evolve marker is shown only when
    /// the owned entitlements meet the count of every ingredient in the pet's fusion formula. It is
    /// hidden when that formula is not found.
    /// </summary>
    public void SetPetInfo(Entitlement entitlement, bool _showRarity = false, Dictionary<string, UIAtlas> _spriteAtlasDict = null)
    {
        // Hides any skull left from a previous pet. InputInfo shows it again if the new pet has no
        // health.
        if (skullobj != null)
        {
            skullobj.SetActive(false);
        }

        if (entitlement != null)
        {
            AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
            if (petIconOriginScale == Vector2.zero)
            {
                petIconOriginScale = petIcon.transform.localScale;
            }
            if (assetInfo != null)
            {
                UIAtlas targetUIAtlas = null;

				// The atlas name comes from the "icon_sprite_atlas" custom value. The caller's
				// dictionary of loaded atlases is tried first, and the "Sprite" bundle is loaded
				// only when the name is not in it.
				if (_spriteAtlasDict != null && _spriteAtlasDict.ContainsKey(assetInfo.asset.GetCustom("icon_sprite_atlas") as string))
                {
                    targetUIAtlas = _spriteAtlasDict[assetInfo.asset.GetCustom("icon_sprite_atlas") as string];
                }
                else
                {
                    targetUIAtlas = Singleton<BundleManager>.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", assetInfo.asset.GetCustom("icon_sprite_atlas") as string);
                }

                if (targetUIAtlas != null)
                {
                    petIcon.atlas = targetUIAtlas;
					petIcon.spriteName = assetInfo.asset.GetCustom("icon_sprite_index") as string;

					var atlasSprite = petIcon.GetAtlasSprite();
                    // Sizes the icon from petIconOriginScale, not from the scale the previous pet
                    // left behind.
                    petIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(petIcon, petIconOriginScale);
                }
                
                aPet = new Pet(assetInfo, entitlement);
                InputInfo(assetInfo, aPet);
                if (aPet != null && progressBar != null)
                {
                    progressBar.sliderValue = (float)aPet.currentHealth / (float)aPet.maxHealth;
                }
                if(nameLabel != null)
                {
                    nameLabel.text = aPet.displayTitle;
                }
                if(atkLabel != null)
                {
                    atkLabel.text = aPet.attack.ToString();
                }
                if(hpLabel != null)
                {
                    hpLabel.text = aPet.currentHealth.ToString();
                }
                if(_showRarity)
                {
                    rarityContainer.SetActive(true);
					// The "rarity" value is passed through ToString before parsing, so it may be
					// stored as text or as a number. A rarity of 3 turns on rarityStar[0] to
					// rarityStar[2], so rarityStar needs at least that many entries.
					int rarity = int.Parse(assetInfo.asset.GetCustom("rarity").ToString());
                    for(int i = 0; i <= rarity - 1; i++)
                    {
                        rarityStar[i].SetActive(true);
                    }
                }
                if(evolveMark != null)
                {
					string formulaName = assetInfo.asset.GetCustom("fusionFormulaName").ToString();
                    // All owned entitlements, of any category, are copied into a list so that
                    // FindAll can search them by asset name.
                    Dictionary<string, Entitlement> entitlementList = Singleton<CollectionCore>.Instance.GetAllEntitlements();
                    List<Entitlement> listItem = new List<Entitlement>();
                    foreach (Entitlement currentEntitlement in entitlementList.Values)
                    {
                        listItem.Add(currentEntitlement);
                    }
                    ConversionFormula cf = Singleton<CollectionCore>.Instance.GetFormulaByName(formulaName);
                    if (cf != null)
                    {
                        bool isEvolbale = true;
                        for (int i = 0; i < cf.AssetIngredients.Count; i++)
                        {
                            // Splitting on double quotes puts the text between the first pair of
                            // quotes at index 1, and that text is used as the required asset name.
                            // For example, a criterion shaped like prefix "Name" suffix splits
                            // into "prefix ", "Name" and " suffix".
                            string[] criteriaSplit = cf.AssetIngredients[i].Criteria.Split('"');
                            int ingredientCount = (int)cf.AssetIngredients[i].Count;
                            // Example: an ingredient needing 3 of an asset while 2 are owned
                            // leaves the marker off. One shortfall in any ingredient is enough.
                            List<Entitlement> finalList = listItem.FindAll(item => item.AssetName.Equals(criteriaSplit[1]));
                            if (finalList.Count < ingredientCount)
                            {
                                isEvolbale = false;
                            }
                        }
                        if (isEvolbale)
                        {
                            evolveMark.SetActive(true);
                        }
                        else
                        {
                            evolveMark.SetActive(false);
                        }
                    }
                    else
                    {
                        evolveMark.SetActive(false);
                    }
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Shows a pet from its asset definition alone, so the Pet has no entitlement behind it. When
    /// shouldBlackoutIcon is set and the asset's name is not in the user's unlocked list, the icon
    /// is tinted black; otherwise its tint is left as it is. Rarity stars and the evolve marker
    /// follow the same rules as the entitlement overload.
    /// </summary>
    public void SetPetInfo(AssetInfo assetInfo, bool shouldBlackoutIcon = false, bool _showRarity = false, Dictionary<string, UIAtlas> _spriteAtlasDict = null)
    {
        if (skullobj != null)
        {
            skullobj.SetActive(false);
        }

        // This is the same one-time capture as in the other overload; whichever overload runs
        // first sets it.
        if (petIconOriginScale == Vector2.zero)
        {
            petIconOriginScale = petIcon.transform.localScale;
        }

        UIAtlas targetUIAtlas = null;
		if (_spriteAtlasDict != null && _spriteAtlasDict.ContainsKey(assetInfo.asset.GetCustom("icon_sprite_atlas") as string))
        {
			targetUIAtlas = _spriteAtlasDict[assetInfo.asset.GetCustom("icon_sprite_atlas") as string];
        }
        else
        {
			targetUIAtlas = Singleton<BundleManager>.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", assetInfo.asset.GetCustom("icon_sprite_atlas") as string);
        }

        if (targetUIAtlas != null)
        {
            petIcon.atlas = targetUIAtlas;
			petIcon.spriteName = assetInfo.asset.GetCustom("icon_sprite_index") as string;

			var atlasSprite = petIcon.GetAtlasSprite();
            petIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(petIcon, petIconOriginScale);
        }

        if (!Singleton<UserCustomData>.Instance.unlockedAssetInfoNames.Contains(assetInfo.asset.Name))
        {
            if (shouldBlackoutIcon)
                petIcon.color = Color.black;
        }

        if (assetInfo != null)
        {
            aPet = new Pet(assetInfo, null);
            InputInfo(assetInfo, aPet);
            if (_showRarity)
            {
                rarityContainer.SetActive(true);
				int rarity = int.Parse(assetInfo.asset.GetCustom("rarity").ToString());
                for (int i = 0; i <= rarity - 1; i++)
                {
                    rarityStar[i].SetActive(true);
                }
            }
            if (evolveMark != null)
            {
				string formulaName = assetInfo.asset.GetCustom("fusionFormulaName").ToString();
                Dictionary<string, Entitlement> entitlementList = Singleton<CollectionCore>.Instance.GetAllEntitlements();
                List<Entitlement> listItem = new List<Entitlement>();
                foreach (Entitlement currentEntitlement in entitlementList.Values)
                {
                    listItem.Add(currentEntitlement);
                }
                ConversionFormula cf = Singleton<CollectionCore>.Instance.GetFormulaByName(formulaName);
                if (cf != null)
                {
                    bool isEvolbale = true;
                    // Applies the same check as the entitlement overload: each criterion's quoted
                    // asset name must be owned at least Count times.
                    for (int i = 0; i < cf.AssetIngredients.Count; i++)
                    {
                        string[] criteriaSplit = cf.AssetIngredients[i].Criteria.Split('"');
                        int ingredientCount = (int)cf.AssetIngredients[i].Count;
                        List<Entitlement> finalList = listItem.FindAll(item => item.AssetName.Equals(criteriaSplit[1]));
                        if (finalList.Count < ingredientCount)
                        {
                            isEvolbale = false;
                        }
                    }
                    if (isEvolbale)
                    {
                        evolveMark.SetActive(true);
                    }
                    else
                    {
                        evolveMark.SetActive(false);
                    }
                }
                else
                {
                    evolveMark.SetActive(false);
                }
            }
        }
        else
        {
            Destroy(gameObject);
		}
    }

    /// <summary>
    /// Sets the bar directly. Update overwrites it on the next frame while the pet is healing or
    /// below max health.
    /// </summary>
    public void UpdateProgressBar(float val)
    {
        if (progressBar != null)
        {
            progressBar.sliderValue = val;
        }
    }
    
	/// <summary>
	/// Styles the card from the "affinity" custom value. Each of the four recognised values sets
	/// the circle color, the health background color and the symbol sprite, and any other value
	/// leaves the previous ones in place. Colors are written as 0–255 channel values divided by 255
	/// to fit Unity's 0–1 range. The method then resizes the symbol, writes the "evolveStage" value
	/// into the level label and marks a pet with 0 current health.
	/// </summary>
	void InputInfo (AssetInfo assetInfo, Pet _pet)
    {
		if (assetInfo.asset.GetCustom("affinity").Equals("Fire"))
        {
            backgroundCircleSprite.color = new Color(200.0f / 255.0f, 35.0f / 255.0f, 35.0f / 255.0f);
            healthBackgroundSprite.color = new Color(235.0f / 255.0f, 199.0f / 255.0f, 67.0f / 255.0f);
            affinitySprite.spriteName = "icon_fireSymbol";
        }
		else if (assetInfo.asset.GetCustom("affinity").Equals("Water"))
        {
            backgroundCircleSprite.color = new Color(41.0f / 255.0f, 144.0f / 255.0f, 198.0f / 255.0f);
            healthBackgroundSprite.color = new Color(126.0f / 255.0f, 200.0f / 255.0f, 227.0f / 255.0f);
            affinitySprite.spriteName = "icon_waterSymbol";
        }
		else if (assetInfo.asset.GetCustom("affinity").Equals("Earth"))
        {
            backgroundCircleSprite.color = new Color(78.0f / 255.0f, 112.0f / 255.0f, 35.0f / 255.0f);
            healthBackgroundSprite.color = new Color(160.0f / 255.0f, 183.0f / 255.0f, 50.0f / 255.0f);
            affinitySprite.spriteName = "icon_plantSymbol";
        }
		else if (assetInfo.asset.GetCustom("affinity").Equals("Air"))
        {
            backgroundCircleSprite.color = new Color(158.0f / 255.0f, 110.0f / 255.0f, 164.0f / 255.0f);
            healthBackgroundSprite.color = new Color(175.0f / 255.0f, 157.0f / 255.0f, 214.0f / 255.0f);
            affinitySprite.spriteName = "icon_windSymbol";
        }
        // Rescales from the symbol's original scale, captured once, so repeated calls do not build
        // on each other.
        if (affinityOriginScale == Vector2.zero)
        {
            affinityOriginScale = affinitySprite.transform.localScale;
        }
        affinitySprite.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(affinitySprite, affinityOriginScale);
		levelLabel.text = assetInfo.asset.GetCustom("evolveStage").ToString();
        // This runs after the affinity colors, so gray wins for a pet with no health. A card
        // without a skull object keeps its affinity color.
        if(_pet.currentHealth == 0 && skullobj != null)
        {
            skullobj.SetActive(true);
            backgroundCircleSprite.color = Color.gray;
        }
    }

    /// <summary>
    /// Only the card whose pet's entitlement id equals the message id reacts. A null or empty id,
    /// or a card with no pet or entitlement, is ignored. The pet is set to full health at once, and
    /// the bar then fills from the health sent with the message.
    /// </summary>
    void PetFullyHealed(string petIntitlementId, int currentHealth)
    {
        if (!string.IsNullOrEmpty(petIntitlementId) && aPet != null && aPet.GetEntitlement() != null)
        {
            if (petIntitlementId.Equals(aPet.GetEntitlement().Id))
            {
                aPet.currentHealth = aPet.maxHealth;
                healthBeforeHealing = currentHealth;
                isHealing = true;
            }
        }
    }

    void OnDestroy()
    {
        Messenger<string, int>.RemoveListener("PetFullyHealed", PetFullyHealed);

        petIcon = null;
        backgroundCircleSprite = null;
        healthBackgroundSprite = null;
        progressBar = null;
        affinitySprite = null;
        levelLabel = null;
        nameLabel = null;
        atkLabel = null;
        hpLabel = null;
        rarityContainer = null;
        rarityStar = null;
    }
}
