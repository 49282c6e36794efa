/*
 * Holds one character book entry. Init reads the character's table row and the account's owned
 * copy, fills the labels and both skill icons, and stores the values UICharBook uses for placement
 * and locking. A character the account does not own gets possession false, with count and level 0.
 */
using UnityEngine;

public class UICharBookSlot : MonoBehaviour
{
	public GameObject effectSlot;
	public UISprite spriteEdge;
	public UISprite sprIcon;
	public UILabel lblInfo;
	public UILabel lblUse;
	public UILabel lblOpenSlot;
	public UILabel lblName;
	public UILabel lblCharCnt;
	public UISprite sprCharGage;
	public UISprite spriteCharCount;
	public UISprite spriteCharCountMax;
	public UISprite m_useSkillIcon;
	public UISprite m_SkillIcon;

	public TblChar		tblChar			{ get; protected set; }
	public bool			possession		{ get; protected set; }

	public int			index			{ get; protected set; }
	public int			count			{ get; protected set; }
	public int			level			{ get; protected set; }
	public int			maxLevel		{ get; protected set; }
	public CharRarity	charRarity		{ get; protected set; }
	/// <summary>
	/// A value of 0 makes UICharBook place the slot by OpenTier; any other value sends it to the
	/// island table, where it unlocks by account level.
	/// </summary>
	public int OpenIsland			    { get; protected set; }
	public int OpenTier					{ get; protected set; }

	public void Init(TblChar _tblChar)
	{
		tblChar			= _tblChar;

		// Kept hidden until UICharBook's tier animation turns it on.
		effectSlot.SetActive(false);
		
		CharSlot cs			= GameInfo.account.charInv.GetCharSlot(tblChar.Index);
		if(cs == null)
		{
			possession		= false;

			count			= 0;
			level			= 0;
		}
		else
		{
			possession		= true;

			count			= cs.count;
			level			= cs.level;
		}

		index				= tblChar.Index;
		maxLevel			= Tm.GetMaxCharLevel(tblChar.Rarity);
		charRarity			= tblChar.Rarity;
        OpenIsland          = tblChar.OpenIsland;
        OpenTier            = tblChar.Tier;

		lblName.text		= tblChar.GetCharName();


		// Both skill icons show the same skill; each one's "Sprite" child, if present, is tinted
		// with the rarity colour.
		m_useSkillIcon.spriteName = tblChar.tblSkill.IconName;
		GameObject spriteObj = Util.FindGameObject(m_useSkillIcon.gameObject, "Sprite");
		if(spriteObj != null)
		{
			spriteObj.GetComponent<UISprite>().color = tblChar.GetColor_CharRarity();
		}

		m_SkillIcon.spriteName = tblChar.tblSkill.IconName;
		spriteObj = Util.FindGameObject(m_SkillIcon.gameObject, "Sprite");
		if(spriteObj != null)
		{
			spriteObj.GetComponent<UISprite>().color = tblChar.GetColor_CharRarity();
		}

		sprIcon.spriteName	= tblChar.IconName;

		lblInfo.text		= Tm.Text("T_UI_COMMON_INFO");
		lblUse.text			= Tm.Text("T_UI_MONSTER_INV_SELECT");
		// Shows the required island number for slots that are still locked.
		lblOpenSlot.text 	= Tm.Text("T_UI_COMMON_ISLAND") + " " + tblChar.OpenIsland.ToString();
	}

	/// <summary>
	/// Reapplies the rarity tint after UICharBook unlocks or deselects this slot.
	/// </summary>
	public void SetSkillBackColor()
	{
		GameObject spriteObj = Util.FindGameObject(m_SkillIcon.gameObject, "Sprite");
		if(spriteObj != null)
		{
			spriteObj.GetComponent<UISprite>().color = tblChar.GetColor_CharRarity();
		}
	}
}
