/*
 * Shows a book of every player character, grouped under tier tables or an island table, and
 * animates the player's move to a new tier. Awake builds one hidden slot per player character from
 * a template. Each OnShow resets the scroll view, hides the inventory if it was open, and starts
 * the tierDirection coroutine, which places every slot and sets it bright or grey. When the stored
 * previous tier differs from the current one, the coroutine then scrolls to the new tier, moves
 * the marker and lights that tier's slots one at a time. Tapping a slot selects it and tapping it
 * again deselects it. The exit button first clears any selection and closes the screen only when
 * nothing is selected.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using BestHTTP;
using System.Collections;

public class UICharBook : UIBase
{
	public GameObject goSlot;
	/// <summary>
	/// Slot most recently passed to OnButton_Use; subjectCharSlotActive works on this object.
	/// </summary>
	protected GameObject subjectObj;
	/// <summary>
	/// Currently selected slot; tapping it again deselects it.
	/// </summary>
	protected GameObject preSlot;

	public UITable uiTable;
	public UITable islandTable;
	public GameObject curMy_tier;

	public UIScrollView uiScrollView;

	/// <summary>
	/// Set when a slot gets selected, so that OnButton_Exit clears the selection instead of
	/// closing.
	/// </summary>
	bool isUse;
	/// <summary>
	/// Records that SetInfo hid the inventory, so OnButton_Exit can show it again.
	/// </summary>
	bool inventoryVisible;

	/// <summary>
	/// Stays 0 until a slot is selected, and OnButton_InfoPopup does nothing while it is 0.
	/// </summary>
	int curIndex { get; set; }

	List<UICharBookSlot>	CharInfo							= new List<UICharBookSlot>();
	/// <summary>
	/// Background width, and extra height added below the lowest slot when a tier background is
	/// sized.
	/// </summary>
	int w = 750;
	int h = 280;

	void Awake()
	{
		AllCharInstantiate();
	}
	
	public override void OnShow(object custom)
	{
		base.OnShow(custom);

		InitAnchor(gameObject);
		SetInfo();
	}

	public override void OnHide(object custom)
	{
		base.OnHide(custom);
	}

	private void SetInfo()
	{
		uiScrollView.ResetPosition();

		if(TSingleton<UIManager>.Instance.inventory.IsVisible())
		{
			inventoryVisible = true;
			TSingleton<UIManager>.Instance.inventory.Hide();
		}
		StartCoroutine(tierDirection());
	}

	private IEnumerator tierDirection()
	{
		// preTier decides which slots start unlocked; myTier is the tier the account's tp maps to
		// now.
		int preTier = Tm.GetPreTier();
		int myTier = Tm.GetTier(GameInfo.account.tp);
		// uiTable children are read in tier order, one for each i from 1 to this value, which is
		// the table's maxTier plus one.
		int maxTier = Tm.tblReaderTier.maxTier + 1;
		for(int i = 1; i <= maxTier ; i++)
		{
			TblTier _tblTier = Tm.GetTblTier(i);
			// Each tier object has a fixed child layout: child 0 is the slot table, child 1 the
			// background sprite, and child 2 the tier icon, whose own child 0 is the point label.
			GameObject tierObj = uiTable.transform.GetChild(i - 1).gameObject;
			UITable goTable = tierObj.transform.GetChild(0).GetComponent<UITable>();
			UISprite sprBack = tierObj.transform.GetChild(1).GetComponent<UISprite>();
			UISprite sprtierIcon = tierObj.transform.GetChild(2).GetComponent<UISprite>();
			// The last entry skips the icon and point label setup.
			if(i != maxTier)
			{
				UILabel lblTiePoint = sprtierIcon.transform.GetChild(0).GetComponent<UILabel>();
				sprtierIcon.spriteName = _tblTier.TierImage;
				if(i == 1)
					lblTiePoint.text = "0";
				else
					lblTiePoint.text = Tm.GetTblTier(i).TierPoint.ToString();
			}

			// Every pass rescans all slots. Tier slots are placed only under the tier object whose
			// name equals their OpenTier, while island slots are re-placed on every pass.
			for(int j = 0; j < CharInfo.Count; j++)
			{
				if(CharInfo[j].OpenIsland == 0)
				{
					if(tierObj.name == CharInfo[j].OpenTier.ToString())
					{
						// Unlocking uses preTier, not myTier. For example, preTier 3 unlocks tiers
						// 1 to 3, while a newly reached tier stays grey so the animation below can
						// light it.
						if(preTier >= CharInfo[j].OpenTier)
						{
							CharInfo[j].sprIcon.Bright();
							CharInfo[j].sprIcon.GrayScale(false);
							CharInfo[j].m_SkillIcon.gameObject.SetActive(true);
							Util.SetButtonEnable(CharInfo[j].gameObject,true);
							CharInfo[j].SetSkillBackColor();
						}
						else
						{
							CharInfo[j].sprIcon.Dark();
							CharInfo[j].sprIcon.GrayScale();
							CharInfo[j].m_SkillIcon.gameObject.SetActive(false);
							// The tier icon is dimmed if any one of its slots is locked.
							sprtierIcon.Dark();
							sprtierIcon.GrayScale();
							Util.SetButtonEnable(CharInfo[j].gameObject,false);
						}
						CharInfo[j].transform.parent = goTable.transform;   
						CharInfo[j].transform.localPosition = Vector3.zero;
						CharInfo[j].transform.localScale = Vector3.one;
						CharInfo[j].gameObject.SetActive(true);
					}
				}
				else
				{
					// Island slots unlock by account level compared with OpenIsland, independent
					// of tier.
					if(CharInfo[j].OpenIsland <= GameInfo.account.level)
					{
						CharInfo[j].sprIcon.Bright();
						CharInfo[j].sprIcon.GrayScale(false);
						CharInfo[j].m_SkillIcon.gameObject.SetActive(true);
						CharInfo[j].lblOpenSlot.gameObject.SetActive(false);
						Util.SetButtonEnable(CharInfo[j].gameObject,true);
						CharInfo[j].SetSkillBackColor();
					}
					else
					{
						CharInfo[j].sprIcon.Dark();
						CharInfo[j].sprIcon.GrayScale();
						CharInfo[j].m_SkillIcon.gameObject.SetActive(false);
						CharInfo[j].lblOpenSlot.gameObject.SetActive(true);
						Util.SetButtonEnable(CharInfo[j].gameObject,false);
					}
					
					CharInfo[j].transform.parent = islandTable.transform;   
					CharInfo[j].transform.localPosition = Vector3.zero;
					CharInfo[j].transform.localScale = Vector3.one;
					CharInfo[j].gameObject.SetActive(true);
				}
			}

			// Positions must be repositioned before the last child's y is read. For example, a
			// last slot at y -420 gives a background height of 420 + 280 = 700.
			goTable.Reposition();
			if(goTable.transform.childCount != 0)
			{
				Transform obj = goTable.transform.GetChild(goTable.transform.childCount - 1);
				sprBack.width = w;
				sprBack.height = Mathf.Abs((int)obj.localPosition.y) + h;
			}

			uiTable.Reposition();
			if(preTier == i)
			{
				// The marker's position is the sum of the icon, tier object and table local
				// positions. The view scrolls only when that y is at or below 0, to -y + 300.
				curMy_tier.transform.localPosition = sprtierIcon.transform.localPosition + tierObj.transform.localPosition + uiTable.transform.localPosition;
				
				if(curMy_tier.transform.localPosition.y <= 0)
					SpringPanel(-curMy_tier.transform.localPosition.y + 300);
				
			}
		}

		yield return new WaitForSeconds(1);
		if(preTier != myTier)
		{
			// The new tier is saved before the animation, so it plays only once per change.
			Tm.SetPreTier(myTier);

			GameObject tierObj = uiTable.transform.GetChild(myTier - 1).gameObject;
			UISprite sprtierIcon = tierObj.transform.GetChild(2).GetComponent<UISprite>();
			UITable goTable = tierObj.transform.GetChild(0).GetComponent<UITable>();

			SpringPanel(-((sprtierIcon.transform.localPosition.y + tierObj.transform.localPosition.y + uiTable.transform.localPosition.y)) + 300);
			yield return new WaitForSeconds(1);

			curMy_tier.transform.localPosition = sprtierIcon.transform.localPosition + tierObj.transform.localPosition + uiTable.transform.localPosition;
			yield return new WaitForSeconds(1);

			sprtierIcon.Bright();
			sprtierIcon.GrayScale(false);

			// The slots of the current tier are lit one by one, 0.3 s apart.
			for(int i = 0; i < goTable.GetChildList().Count; i++)
			{
				UICharBookSlot charBookSlot = goTable.transform.GetChild(i).GetComponent<UICharBookSlot>();
				charBookSlot.sprIcon.GrayScale(false);
				charBookSlot.sprIcon.Bright();
				charBookSlot.m_SkillIcon.gameObject.SetActive(true);
				charBookSlot.effectSlot.SetActive(true);
				Util.SetButtonEnable(charBookSlot.gameObject,true);
				charBookSlot.SetSkillBackColor();
				
				yield return new WaitForSeconds(0.3f);
			}

			// If the tier dropped, the old tier icon is dimmed and its slots are relocked, except
			// those the account possesses.
			if(preTier > myTier)
			{
				GameObject preObj = uiTable.transform.GetChild(preTier - 1 ).gameObject;
				UISprite sprPreTierIcon = preObj.transform.GetChild(2).GetComponent<UISprite>();
				UITable goPreTierTable = preObj.transform.GetChild(0).GetComponent<UITable>();
				
				sprPreTierIcon.Dark();
				sprPreTierIcon.GrayScale();
				
				for(int i = 0; i < goPreTierTable.GetChildList().Count; i++)
				{
					UICharBookSlot charBookSlot = goPreTierTable.transform.GetChild(i).GetComponent<UICharBookSlot>();
					if(charBookSlot.possession == false)
					{
						charBookSlot.sprIcon.GrayScale();
						charBookSlot.sprIcon.Dark();
						charBookSlot.m_SkillIcon.gameObject.SetActive(false);
						charBookSlot.effectSlot.SetActive(false);
						Util.SetButtonEnable(charBookSlot.gameObject,false);
						yield return new WaitForSeconds(0.3f);
					}
				}
			}
		}

		yield return new WaitForSeconds(1);

	}

	/// <summary>
	/// A repeat tap on the selected slot deselects it. A different slot deselects the previous one,
	/// scrolls by the slot's summed y (slot, slot table and tier object) minus 350, and is
	/// highlighted.
	/// </summary>
	public void OnButton_Use(GameObject subjectObj)
	{
		this.subjectObj = subjectObj;

		if(subjectObj == preSlot)
		{
			subjectCharSlotActive(false);
			preSlot = null;
			return;
		}

		isUse = true;

		if(preSlot != null)
		{
			preCharSlotActive();
		}
		preSlot = subjectObj;
		SpringPanel(-((subjectObj.transform.localPosition.y + subjectObj.transform.parent.transform.localPosition.y + subjectObj.transform.parent.transform.parent.localPosition.y)) - 350);

		subjectCharSlotActive(true);
	}

	public void OnButton_InfoPopup()
	{
		//캐릭터 정보 팝업으로
		if(curIndex == 0)
		{
			return;
		}
		// Passes the selected character index to the charInfo screen's UICharInfo.
		UICharInfo obj = TSingleton<UIManager>.Instance.charInfo.GetComponent<UICharInfo>();

		if(obj != null)
		{
			obj.SetInfo(curIndex, false);				
		}
	}

	/// <summary>
	/// Restores the previous slot: normal scale, info panel hidden, and the plain skill icon shown
	/// in place of the use icon.
	/// </summary>
	private void preCharSlotActive()
	{
		if(preSlot == null)
		{
			return;
		}
		
		UICharBookSlot clickedSlotInfo = preSlot.GetComponent<UICharBookSlot>();
		
		ObjectSelectTween(preSlot,false);
		clickedSlotInfo.lblInfo.transform.parent.gameObject.SetActive(false);
		clickedSlotInfo.m_SkillIcon.gameObject.SetActive(true);
		clickedSlotInfo.m_useSkillIcon.gameObject.SetActive(false);
	}
	

	/// <summary>
	/// True enlarges the slot, records its index in curIndex, and shows the info panel and use
	/// icon. False reverses this and reapplies the rarity colour to the skill icon's "Sprite"
	/// child.
	/// </summary>
	private void subjectCharSlotActive(bool IsActive)
	{
		if(subjectObj == null)
		{
			return;
		}
		
		if(IsActive)
		{
			UICharBookSlot clickedSlotInfo = subjectObj.GetComponent<UICharBookSlot>();

			ObjectSelectTween(subjectObj,true);
            curIndex = clickedSlotInfo.index;

			clickedSlotInfo.lblInfo.transform.parent.gameObject.SetActive(true);
			clickedSlotInfo.m_SkillIcon.gameObject.SetActive(false);
			clickedSlotInfo.m_useSkillIcon.gameObject.SetActive(true);
		}
		else
		{
			UICharBookSlot clickedSlotInfo = subjectObj.GetComponent<UICharBookSlot>();
			
			clickedSlotInfo.lblInfo.transform.parent.gameObject.SetActive(false);
			clickedSlotInfo.m_useSkillIcon.gameObject.SetActive(false);
			clickedSlotInfo.m_SkillIcon.gameObject.SetActive(true);
			GameObject spriteObj = Util.FindGameObject(clickedSlotInfo.m_SkillIcon.gameObject, "Sprite");
			if(spriteObj != null)
			{
				spriteObj.GetComponent<UISprite>().color = clickedSlotInfo.tblChar.GetColor_CharRarity();
			}

			ObjectSelectTween(subjectObj,false);
		}
	}

	/// <summary>
	/// With a selection active, one press only clears it. A later press closes the screen and
	/// reopens the inventory if SetInfo hid it.
	/// </summary>
	public void OnButton_Exit()
	{
		if(isUse)
		{
			subjectCharSlotActive(false);
			isUse = false;
			if(preSlot != null)
			{
				preCharSlotActive();
			}
			subjectObj = null;
			preSlot = null;
			return;
		}

		if(inventoryVisible)
		{
			TSingleton<UIManager>.Instance.inventory.Show();
			inventoryVisible = false;
		}

		gameObject.SetActive(false);
	}
	
	
	/// <summary>
	/// Each slot is instantiated under this object and left inactive until tierDirection parents
	/// it; the template itself is also hidden.
	/// </summary>
	protected void AllCharInstantiate()
	{
		List<TblChar> _allChar		= Tm.tblReaderChar.GetPlayerList();
		CharInv chInv = GameInfo.account.charInv;
		CharInfo.Clear();
		for(int i = 0; i < _allChar.Count; i++)
		{
			GameObject newCharSlot = Instantiate(goSlot, transform) as GameObject;
			UICharBookSlot cbSlot = newCharSlot.GetComponent<UICharBookSlot>();
			cbSlot.Init(_allChar[i]);
			CharInfo.Add(cbSlot);
			newCharSlot.SetActive(false);
		}
		
		goSlot.SetActive(false);
	}

	/// <summary>
	/// Selecting scales to 1.15 over 0.1 s, then settles at 1.1. Deselecting scales to 1 and then
	/// sets the scale to exactly one when the tween completes.
	/// </summary>
	private void ObjectSelectTween(GameObject obj, bool clicked)
	{
		if(obj == null)
		{
			return;
		}

		if(clicked)
		{
			obj.transform.DOScale(Vector3.one * 1.15f, 0.1f).OnComplete(delegate()
			                                                            {
				obj.transform.DOScale(Vector3.one * 1.1f, 0.1f);
			});
		}
		else
		{
			obj.transform.DOScale(Vector3.one, 0.1f).OnComplete(delegate()
			                                                    {
				obj.transform.localScale = Vector3.one;
			});
		}
	}
	
	/// <summary>
	/// Adds a SpringPanel to the scroll view on first use, then on every call re-enables it with a
	/// new vertical target.
	/// </summary>
	private void SpringPanel(float target)
	{
		if(uiScrollView.GetComponent<SpringPanel>() == null)
			uiScrollView.gameObject.AddComponent<SpringPanel>();
		
		SpringPanel scrProgress = uiScrollView.gameObject.GetComponent<SpringPanel>();
		scrProgress.enabled = true;
		scrProgress.target = new Vector3(0, target, 0);    	
	}

}
