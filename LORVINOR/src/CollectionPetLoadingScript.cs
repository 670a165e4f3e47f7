/*
 * Sets the icon from an asset's custom fields: the atlas named by icon_sprite_atlas is loaded from
 * the Sprite bundle, the sprite is chosen by icon_sprite_index, and the icon's scale is then
 * adjusted by a helper.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

public class CollectionPetLoadingScript : MonoBehaviour {
    public UISprite petIcon;

	public void SetPetIcon(AssetInfo aInfo) {
        petIcon.atlas = Singleton<BundleManager>.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", (string)aInfo.asset.GetCustom("icon_sprite_atlas", null));

        petIcon.spriteName = (string)aInfo.asset.GetCustom("icon_sprite_index", null);

        petIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(petIcon, petIcon.transform.localScale);
    }

    void OnDestroy() {
        petIcon = null;
    }
}
