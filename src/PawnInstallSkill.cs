/*
 * Hides a skill's spawned object once it has finished. On enable it waits for its Animation to
 * stop playing, or 2.5 seconds if it has none. It then deactivates itself, or its parent when the
 * skill's IsInstall is 0.
 */
using UnityEngine;
using System.Collections;

public class PawnInstallSkill : MonoBehaviour 
{
    public int skillIndex = 0;

    Animation m_anim = null;

    TblSkill tblSkill = null;

    void OnEnable()
    {
        StartCoroutine(DestoryCheck());
    }

    /// <summary>
    /// A null skill is ignored. tblSkill is read only after the wait, so setting it shortly after
    /// enabling still takes effect.
    /// </summary>
    public void SetInfo( TblSkill tblSkill )
    {
        if( tblSkill == null )
            return;

        this.tblSkill   = tblSkill;
        skillIndex      = tblSkill.Index;
    }

    IEnumerator DestoryCheck()
    {
        if( GetComponent<Animation>() != null )
        {
            m_anim = GetComponent<Animation>();
            while( m_anim.isPlaying == true )
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds( 2.5f );
        }
        
        if( tblSkill != null )
        {
            if( tblSkill.IsInstall == 0 )
            {
                gameObject.transform.parent.gameObject.SetActive( false );
            }
            else
            {
                gameObject.SetActive( false );
            }
        }
        else
        {
            gameObject.SetActive( false );
        }
    }
}
