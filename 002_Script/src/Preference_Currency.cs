/*
 * Relays each menu item chosen in the SBPopupListRoot on this object to onChange listeners; with
 * no listeners the selection is dropped.
 */
using UnityEngine;

public class Preference_Currency : MonoBehaviour {
	public Preference_Currency.VoidDelegate onChange;

	public delegate void VoidDelegate(SBMenuItem menuItem);

	private void OnSelectMenuItem(SBMenuItem menuItem) {
		if (this.onChange != null) {
			this.onChange(menuItem);
		}
	}

	private void Start() {
		base.transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += new SBPopupListRoot.SBMenuItemDelegate(this.OnSelectMenuItem);
	}
}
