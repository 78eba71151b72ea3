/*
 * A clickable icon that may be locked. Start disables any Toggle and overlays a lock image when
 * lockType is set and GameManager.GetLockedById returns false. Clicking while locked opens the
 * mini store, where a video unlock calls Unlock. Unlocked icons raise OnClick when the Toggle
 * turns on, or on click when there is no Toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class IconButton : MonoBehaviour, IPointerClickHandler {

	public string id;
	public LockType lockType;
	public Vector2 lockOffset;
	public float lockScale = 1;

	public Action<IconButton> OnClick;

	private Toggle m_Toggle;
	private Transform m_LockImg;
	public Transform lockImg{
		get{ return m_LockImg;}
	}
	void Start () {
		m_Toggle = GetComponent<Toggle> ();
		if (m_Toggle) {
			// 统一绑定监听，因为未解锁时isOn不能被修改
			m_Toggle.onValueChanged.AddListener(onToggleChanged);
        }
		if (lockType != LockType.None) {
			// The lock image is made only when this returns false; click handling and Unlock treat
			// its presence as locked.
			if (!GameManager.GetLockedById (lockType, id)) {
				if (m_Toggle) {
					m_Toggle.interactable = false;
				}
				m_LockImg = Instantiate<Transform> (Resources.Load<Transform> ("CCATS1072/IconLockUGUI"));
				m_LockImg.SetParent (transform);
				m_LockImg.localPosition = Vector3.zero;
				m_LockImg.localPosition = lockOffset;
				m_LockImg.localScale = Vector3.one*lockScale;
			}
		}
	}

	//点击解锁图标弹出迷你商店
	public void OnPointerClick(PointerEventData eventData){
		// With a Toggle present, unlocked clicks are reported by onToggleChanged instead, so
		// OnClick is not raised twice.
		if (m_LockImg != null) {
			MiniStorePopUp win = MiniStorePopUp.Show();
            win.SetVideoUnlockCallback(() => {
				Unlock();
			});
			if (lockType == LockType.Decora) {
				win.foodPack.gameObject.SetActive (false);
			} else if (lockType == LockType.Foods) {
				win.decorapack.gameObject.SetActive (false);
			}
			PlayTouchAnim ();
		} else { 
			if (m_Toggle == null) {
				PlayTouchAnim ();
				if (OnClick != null) {
					OnClick (this);
				}
			}
		}
	}



	public void Unlock(bool save = true){
		if (m_Toggle) {
			m_Toggle.interactable = true;
		}
		if (m_LockImg) {
			DestroyImmediate (m_LockImg.gameObject);
			// With save false only the lock visuals go, without sound, persisting or particles.
			if (save) {
				AudioManager.Instance.PlaySoundEffect("Sounds/Magic effect");
                GameManager.SaveById (id);
				GameManager.ShowUnlockParticle(transform, 1);
			}
		}
	}

	//监听Toggle的按钮事件
	void onToggleChanged(bool flag){
		if (m_Toggle.isOn) {
			PlayTouchAnim ();
			if (OnClick != null) {
				OnClick (this);
			}
		}
	}

    void PlayTouchAnim()
    {
        Sequence s = DOTween.Sequence();

		Vector3 localScale = Vector3.one;
        float time = 0.5f;
        float offset = 0.14f;
		if(localScale.x*localScale.y > 0){
			// With localScale at one this squashes to (1.14, 0.86) then (0.86, 1.14), 0.125 s
			// each, before returning to (1, 1) over about 0.167 s.
			s.Append(transform.DOScale(new Vector3(localScale.x + offset, localScale.y - offset, 1f), time / 4));
			s.Append(transform.DOScale(new Vector3(localScale.x - offset, localScale.y + offset, 1f), time / 4));
		}else{
			s.Append(transform.DOScale(new Vector3(localScale.x - offset, localScale.y - offset, 1f), time / 4));
			s.Append(transform.DOScale(new Vector3(localScale.x + offset, localScale.y + offset, 1f), time / 4));
		}
		s.Append(transform.DOScale(new Vector3(localScale.x, localScale.y, 1f), time / 3));
        s.Play();
    }
}
