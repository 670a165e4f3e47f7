/*
 * Fills one cell of the gacha detail list from an asset's custom data. Assets with an icon atlas
 * are shown with their atlas icon, affinity symbol, title and "new" marker; all others are shown
 * as coin, health or gem packs with their amount. The collider is widened to the screen so each
 * cell covers one page of the auto-scrolling list in GachaDetailPetScroll.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

public class GachaDetailPetCellScript : MonoBehaviour {

    public UISprite item1Icon;
    public UISprite item1AffinityIcon;
    public UILabel item1Name;
    public UILabel newLable;

    public UISprite item2Icon;

    public BoxCollider collider;

    void Awake () {
        // Only the width changes; height and depth keep the prefab's values.
        collider.size = new Vector3(UIPositionHelpUtil.GetScreenWidth(), collider.size.y, collider.size.z);
    }

    public void SetUpItem (AssetInfo aInfo) {
        if (aInfo.asset.ContainsCustom ("icon_sprite_atlas")) {
            // The atlas comes from the Sprite bundle by the name in icon_sprite_atlas, and the
            // sprite inside it from icon_sprite_index.
            UIAtlas icon_atlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", (string)aInfo.asset.GetCustom ("icon_sprite_atlas"));
            item1Icon.atlas = icon_atlas;
            item1Icon.spriteName = (string)aInfo.asset.GetCustom ("icon_sprite_index");
            item1Icon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(item1Icon, item1Icon.transform.localScale);
            // Earth maps to the plant symbol and Air to the wind symbol; any other value keeps the
            // current sprite name.
            if (aInfo.asset.GetCustom ("affinity").Equals ("Fire")) {
                item1AffinityIcon.spriteName = "icon_fireSymbol";
            } else if (aInfo.asset.GetCustom ("affinity").Equals ("Water")) {
                item1AffinityIcon.spriteName = "icon_waterSymbol";
            } else if (aInfo.asset.GetCustom ("affinity").Equals ("Earth")) {
                item1AffinityIcon.spriteName = "icon_plantSymbol";
            } else if (aInfo.asset.GetCustom ("affinity").Equals ("Air")) {
                item1AffinityIcon.spriteName = "icon_windSymbol";
            }
            item1AffinityIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(item1AffinityIcon, item1AffinityIcon.transform.localScale);
            item1Name.text = (aInfo.asset.GetCustom ("displayTitle")).ToString ();
            // The marker is only ever hidden here. It is hidden when the key is missing or holds
            // anything but "1", and otherwise keeps whatever state the cell already had.
            if (!aInfo.asset.ContainsCustom ("new")) {
                newLable.gameObject.SetActive (false);
            }else{
                string newValue = aInfo.asset.GetCustom ("new").ToString ();
                if (!newValue.Equals ("1")) {
                    newLable.gameObject.SetActive (false);
                }
            }

        } else {
            item1AffinityIcon.gameObject.SetActive (false);
            newLable.gameObject.SetActive (false);
            // The kind is chosen by a substring of the asset name, so a name containing neither
            // CoinPack nor HealthPack is shown as a gem pack using gem_count.
            if (aInfo.asset.Name.Contains ("CoinPack")) {
                item1Icon.spriteName = "icon_coin";
                item1Name.text = aInfo.asset.GetCustom ("coin_count").ToString();
            } else if (aInfo.asset.Name.Contains ("HealthPack")) {
                item1Icon.spriteName = "icon_heartold";
                item1Name.text = aInfo.asset.GetCustom ("health_count").ToString();
            } else {
                item1Icon.spriteName = "icon_gemPack";
                item1Name.text = aInfo.asset.GetCustom ("gem_count").ToString();
            }
            // Rescaled after the sprite name is set, so the helper sees the chosen sprite.
            item1Icon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(item1Icon, item1Icon.transform.localScale);
        }
    }
    
    void OnDestroy () {
        item1Icon = null;
        item1AffinityIcon = null;
        item1Name = null;
        newLable = null;
        item2Icon = null;
        collider = null;
    }
}
