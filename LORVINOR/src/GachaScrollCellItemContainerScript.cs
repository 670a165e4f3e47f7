using UnityEngine;
using FENREREN.Gachas;
using LORVINOR.Services;

/// <summary>
/// One machine card of the gacha list: the machine from the "GachaItems" bundle, its name, the
/// price of its input and, for an event, the end time. Tapping the card opens the machine's detail;
/// the arrows turn the list one page.
/// </summary>
public class GachaScrollCellItemContainerScript : MonoBehaviour {

	public UILabel nameLabel;
	public UILabel priceLabel;
	public UISprite priceIcon;
	public UILabel endTimeLabel;
	public GameObject machinePivot;
	public GameObject leftArrow;
	public GameObject rightArrow;

	private Gacha gacha;
	private int index;

	public void SetUpCellItemData(Gacha _gacha, int _index, int count) {
		gacha = _gacha;
		index = _index;
		nameLabel.text = gacha.Name;

		GachaInput input = GachaCore.Instance.gachaInputList.Find(item => item.Id == gacha.GachaInputIds[0]);
		priceLabel.text = input.Price.Count.ToString();
		priceIcon.spriteName = input.Price.Name == "Gem" ? "icon_gem" : "icon_coin";

		bool isEvent = gacha.ContainsCustom("isEvent") && bool.Parse(gacha.GetCustom("isEvent").ToString()) && gacha.ContainsCustom("endTime");
		endTimeLabel.gameObject.SetActive(isEvent);
		if (isEvent) {
			endTimeLabel.text = gacha.GetCustom("endTime").ToString();
		}

		GameObject machine = BundleManager.Instance.LoadResourceFromBundle<GameObject>("GachaItems", gacha.Name);
		if (machine != null) {
			ScrollPanel.UIToolsInstantiate(machine, machinePivot);
		}

		leftArrow.SetActive(index > 0);
		rightArrow.SetActive(index < count - 1);
	}

	void OnClick() {
		((GachaController)FindObjectOfType(typeof(GachaController))).aGachaDetailScript.ShowDetail(gacha);
	}

	void LeftButtonPressed() {
		TurnPage(index - 1);
	}

	void RightButtonPressed() {
		TurnPage(index + 1);
	}

	void TurnPage(int page) {
		Transform panel = transform.parent;
		SpringPanel.Begin(panel.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * page, panel.localPosition.y, 0f), 10f);
	}
}
