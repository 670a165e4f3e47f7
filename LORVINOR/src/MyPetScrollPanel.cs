/*
 * Shows the player's complete teams as horizontally paged cells and tracks which one sits at the
 * centre of the screen. Start filters the saved team list, hands it to the base ScrollPanel and
 * hooks the end of a drag. Arrow presses and drags each start a SpringPanel move to a page. When
 * that move finishes, CheckDirectionButton re-reads the centred cell, sets selectedTeamIndex and
 * shows or hides the arrows. Cells are found with GetComponentsInChildren, and their order is
 * assumed to match teamList, with page i reached at a local x of minus screen width times i.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MyPetScrollPanel : ScrollPanel
{
	public UICamera scrollCamera;
	private UIDraggablePanel aUIDraggablePanel;
	public GameObject rightButton;
	public GameObject leftButton;
	/// <summary>
	/// An index into UserCustomData.teamsList, not into teamList.
	/// </summary>
	public int selectedTeamIndex;
	public bool isPVP;
	private SpringPanel sp;

	/// <summary>
	/// Holds only the teams that passed the filter in Start, in the order their cells are shown.
	/// </summary>
	List<System.Object> teamList = new List<System.Object>();

	//info of cell keep tracking
	private int currentIndex = -1;

	void Start()
	{

		// With no saved teams, an empty team is created and copied so the loop below has an entry.
		if (LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList.Count == 0)
		{
			LORVINOR.Base.Singleton<UserCustomData>.Instance.CreateEmptyTeam();
			GameObject.Find("CollectionSceneController").GetComponent<CollectionTeamListSaveScript>().HardCopyOriginalTeam();
		}

		//create team cell
		for (int i = 0; i < LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList.Count; i++)
		{
			List<System.Object> _team = LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList[i] as List<System.Object>;
			// Only full teams are shown: exactly three entries and no "yet" marker. With teamsList
			// [A, B holding "yet", C], teamList becomes [A, C] and teamIndexMatchingList becomes
			// [0, 2].
			if (_team.Contains("yet") == false && _team.Count == 3)
			{
				teamList.Add(_team);
				teamIndexMatchingList.Add(i);
			}
		}

		Show(teamList);

		aUIDraggablePanel = this.gameObject.GetComponent<UIDraggablePanel>();
		aUIDraggablePanel.onDragFinished += OnDragFinished;


		CheckDirectionButton();
	}

	public override void SetUpCell(int _currentIndex, GameObject _aCell)
	{
		currentIndex = _currentIndex;

		PetScrollCellScript aCellScript = _aCell.GetComponent<PetScrollCellScript>();
		List<System.Object> _team = teamList[_currentIndex] as List<System.Object>;
		// Passes both the display index and the matching teamsList index, so the cell can refer
		// back to the saved team.
		aCellScript.SetUpPets(_currentIndex, _team, teamIndexMatchingList[_currentIndex], isPVP);
	}

	public override void ClearData()
	{
		base.ClearData();

	}

	/// <summary>
	/// Maps each displayed position to its index in teamsList.
	/// </summary>
	List<int> teamIndexMatchingList = new List<int>();

	private void CheckDirectionButton()
	{
		if(teamList.Count > 0)
		{
			PetScrollCellScript[] aCellScriptList = this.gameObject.GetComponentsInChildren<PetScrollCellScript>() as PetScrollCellScript[];
			for(int i = 0; i < aCellScriptList.Length; i++)
			{
				// Casting to int truncates toward zero, so any cell with a world x between -1 and
				// 1 counts as centred.
				if((int)aCellScriptList[i].transform.position.x == 0)
				{
					selectedTeamIndex = teamIndexMatchingList[i];
					break;
				}
			}
		}

		if (teamList.Count > 1)
		{
			PetScrollCellScript[] aCellScriptList = this.gameObject.GetComponentsInChildren<PetScrollCellScript>() as PetScrollCellScript[];


			// When the first page is centred nothing lies to its left, so only the right arrow
			// shows; when the last page is centred, only the left arrow shows.
			if ((int)aCellScriptList[0].gameObject.transform.position.x == 0)
			{
				// Pins the first cell to exactly x 0, removing the fraction that the truncating
				// test ignored.
				aCellScriptList[0].gameObject.transform.position = new Vector3(0, aCellScriptList[0].gameObject.transform.position.y, aCellScriptList[0].gameObject.transform.position.z);
				rightButton.SetActive(true);
				leftButton.SetActive(false);
			}
			else if ((int)aCellScriptList[aCellScriptList.Length - 1].gameObject.transform.position.x == 0)
			{
				rightButton.SetActive(false);
				leftButton.SetActive(true);
			}
			else
			{
				leftButton.SetActive(true);
				rightButton.SetActive(true);
			}

		}
		else
		{
			leftButton.SetActive(false);
			rightButton.SetActive(false);
		}

		UIPositionHelpUtil.EnableUICamera("2DCamera", true);
	}

	private void RightButtonPressed()
	{
		PetScrollCellScript[] aCellScriptList = this.gameObject.GetComponentsInChildren<PetScrollCellScript>() as PetScrollCellScript[];

		// The last cell is left out because no page follows it.
		for (int i = 0; i < aCellScriptList.Length -1; i++)
		{
			PetScrollCellScript aPetScrollCellScript = aCellScriptList[i];

			if ((int)aPetScrollCellScript.gameObject.transform.position.x == 0 && i < (aCellScriptList.Length - 1))
			{
				// Moves to the next page: with a screen width of 640 and cell 1 centred, the panel
				// springs to x -1280, which centres cell 2.
				sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * (i + 1), this.transform.localPosition.y, 0.0f), 10f);
				sp.onFinished += SpringPanelMoveFinished;
				break;
			}
		}
	}

	private void LeftButtonPressed()
	{
		PetScrollCellScript[] aCellScriptList = this.gameObject.GetComponentsInChildren<PetScrollCellScript>() as PetScrollCellScript[];

		for (int i = (aCellScriptList.Length - 1); i >= 0; i--)
		{
			PetScrollCellScript aPetScrollCellScript = aCellScriptList[i];

			// The check i > 0 keeps the first page from moving further left.
			if ((int)aPetScrollCellScript.gameObject.transform.position.x == 0f && i > 0 )
			{
				sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * (i - 1), this.transform.localPosition.y, 0.0f), 10f);
				sp.onFinished += SpringPanelMoveFinished;
				break;
			}
		}
	}

	private void OnDragFinished()
	{
		PetScrollCellScript[] aCellScriptList = this.gameObject.GetComponentsInChildren<PetScrollCellScript>() as PetScrollCellScript[];
		// snap around the current object

		if(UICamera.currentTouch != null)
		{
			// A negative total drag means the finger moved left, so the panel advances to the
			// first cell still right of centre.
			if (UICamera.currentTouch.totalDelta.x < 0f)
			{
				for (int i = 0; i < aCellScriptList.Length; i++)
				{
					PetScrollCellScript aPetScrollCellScript = aCellScriptList[i];

					if (aPetScrollCellScript.gameObject.transform.position.x > 0f)
					{
						sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * (i), this.transform.localPosition.y, 0.0f), 10f);
						sp.onFinished += SpringPanelMoveFinished;
						break;
					}
				}
			}
			else if (UICamera.currentTouch.totalDelta.x > 0f) // swipe right
			{
				for (int i = (aCellScriptList.Length - 1); i >= 0; i--)
				{
					PetScrollCellScript aPetScrollCellScript = aCellScriptList[i];

					// After a rightward drag, the last cell still left of centre becomes the
					// target.
					if (aPetScrollCellScript.gameObject.transform.position.x < 0f)
					{
						sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * (i), this.transform.localPosition.y, 0.0f), 10f);
						sp.onFinished += SpringPanelMoveFinished;
						break;
					}
				}
			}
			else
			{
				// With no horizontal movement, a cell is picked by its distance from x 0, and the
				// move only starts if the loop chose an index.
				float minDistance = 100f;
				int minIndex = -1;

				for (int i = (aCellScriptList.Length - 1); i >= 0; i--)
				{
					PetScrollCellScript aPetScrollCellScript = aCellScriptList[i];

					float distance = Mathf.Abs(0f - aPetScrollCellScript.gameObject.transform.position.x);

					if (distance <= minDistance )
					{
						minIndex = i;
					}
					minDistance = distance;
				}

				if( minIndex > -1 )
				{
					sp = SpringPanel.Begin(this.gameObject, new Vector3(-UIPositionHelpUtil.GetScreenWidth() * (minIndex), this.transform.localPosition.y, 0.0f), 10f);
					sp.onFinished += SpringPanelMoveFinished;
				}

			}
		}
	}

	private void SpringPanelMoveFinished()
	{
		// Removes the handler added when the move began, then re-evaluates the centred cell and
		// the arrows.
		sp.onFinished -= SpringPanelMoveFinished;
		CheckDirectionButton();
	}

	private void OnDestroy()
	{
		if (aUIDraggablePanel != null)
		{
			// Unhooks the drag handler so the panel no longer calls into this destroyed object.
			aUIDraggablePanel.onDragFinished -= OnDragFinished;
		}

		scrollCamera = null;
		rightButton = null;
		leftButton = null;
	}
}
