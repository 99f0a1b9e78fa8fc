/*
 * Builds a currency drop-down when Start runs. It finds the popup list, the UIFlow on the first
 * child's first child, and the "background" and "border" sprites. It then sizes both sprites to
 * the popup's mWidth and creates one menu item for each currency from BLCurrencyInfoManager.
 * getComponents must run before the sizing and item creation, because they use the fields it sets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Currency_Popup : MonoBehaviour {
	private SBPopUpList popUpList;
	private UIFlow flowLayout;
	private Transform trsBackGnd;
	private Transform trsBorder;
	private UIPanel uiPanel;
	
	// Use this for initialization
	void Start () {
		init();
	}
	
	private void getComponents()
	{
		popUpList = transform.GetComponent<SBPopUpList>();

		flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();		
		trsBackGnd = transform.Find( "background" );
		trsBorder = transform.Find( "border" );

	}
	
	public void init()
	{
		getComponents();
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		createMenuItemByCurrencyInfo(BLCurrencyInfoManager.Instance.getCurrencyInfos(), popUpList.mWidth);
	}
	
	
	private void createMenuItemByCurrencyInfo(ICollection< CurrencyInfo> currencyInfos, int width)
	{
		CurrencyInfo curCurrencyInfo = Preferences.Instance.BLStudioConfig.DefaultCurrency;
		GameObject obj = null;
		
		foreach(CurrencyInfo currencyInfo in currencyInfos)
		{
			// Each item comes from a Resources prefab that must have SBMenuItem_Style1 and
			// UIWidget components and a child named "name" holding a UILabel.
			obj = ((GameObject) Instantiate( Resources.Load( "UI Elements/PopUpList/MenuItem_Style1" )));
			SBMenuItem_Style1 menuItem = obj.GetComponent<SBMenuItem_Style1>();
			menuItem.OriginalText = currencyInfo.name;
			// Only the entry equal to the default currency in Preferences shows the white
			// checkmark; all others hide their icon.
			if (curCurrencyInfo == currencyInfo)
			{
				menuItem.showIcon(true, "checkmark_white");
			}
			else
			{
				menuItem.showIcon(false, null);
			}
			menuItem.showIndicator(false);
			obj.name = currencyInfo.name;
			obj.transform.Find("name").GetComponent<UILabel>().text = currencyInfo.name;
			obj.GetComponent<UIWidget>().width = width;
			obj.GetComponent<UIWidget>().depth = 250; // panel depth.
			popUpList.addMenuItem(obj);
			// The layout is repositioned after every item is added, and the popup list is
			// initialised once, after the last one.
			flowLayout.Reposition();
		}
		
		popUpList.init();
	}
}
