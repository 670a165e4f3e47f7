using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's NGUI lists: sits on a clipped UIPanel that a UIDraggablePanel drags. Show
/// makes one cell per data index from cellPrefab and hands each to SetUpCell; every cell keeps its
/// place in a grid entry, so moving an entry moves its cell. SetUpScrollViewSetting puts the panel
/// back at its start.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class ScrollPanel : MonoBehaviour {

	public class Grid {
		public GameObject m_goCell;
		public Vector3 m_vPosition {
			get { return m_goCell.transform.localPosition; }
			set { m_goCell.transform.localPosition = value; }
		}
	}

	public GameObject cellPrefab;
	/// <summary>
	/// Offset from one cell to the next. Left at zero, cells are pages one screen wide side by
	/// side, as the pagers' SpringPanel targets (-screen width * page) expect.
	/// </summary>
	public Vector3 cellStep;

	protected UIPanel _panel;
	protected List<Grid> _grids = new List<Grid>();
	protected Vector3 originalLocalPosition;
	protected Vector4 originalClipRange;

	protected virtual void Awake() {
		_panel = GetComponent<UIPanel>();
		originalLocalPosition = transform.localPosition;
		originalClipRange = _panel.clipRange;
	}

	public static GameObject UIToolsInstantiate(GameObject prefab, GameObject parent) {
		return NGUITools.AddChild(parent, prefab);
	}

	protected void Show(List<object> items) {
		Show(items.Count);
	}

	protected void Show(int cellCount) {
		SetUpScrollViewSetting();
		Vector3 step = cellStep == Vector3.zero ? new Vector3(UIPositionHelpUtil.GetScreenWidth(), 0f, 0f) : cellStep;
		for (int i = 0; i < cellCount; i++) {
			Grid grid = new Grid();
			grid.m_goCell = UIToolsInstantiate(cellPrefab, gameObject);
			grid.m_vPosition = step * i;
			_grids.Add(grid);
			SetUpCell(i, grid.m_goCell);
		}
	}

	public virtual void SetUpCell(int index, GameObject cell) {
	}

	public virtual void ClearData() {
		foreach (Grid grid in _grids) {
			if (grid.m_goCell != null) {
				Destroy(grid.m_goCell);
			}
		}
		_grids.Clear();
	}

	public virtual void SetUpScrollViewSetting() {
		transform.localPosition = originalLocalPosition;
		_panel.clipRange = originalClipRange;
	}
}
