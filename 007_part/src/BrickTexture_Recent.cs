/*
 * One cell of the recent-parts grid: it holds a BucketItem and shows a hover tooltip with the
 * item's name and description, plus a converted price when one is found. It also manages a pin
 * toggle button. Setting BucketItem marks the cell for redraw through the flag that
 * RecentWidget.RenderList reads and clears, and it re-syncs the pin button. The pin button stays
 * visible while the cell is hovered or while the item is pinned. Clicking the button flips IsPin
 * and pushes the change to the recent bucket library.
 */
using UnityEngine;
using System.Xml.Serialization;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

public class BrickTexture_Recent : MonoBehaviour {
	public static bool ShowPartId = false;
	private bool mNeedReDraw = false;
	/// <summary>
	/// Set by the BucketItem setter and cleared by RecentWidget.RenderList once the thumbnail is
	/// drawn; RenderList skips cells where this is false unless a full re-render is pending.
	/// </summary>
	public bool IsNeedReDraw {
		get { return this.mNeedReDraw; }
		set { 
			this.mNeedReDraw = value;
		}
	}
	private BucketItem bucketItem = null;
	public BucketItem BucketItem {
		get {
			return this.bucketItem;
		}
		// Any assignment, even of the same item, forces a redraw on the next render pass and
		// re-syncs the pin button.
		set { 
			this.bucketItem = value;
			mNeedReDraw = true;
			UpdatePinState();
		}		
	}
	
	private UISprite m_backgroundSprite = null;
	public SBButton m_PinButton;

	private void OnTooltip(bool isShow)
	{
		if (isShow && bucketItem != null) {
			PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
			// Group representatives, and parts with no mapping info, fall through to the plain
			// name-and-description tooltip.
			if (!bucketItem.IsGroupRepresentative && partInfo != null) {
				// 如果不是isHideUnavailableColorInBuildingPalette，并且bucket的颜色是black，则unavailable
				if (Preferences.Instance.BLStudioConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16) {
					// For color code 16 the price is looked up with the palette color from the
					// config instead of the item's own code.
					BrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.BLItemNo, IColorLibrary.Instance.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BLStudioConfig.PaletteColorCode : bucketItem.ColorCode));
					// A negative price counts as no price, so the plain tooltip is used. Example:
					// price 0.5 with exRate 1.1 shows "0.55", formatted to at most three decimals.
					if (priceInfo != null && priceInfo.GetPriceWithConfig(Preferences.Instance.BLStudioConfig) >= 0) {
						CurrencyInfo currency = Preferences.Instance.BLStudioConfig.DefaultCurrency;
						UITooltip.Show( bucketItem.ModelName + ": " + bucketItem.Description + ", " + "Price: " + string.Format("{0:0.###}", priceInfo.GetPriceWithConfig(Preferences.Instance.BLStudioConfig) * currency.exRate) + " " + currency.code);
						return;
					}
				}
			}
			UITooltip.Show( bucketItem.ModelName + ": " + bucketItem.Description);
		}
	}

	private bool isHover = false;

	/// <summary>
	/// While the cell is hovered, an unpinned item keeps its button visible and only the checked
	/// state is updated.
	/// </summary>
	private void UpdatePinState() {
		if (bucketItem == null) {
			m_PinButton.gameObject.SetActive(false);
			return;
		}
		
		// 设置pin状态
		if (bucketItem.IsPin) {
			m_PinButton.gameObject.SetActive(true);
		} else if (!isHover) {
			m_PinButton.gameObject.SetActive(false);
		}
		
		m_PinButton.IsChecked = bucketItem.IsPin;
	}

	private void OnClick() {
		PopUpForBrickTexture.CurrentItem = bucketItem;
	}
	
	private void OnHover(bool isOver) {
		isHover = isOver;
		if (isOver) {
			// 显示pin button
			if (bucketItem != null) {
				m_PinButton.gameObject.SetActive(true);
			}
		} else {
			// 不显示pin button的情况
			if (bucketItem == null || UICamera.currentTouch == null || (UICamera.currentTouch.current != this && UICamera.currentTouch.current != m_PinButton.gameObject)) {
				if (bucketItem == null || !bucketItem.IsPin) {
					m_PinButton.gameObject.SetActive(false);
				}
			}
		}
	}

	void Start () {
		// init pin button

		EventDelegate.Add(m_PinButton.onClick, delegate() {
			bucketItem.IsPin = !bucketItem.IsPin;
			BucketLibrary.Instance.Recent.UpdatePinInfo(bucketItem);
		});
		
		// Hovering the pin button itself goes through OnHover, so the same show and hide rules
		// apply to it.
		m_PinButton.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver){
			OnHover(isOver);
		};
	}
}
