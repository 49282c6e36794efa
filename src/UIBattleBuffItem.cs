/*
 * Shows one buff icon whose cover sprite drains over the buff's time. SetData sets both sprites
 * and either starts the ProcUpdate coroutine or, while one is running, extends the duration field
 * that the coroutine reads every frame. OnDestroy stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class UIBattleBuffItem : MonoBehaviour {
    private UISprite sprBuff;
    private UISprite sprCover;
    public TblBuff tblBuff;
    private bool loaded;
    private Coroutine coroutine;
    private float duration;
    private float elapsedTime;

    private void OnDestroy() {
        if (coroutine != null) {
            StopCoroutine(coroutine);
        }
    }

    /// <summary>
    /// Finds the root sprite and the spr_cooltime child sprite once; the loaded flag stops later
    /// calls from searching again.
    /// </summary>
    private void Load() {
        if (loaded) {
            return;
        }

        sprBuff = Util.GetComponent<UISprite>(gameObject);
        sprCover = Util.GetComponent<UISprite>(gameObject, "spr_cooltime");

        loaded = true;
    }

    public void SetData(TblBuff tblBuff, float duration) {
        Load();

        this.tblBuff = tblBuff;
        sprBuff.spriteName = tblBuff.IconName;
        sprCover.spriteName = tblBuff.IconName;

        // A buff that is already running gets extra time added to its duration.
        if (this.duration > 0f) {
            this.duration += duration;
        } else {
            this.duration = duration;
            coroutine = StartCoroutine(ProcUpdate(duration));
        }
    }

    private IEnumerator ProcUpdate(float duration) {
        while (elapsedTime < this.duration) {
            elapsedTime += Time.deltaTime;
            // The fill drains from 1 to 0. With a duration of 5, after 2 seconds it is 1 - 2/5 =
            // 0.6.
            sprCover.fillAmount = 1 - elapsedTime / this.duration;
            yield return null;
        }
        coroutine = null;
        // Zeroing both lets the next SetData start a new coroutine.
        this.duration = elapsedTime = 0f;
    }
}
