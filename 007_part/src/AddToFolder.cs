/*
 * Fills a menu item's submenu with the palettes a selection can be added to, then adds a divider
 * and a closing "New Palette..." entry before calling init. Master, recent, new-part, category and
 * contest palettes are skipped, as are palettes whose submodel kind differs from the current
 * palette's.
 */
using UnityEngine;

public class AddToFolder : MonoBehaviour
{
    
    void Start()
    {
        SBMenuItem_Style4 com = GetComponent<SBMenuItem_Style4>();
        SBMenuItemInfo info;

        int nItemCount = 0;
        foreach (Bucket bucket in BucketLibrary.Instance.Palettes)
        {
            if (bucket == BucketLibrary.Instance.MasterPalette)
            {
                continue;
            }

            if (bucket == BucketLibrary.Instance.Recent)
            {
                continue;
            }

            if (bucket == BucketLibrary.Instance.NewParts)
            {
                continue;
            }

            // A submodel palette lists only submodel palettes, and a normal palette lists only
            // normal ones.
            if (bucket.IsASubmodelPalette != BucketLibrary.Instance.CurrentPalette.IsASubmodelPalette)
            {
                continue;
            }

            if (bucket.IsCategory)
            {
                continue;
            }

            if (bucket.IsAContestPalette)
            {
                continue;
            }

            info = new SBMenuItemInfo(bucket.BucketName, false, false);
            com.subItems.Add(info);

            nItemCount++;
        }

        // The empty-text entry is added only when some palette was listed; with zero palettes the
        // submenu holds just "New Palette...".
        if (nItemCount > 0)
        {
            info = new SBMenuItemInfo(string.Empty, true, false);
            com.subItems.Add(info);
        }

        info = new SBMenuItemInfo("New Palette...", false, true);
        // Only this entry gets a Value, set to the same text as its label.
        info.Value = "New Palette...";
        com.subItems.Add(info);

        com.init();
    }
}
