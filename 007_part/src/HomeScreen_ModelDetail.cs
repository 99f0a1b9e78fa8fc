/*
 * Shows the detail page of one gallery model. It fills the title, creator, preview image, publish
 * date, counters and a thumbnail strip from HomeScreen.Current.CurrentModelDetail, and turns the
 * model's HTML description into positioned NGUI labels. OnEnable calls UpdateContents, which
 * builds the thumbnails and ends in GenerateDescription; Update then polls GalleryItemManager for
 * thumbnails still loading and swaps in their images. Clicking a thumbnail changes the preview and
 * shifts the info area and scroll view to fit the new preview height. GenerateDescription walks
 * the parsed HTML through GenerateContents, then AlineContents pushes rows down where labels are
 * taller than the fixed line step.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ionic.Zip;
using HtmlAgilityPack;

public class HomeScreen_ModelDetail : MonoBehaviour
{
    public SBButton m_Button_Back;
    public SBButton m_Button_BottomGoBack;
    public SBButton m_Button_Import;

    public UILabel m_Label_Title;
    public UILabel m_Label_Creator;
    public UILabel m_Label_ModelInfo;
    public UILabel m_Label_PublishDate;
    public UILabel m_Label_ViewCnt;
    public UILabel m_Label_LikesCount;
    public UILabel m_Label_DownloadsCount;
    public SBButton m_Button_Liked;

    public UIWidget m_Widget_ModelInfoArea;
    public UIWidget m_Widget_ModelDescriptionArea;
    public UITexture m_Texture_Preview;

    public UIScrollView m_ScrollView;
    public UIWidget m_ScrollViewArea;

    public UIFlow m_Flow_Thumbnails;
    public UIScrollView m_ScrollView_Thumbnails;
    public UIWidget m_Widget_Thumbnails;
    public UIPanel m_scrollViewPanel_Thumbnails;

    public GameObject m_Prefab_LabelBold;
    public GameObject m_Prefab_LabelMedium;
    public GameObject m_Prefab_LinkBold;
    public GameObject m_Prefab_LinkMedium;
    public GameObject m_Prefab_ThumbnailTexture;

    public Texture2D DefaultThumbnailTextureForLoading;

    /// <summary>
    /// Set when the thumbnails are rebuilt or a thumbnail image arrives. Update consumes it once
    /// per frame to reposition the flow and reset the thumbnail scroll, so several arrivals in one
    /// frame cause a single relayout.
    /// </summary>
    bool isNeedToResetThumbnailScroll = false;
    /// <summary>
    /// Vertical step in pixels for each new line of the description; rows taller than this are
    /// pushed further down later by AlineContents.
    /// </summary>
    int NewLineHeight = 12;
    /// <summary>
    /// Maps each image entry of the current model to its thumbnail widget. UpdateThumbnails clears
    /// and refills it, Update polls it, and the click handler uses it to move the highlight.
    /// </summary>
    Dictionary<BLMImageWithThumb, HomeScreen_ThumbnailTexture> blmImageWithThumbToThumbnailTextureDic = new Dictionary<BLMImageWithThumb, HomeScreen_ThumbnailTexture>();
    /// <summary>
    /// Both back buttons are wired here in Start; switching the mode returns to the home view.
    /// </summary>
    void OnClickBack()
    {
        HomeScreen.Current.Mode = HomeScreen.ModeT.Home;
    }

    /// <summary>
    /// When logged out, the import runs only after a successful login through a new dialog. If a
    /// login dialog is already open, the click does nothing, and cancelling the dialog leaves the
    /// import undone.
    /// </summary>
    void OnClickImport()
    {
        if (false == PriviNexManager.Instance.IsLoggedIn)
        {
            if (null == LogInDialog.current)
            {
                LogInDialog logInDialog = LogInDialog.Instantiate();
                logInDialog.onSuccessLogIn += () => { _HandleImport(); };
                logInDialog.onCancel += () => { };
            }
        }
        else
        {
            _HandleImport();
        }
    }

    /// <summary>
    /// On a successful import, the download count on the cached detail object is raised by one and
    /// the home screen is closed. A failed import leaves both untouched.
    /// </summary>
    void _HandleImport()
    {
        BLMUserModelDetail modelDetail = HomeScreen.Current.CurrentModelDetail;
        if (GalleryItemManager.Instance.ImportModel(modelDetail))
        {
            modelDetail.nDownCnt++;
            HomeScreen.Current.HandleClose(false);
        }
    }

    /// <summary>
    /// Runs every time the page is shown, so each show rebuilds the contents from the current model
    /// detail. On the first activation Unity calls this before Start, which builds the description
    /// a second time.
    /// </summary>
    void OnEnable()
    {
        UpdateContents();
    }

    /// <summary>
    /// Polls each loading thumbnail every frame. Once GalleryItemManager reports its thumbnail URL
    /// ready, the real texture replaces the placeholder, loading is cleared and a relayout is
    /// requested, because the sizes may change.
    /// </summary>
    void Update()
    {
        foreach (var item in blmImageWithThumbToThumbnailTextureDic)
        {
            if (item.Value.IsOnLoading && GalleryItemManager.Instance.IsReadyToImage(item.Value.blmImageWithThumb.dmThumbnail.url))
            {
                item.Value.SetTexture(GalleryItemManager.Instance.GetImageForModelDetail(item.Value.blmImageWithThumb.dmThumbnail.url));
                item.Value.IsOnLoading = false;
                isNeedToResetThumbnailScroll = true;
            }
        }

        // Reposition runs before ResetPosition so the scroll view resets against the new thumbnail
        // layout.
        if (isNeedToResetThumbnailScroll)
        {
            isNeedToResetThumbnailScroll = false;
            m_Flow_Thumbnails.Reposition();
            m_ScrollView_Thumbnails.ResetPosition();
        }
    }

    /// <summary>
    /// Moves the highlight to the clicked thumbnail and shows its full image, not the thumbnail, in
    /// the preview. The preview keeps its width and takes the image's aspect ratio, and the
    /// thumbnail widget is made equally tall. For example, a 400-wide preview showing an 800 by 600
    /// image becomes 300 high.
    /// </summary>
    void HandleOnClickThumbnail(BLMImageWithThumb blmImageWithThumb)
    {
        foreach(var item in blmImageWithThumbToThumbnailTextureDic)
        {
            item.Value.SetHighLight(false);
        }

        blmImageWithThumbToThumbnailTextureDic[blmImageWithThumb].SetHighLight(true);

        m_Texture_Preview.mainTexture = GalleryItemManager.Instance.GetImageForModelDetail(blmImageWithThumb.dmImage.url);
        float newHeight = (float)m_Texture_Preview.width / m_Texture_Preview.mainTexture.width * m_Texture_Preview.mainTexture.height;
        m_Widget_Thumbnails.height = m_Texture_Preview.height = Mathf.FloorToInt(newHeight);

        Vector3 posBefore = m_Widget_ModelInfoArea.transform.localPosition;
        // The info area sits at 154 minus the preview height, so a 300-high preview moves it to y
        // -146; x stays at -16.
        m_Widget_ModelInfoArea.transform.localPosition = new Vector3(-16, 154 - m_Texture_Preview.height);
        // deltaY is negative when the info area moved down, meaning the new preview is taller. The
        // main scroll bar value is then raised by that distance as a fraction of the scrollable
        // range (content bottom minus view height). For example, a move of 50 with bottomY 1000
        // and a 600-high area adds 0.125.
        float deltaY = posBefore.y - m_Widget_ModelInfoArea.transform.localPosition.y;
        if (0 > deltaY)
        {
            float bottomY = m_Widget_ModelDescriptionArea.height - m_Widget_ModelDescriptionArea.transform.localPosition.y;
            m_ScrollView.verticalScrollBar.value -= deltaY / (bottomY - m_ScrollViewArea.height);
        }

        // When the preview is taller than the thumbnail flow, the thumbnail scroll goes back to
        // the top.
        if (m_Texture_Preview.height > m_Flow_Thumbnails.height)
        {
            m_ScrollView_Thumbnails.verticalScrollBar.value = 0;
        }

        // Bounds are recomputed after the layout change so the scroll view clamps to the new
        // content size.
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdatePosition();
    }

    /// <summary>
    /// Destroys the old thumbnail widgets and refills the map with one widget per entry of
    /// arrImages, in order. Thumbnails already cached get their texture now; the rest show the
    /// loading placeholder and are flagged so Update fills them in later. Only the first entry
    /// starts highlighted. An entry present twice in arrImages would make Dictionary.Add throw.
    /// </summary>
    void UpdateThumbnails(BLMUserModelDetail modelDetail)
    {
        NGUITools.DestroyChildren(m_Flow_Thumbnails.transform);
        blmImageWithThumbToThumbnailTextureDic.Clear();
        foreach (var item in modelDetail.arrImages)
        {
            GameObject obj = Instantiate(m_Prefab_ThumbnailTexture);
            m_Flow_Thumbnails.AddChild(obj.transform);
            obj.transform.localScale = Vector3.one;

            HomeScreen_ThumbnailTexture component = obj.GetComponent<HomeScreen_ThumbnailTexture>();
            component.blmImageWithThumb = item;
            if (GalleryItemManager.Instance.IsReadyToImage(item.dmThumbnail.url))
            {
                component.SetTexture(GalleryItemManager.Instance.GetImageForModelDetail(item.dmThumbnail.url));
                component.IsOnLoading = false;
            }
            else
            {
                component.SetTexture(DefaultThumbnailTextureForLoading);
                component.IsOnLoading = true;
            }

            if (0 == blmImageWithThumbToThumbnailTextureDic.Count)
            {
                component.SetHighLight(true);
            }

            blmImageWithThumbToThumbnailTextureDic.Add(item, component);
            component.onClick += HandleOnClickThumbnail;
        }

        isNeedToResetThumbnailScroll = true;
    }

    /// <summary>
    /// Import starts disabled and is enabled only for downloadable models or the user's own. With
    /// no home screen or no current model the method returns early, leaving the earlier labels in
    /// place.
    /// </summary>
    void UpdateContents()
    {
        m_Button_Import.SetState(SBButtonColor.State.Disabled, false);
        m_Button_Import.enabled = false;
        if (null == HomeScreen.Current)
        {
            return;
        }

        BLMUserModelDetail modelDetail = HomeScreen.Current.CurrentModelDetail;
        if (null == modelDetail)
        {
            return;
        }

        UpdateThumbnails(modelDetail);
        if (modelDetail.bDownloadable || modelDetail.isMine)
        {
            m_Button_Import.SetState(SBButtonColor.State.Normal, false);
            m_Button_Import.enabled = true;
        }

        m_ScrollView.ResetPosition();

        // The title is widened to 544 before UpdateNGUIText, so the measurement is taken against
        // that width. The label then shrinks to its printed width, and the creator label is placed
        // 10 pixels to its right.
        m_Label_Title.width = 544;
        m_Label_Title.text = modelDetail.strModelName;
        m_Label_Creator.text = modelDetail.dmUserBuilder.dmUser.skUsername;

        m_Label_Title.UpdateNGUIText();
        Vector2 resultSize = NGUIText.CalculatePrintedSize(m_Label_Title.text, false);
        m_Label_Title.width = Mathf.CeilToInt(resultSize.x);
        m_Label_Creator.transform.localPosition = m_Label_Title.transform.localPosition + new Vector3(m_Label_Title.width + 10, 0, 0);

        // Uses the same aspect-ratio sizing and info-area placement as HandleOnClickThumbnail,
        // here with the model's main image.
        m_Texture_Preview.mainTexture = GalleryItemManager.Instance.GetImageForModelDetail(modelDetail.dmMainImage.url);
        float newHeight = (float)m_Texture_Preview.width / m_Texture_Preview.mainTexture.width * m_Texture_Preview.mainTexture.height;
        m_Widget_Thumbnails.height = m_Texture_Preview.height = Mathf.FloorToInt(newHeight);
        m_Widget_ModelInfoArea.transform.localPosition = new Vector3(-16, 154 - m_Texture_Preview.height);

        // A missing publish time counts as 0. That case, or a status of 0 or 2, uses the creation
        // time and the Uploaded wording.
        long publishTick = (null == modelDetail.udtPublish) ? 0 : (long)modelDetail.udtPublish;
        
        if (0 == publishTick || 2 == modelDetail.statusModel || 0 == modelDetail.statusModel)
        {
            m_Label_PublishDate.text = string.Format("Uploaded on {0}", GenerateDateString(modelDetail.udtCreate));
        }
        else
        {
            // Server and publish times are in milliseconds, and multiplying by 10000 turns them
            // into TimeSpan ticks. Above 1 day, weeks is days / 7: over 4 weeks prints the full
            // date, 2 to 4 weeks prints weeks, and anything less prints days. So 10 days reads "10
            // days ago" and 20 days reads "2 weeks ago". With Days at 0 or 1, the Hours component
            // is shown, or the Minutes component when Hours is 0.
            TimeSpan timeSpan = TimeSpan.FromTicks((PriviNexAPIForGallery.Instance.ServerCurrentTick - publishTick) * 10000);
            if (1 < timeSpan.Days)
            {
                int weeks = timeSpan.Days / 7;
                if (4 < weeks)
                {
                    m_Label_PublishDate.text = string.Format("Published on {0}", GenerateDateString(publishTick));
                }
                else if (1 < weeks)
                {
                    m_Label_PublishDate.text = string.Format("Published {0} weeks ago", weeks);
                }
                else
                {
                    m_Label_PublishDate.text = string.Format("Published {0} days ago", timeSpan.Days);
                }
            }
            else if (0 < timeSpan.Hours)
            {
                m_Label_PublishDate.text = string.Format("Published {0} hours ago", timeSpan.Hours);
            }
            else
            {
                m_Label_PublishDate.text = string.Format("Published {0} minutes ago", timeSpan.Minutes);
            }
        }

        m_Label_ViewCnt.text = modelDetail.nViewCnt.ToString();
        m_Label_LikesCount.text = modelDetail.nLikesCnt.ToString();
        // The liked state is read from the basic list entry, not from the detail.
        if (HomeScreen.Current.CurrentModelBasic.bIsLiked)
        {
            m_Button_Liked.SetState(SBButtonColor.State.Pressed, true);
        }
        else
        {
            m_Button_Liked.SetState(SBButtonColor.State.Normal, true);
        }
        m_Label_DownloadsCount.text = modelDetail.nDownCnt.ToString();

        // The counters are right-aligned in a chain: downloads keeps its right anchor, likes ends
        // 30 pixels left of downloads, and views ends 30 pixels left of likes. Each label first
        // gets a 40-wide box and is refreshed so UpdateNGUIText loads its font, then its left
        // anchor becomes right minus printed width. For example, with downloads right at -20 and
        // text 25 wide, its left is -45 and likes ends at -75.
        m_Label_DownloadsCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_DownloadsCount.rightAnchor.absolute - 40);
        m_Label_DownloadsCount.UpdateAnchors();
        m_Label_DownloadsCount.ProcessText();
        m_Label_DownloadsCount.UpdateNGUIText();
        resultSize = NGUIText.CalculatePrintedSize(m_Label_DownloadsCount.text, false);
        m_Label_DownloadsCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_DownloadsCount.rightAnchor.absolute - resultSize.x);
        m_Label_DownloadsCount.UpdateAnchors();

        m_Label_LikesCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_LikesCount.rightAnchor.absolute - 40);
        m_Label_LikesCount.UpdateAnchors();
        m_Label_LikesCount.ProcessText();
        m_Label_LikesCount.UpdateNGUIText();
        resultSize = NGUIText.CalculatePrintedSize(m_Label_LikesCount.text, false);
        // Likes has to be laid out after downloads because its right edge comes from the downloads
        // left anchor.
        m_Label_LikesCount.rightAnchor.absolute = m_Label_DownloadsCount.leftAnchor.absolute - 30;
        m_Label_LikesCount.leftAnchor.absolute = Mathf.FloorToInt(m_Label_LikesCount.rightAnchor.absolute - resultSize.x);
        m_Label_LikesCount.UpdateAnchors();

        m_Label_ViewCnt.leftAnchor.absolute = Mathf.FloorToInt(m_Label_ViewCnt.rightAnchor.absolute - 40);
        m_Label_ViewCnt.UpdateAnchors();
        m_Label_ViewCnt.ProcessText();
        m_Label_ViewCnt.UpdateNGUIText();
        resultSize = NGUIText.CalculatePrintedSize(m_Label_ViewCnt.text, false);
        // Views likewise depends on the likes left anchor computed just above.
        m_Label_ViewCnt.rightAnchor.absolute = m_Label_LikesCount.leftAnchor.absolute - 30;
        m_Label_ViewCnt.leftAnchor.absolute = Mathf.FloorToInt(m_Label_ViewCnt.rightAnchor.absolute - resultSize.x);
        m_Label_ViewCnt.UpdateAnchors();

        // The [b] markup makes the three counts bold in NGUI's BBCode.
        m_Label_ModelInfo.text = string.Format("[b]{0}[/b] Parts, [b]{1}[/b] Lots, [b]{2}[/b] Colors", modelDetail.nItemsCnt, modelDetail.nLotsCnt, modelDetail.nColorsCnt);

        GenerateDescription();
    }

    /// <summary>
    /// Formats a millisecond time as month, day, year and 12-hour clock in US Eastern time. It
    /// takes off 5 hours, then adds one back when the date falls in the DST window computed here,
    /// and labels the result EDT or EST.
    /// </summary>
    string GenerateDateString(long udtTick)
    {
        // The tick is taken as milliseconds, so the DateTime starts in year 1 and adding the ticks
        // of Jan 1, 1970 moves it onto a 1970 base. A value of 0 therefore prints as Jan 1, 1970,
        // shifted by the offsets below.
        DateTime dt = new DateTime(udtTick * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        dt = dt.AddTicks(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks);
        dt = dt.AddHours(-5);

        bool isDST = false;
        int dayOfWeek = 0;
        switch (dt.DayOfWeek)
        {
            case DayOfWeek.Sunday: dayOfWeek = 0; break;
            case DayOfWeek.Monday: dayOfWeek = 1; break;
            case DayOfWeek.Tuesday: dayOfWeek = 2; break;
            case DayOfWeek.Wednesday: dayOfWeek = 3; break;
            case DayOfWeek.Thursday: dayOfWeek = 4; break;
            case DayOfWeek.Friday: dayOfWeek = 5; break;
            case DayOfWeek.Saturday: dayOfWeek = 6; break;
        }
        // The DST window works from months: December to February are standard time, April to
        // October are daylight time, and only March and November look at the week's Sunday.
        if (3 > dt.Month || 11 < dt.Month)
        {
            isDST = false;
        }
        else if (3 < dt.Month && 11 > dt.Month)
        {
            isDST = true;
        }
        else
        {
            // sundayOfWeekDay is the day of the month of the Sunday that starts the week. For example, on
            // Tuesday the 10th, dayOfWeek is 2 and sundayOfWeekDay is 8.
            int sundayOfWeekDay = dt.Day - dayOfWeek;
            if (3 == dt.Month)
            {
                // In March DST starts from the second Sunday, because a Sunday on day 8 to 14 is
                // the second one of the month.
                isDST = (8 <= sundayOfWeekDay);
            }
            else
            {
                // In November, DST holds only while the week's Sunday has not yet been reached
                // this month (sundayOfWeekDay of 0 or less), that is, before the first Sunday.
                isDST = (0 >= sundayOfWeekDay);
            }
        }

        // The window is checked on the standard-time value, so the hour added here can cross
        // midnight and change the printed day.
        if (isDST)
        {
            dt = dt.AddHours(1);
        }
        string monthString = string.Empty;
        switch (dt.Month)
        {
            case 1: monthString = "Jan"; break;
            case 2: monthString = "Feb"; break;
            case 3: monthString = "Mar"; break;
            case 4: monthString = "Apr"; break;
            case 5: monthString = "May"; break;
            case 6: monthString = "Jun"; break;
            case 7: monthString = "Jul"; break;
            case 8: monthString = "Aug"; break;
            case 9: monthString = "Sep"; break;
            case 10: monthString = "Oct"; break;
            case 11: monthString = "Nov"; break;
            case 12: monthString = "Dec"; break;
        }
        // Hours 12 to 23 print minus 12 with PM, so hour 14 shows as 02 PM; hours and minutes are
        // padded to two digits.
        return string.Format("{0} {1}, {2}, {3:D2}:{4:D2}{5} {6}", monthString, dt.Day, dt.Year, 12<=dt.Hour? dt.Hour-12: dt.Hour, dt.Minute, 12 <=dt.Hour? "PM":"AM", isDST? "EDT" : "EST");
    }

    /// <summary>
    /// Walks the children of parentNode in order, carrying a pen position (xOffset, with yOffset
    /// falling as lines go down) and returning the end position through the out parameters. Element
    /// nodes with children recurse with their tag added to parentTags. A p tag is not added and
    /// only starts a new line when the pen is away from the origin. Text leaves become labels
    /// styled by all their ancestor tags, and br moves to a new line.
    /// </summary>
    void GenerateContents(HtmlNode parentNode, int xOffset, int yOffset, out int xOffset_out, out int yOffset_out, List<HtmlNode> parentTags)
    {
        string tag = string.Empty;
        foreach (var item in parentTags)
        {
            tag += item.Name + ",";
        }

        UILabel resultLabel = null;
        GameObject obj = null;
        bool isALink = false;
        string urlOfALink = string.Empty;

        xOffset_out = xOffset;
        yOffset_out = yOffset;
        foreach (var item in parentNode.ChildNodes)
        {
            obj = null;
            resultLabel = null;
            if (item.HasChildNodes)
            {
                List<HtmlNode> newParentTags = new List<HtmlNode>();
                if (null != parentTags)
                {
                    newParentTags.AddRange(parentTags);
                }

                switch (item.Name)
                {
                    case "p":
                        if (0 != xOffset || 0 != yOffset)
                        {
                            xOffset = 0;
                            yOffset -= NewLineHeight;
                        }
                        break;
                    default:
                        newParentTags.Add(item);
                        break;
                }

                // The child's end position becomes this level's position, so siblings continue
                // where the nested content stopped.
                GenerateContents(item, xOffset, yOffset, out xOffset_out, out yOffset_out, newParentTags);
                xOffset = xOffset_out;
                yOffset = yOffset_out;
            }
            else
            {
                switch (item.Name)
                {
                    case "#text":
                        int fontSize = 12;
                        bool isBold = false;
                        Dictionary<string, string> styleParamDic = new Dictionary<string, string>();
                        // Ancestor tags are applied from outermost to innermost, so inner sizes
                        // and style values overwrite outer ones. h1 and any unlisted tag each
                        // start a new line, and an unlisted tag resets the size to 12. This loop
                        // runs before the empty-text check, so whitespace-only text under such
                        // tags still moves the pen down.
                        foreach (var item2 in parentTags)
                        {
                            switch (item2.Name)
                            {
                                case "h1":
                                    xOffset = 0;
                                    yOffset -= NewLineHeight;
                                    fontSize = 16;
                                    break;
                                case "font":
                                    IEnumerable<HtmlAttribute> attributes = item2.GetAttributes();
                                    if (null != attributes)
                                    {
                                        foreach (var item3 in attributes)
                                        {
                                            if ("size" == item3.Name)
                                            {
                                                // The size attribute of a font tag is used directly
                                                // as the pixel size.
                                                fontSize = int.Parse(item3.Value);
                                            }
                                        }
                                    }
                                    break;
                                case "b":
                                    isBold = true;
                                    break;
                                case "strong":
                                    isBold = true;
                                    ParseAttribute(item2, styleParamDic);
                                    break;
                                case "a":
                                    IEnumerable<HtmlAttribute> attributes2 = item2.GetAttributes();
                                    if (null != attributes2)
                                    {
                                        foreach (var item3 in attributes2)
                                        {
                                            if ("href" == item3.Name)
                                            {
                                                // Only an a element with an href makes the text a
                                                // link.
                                                isALink = true;
                                                urlOfALink = item3.Value;
                                            }
                                        }
                                    }
                                    break;
                                case "span":
                                    ParseAttribute(item2, styleParamDic);
                                    break;
                                default:
                                    xOffset = 0;
                                    yOffset -= NewLineHeight;
                                    fontSize = 12;
                                    break;
                            }
                        }

                        if (string.IsNullOrEmpty(item.InnerText.Trim()))
                        {
                            break;
                        }

                        // A collected font-weight of exactly "bold" also makes the text bold.
                        isBold = isBold || ((styleParamDic.ContainsKey("font-weight")) && ("bold" == styleParamDic["font-weight"]));

                        string tmpString;
                        if (styleParamDic.TryGetValue("font-size", out tmpString))
                        {
                            if (tmpString.EndsWith("em"))
                            {
                                // em and % are scaled from a 12 px base. For example, 150% gives
                                // 18 and 2em gives 24. The em value may be fractional.
                                fontSize = (int)(12 * float.Parse(tmpString.Substring(0, tmpString.IndexOf("em")), CultureInfo.InvariantCulture));
                            }
                            else if (tmpString.EndsWith("%"))
                            {
                                fontSize = (int)((12 * int.Parse(tmpString.Substring(0, tmpString.IndexOf("%")))) / 100.0f);
                            }
                            else if (tmpString.EndsWith("px"))
                            {
                                // px values are used as given, so 14px gives 14.
                                fontSize = int.Parse(tmpString.Substring(0, tmpString.IndexOf("px")));
                            }
                        }

                        // UpdateNGUIText loads this label's font, size and width into NGUIText, so
                        // the measurements below use them. resultLabelHeight is the height of one
                        // line in that setup.
                        resultLabel = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize);
                        resultLabel.UpdateNGUIText();
                        int resultLabelHeight = Mathf.RoundToInt(NGUIText.CalculatePrintedSize(" ", false).y);
                        Vector2 resultSize = NGUIText.CalculatePrintedSize(item.InnerText, true);
                        // If the whole text fits on one line from the current pen x, it becomes a
                        // single label and the pen moves past its width.
                        if (resultLabelHeight == Mathf.RoundToInt(resultSize.y))
                        {
                            SetLabel(resultLabel, item.InnerText, isALink, urlOfALink, styleParamDic);
                            resultLabel.width = Mathf.CeilToInt(resultSize.x);
                            resultLabel.height = Mathf.CeilToInt(resultSize.y);
                            resultLabel.ProcessText();
                            xOffset += resultLabel.width;
                        }
                        else
                        {
                            // Otherwise words are added one at a time while the text still fits on
                            // the current line; zero-height candidates, such as empty pieces from
                            // double spaces, are accepted. The fitted part fills the rest of this
                            // line, and the label is left empty when not even the first word fits.
                            string[] contentsOfParagraph = item.InnerText.Split(' ');
                            string tempString = null;
                            for (int i = 0; i < contentsOfParagraph.Length; i++)
                            {
                                string candidateString = (null == tempString) ? contentsOfParagraph[i] : tempString + " " + contentsOfParagraph[i];
                                resultSize = NGUIText.CalculatePrintedSize(candidateString, false);
                                if (0 != Mathf.RoundToInt(resultSize.y))
                                {
                                    if (resultLabelHeight != Mathf.RoundToInt(resultSize.y))
                                    {
                                        break;
                                    }
                                }
                                tempString = candidateString;
                            }

                            if (null != tempString)
                            {
                                resultSize = NGUIText.CalculatePrintedSize(tempString, false);
                                SetLabel(resultLabel, tempString, isALink, urlOfALink, styleParamDic);
                                resultLabel.width = Mathf.CeilToInt(resultSize.x);
                                resultLabel.height = Mathf.CeilToInt(resultSize.y);
                                resultLabel.ProcessText();
                            }
                            else
                            {
                                resultLabel.text = string.Empty;
                            }

                            xOffset = 0;
                            yOffset -= NewLineHeight;
                            // The remainder starts after the fitted part and the single space that
                            // followed it; with nothing fitted it is the whole text.
                            string restString = item.InnerText.Substring((null == tempString)? 0 : tempString.Length + 1);
                            resultLabel = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize);
                            resultLabel.UpdateNGUIText();
                            resultSize = NGUIText.CalculatePrintedSize(restString, true);
                            int restStringHeight = Mathf.RoundToInt(resultSize.y);
                            // When the remainder needs more than one line, words are added while
                            // the candidate stays shorter than the whole remainder, so this block
                            // holds every line but the last. For a three-line remainder, the first
                            // two lines go in the block. It becomes one wrapped label as wide as
                            // the area, and the last line gets its own label one line step lower.
                            if (resultLabelHeight < restStringHeight)
                            {
                                string firstLineOfRestString = null;
                                contentsOfParagraph = restString.Split(' ');
                                for (int i = 0; i < contentsOfParagraph.Length; i++)
                                {
                                    string candidateString = (null == firstLineOfRestString) ? contentsOfParagraph[i] : firstLineOfRestString + " " + contentsOfParagraph[i];
                                    resultSize = NGUIText.CalculatePrintedSize(candidateString, true);
                                    if (restStringHeight > Mathf.RoundToInt(resultSize.y))
                                    {
                                        firstLineOfRestString = candidateString;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                SetLabel(resultLabel, firstLineOfRestString, isALink, urlOfALink, styleParamDic);
                                resultSize = NGUIText.CalculatePrintedSize(firstLineOfRestString, true);
                                resultLabel.width = m_Widget_ModelDescriptionArea.width - xOffset;
                                resultLabel.height = fontSize;
                                resultLabel.ProcessText();
                                restString = restString.Substring(firstLineOfRestString.Length + 1);
                                xOffset = 0;
                                yOffset -= NewLineHeight;
                                resultLabel = InstantiateLable(isALink, isBold, xOffset, yOffset, fontSize);
                                resultLabel.UpdateNGUIText();
                            }

                            // The final piece is sized to its printed width and the pen moves past
                            // it, so following inline text continues on the same row.
                            resultSize = NGUIText.CalculatePrintedSize(restString, false);
                            SetLabel(resultLabel, restString, isALink, urlOfALink, styleParamDic);
                            resultLabel.width = Mathf.CeilToInt(resultSize.x);
                            resultLabel.height = Mathf.CeilToInt(resultSize.y);
                            resultLabel.ProcessText();
                            xOffset += resultLabel.width;
                        }
                        break;
                    case "br":
                        // A br only moves the pen to the start of the next line and creates no
                        // label.
                        yOffset -= NewLineHeight;
                        xOffset = 0;
                        break;
                    default:
                        break;
                }
            }
        }

        xOffset_out = xOffset;
        yOffset_out = yOffset;
    }

    /// <summary>
    /// Reads the style attribute as semicolon-separated name:value pairs into styleParamDic,
    /// trimming both sides. Pieces without a colon are skipped, and only the text between the first
    /// and second colon is kept. For example, "color: red; font-size:14px" adds color=red and
    /// font-size=14px. Later values for the same name replace earlier ones.
    /// </summary>
    void ParseAttribute(HtmlNode tag, Dictionary<string, string> styleParamDic)
    {
        IEnumerable<HtmlAttribute> attributes = tag.GetAttributes();
        if (null != attributes)
        {
            foreach (var item3 in attributes)
            {
                if ("style" == item3.Name)
                {
                    string[] tmpArray = item3.Value.Split(';');
                    foreach (var item4 in tmpArray)
                    {
                        string[] tmpArray2 = item4.Split(':');
                        if (1 < tmpArray2.Length)
                        {
                            styleParamDic[tmpArray2[0].Trim()] = tmpArray2[1].Trim();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the text, wrapping links in NGUI [url] markup with the hyperlink color. It then
    /// applies at most one style, checking color first, then font-style, font-family and
    /// line-height, and using only the first key present. An italic font-style wraps the text in
    /// [u] markup, and line-height changes nothing.
    /// </summary>
    void SetLabel(UILabel label, string contents, bool isALink, string urlOfALink, Dictionary<string, string> styleParamDic)
    {
        if (isALink)
        {
            label.text = string.Format("[url={0}]{1}[/url]", urlOfALink, contents);
            label.color = ColorLibrary.Instance.HyperLink; ;
        }
        else
        {
            label.text = contents;
        }

        string tmpString;
        if (styleParamDic.TryGetValue("color", out tmpString))
        {
            Color c;
            if (tmpString.ToLower().StartsWith("rgb("))
            {
                // An rgb(r,g,b) value is cut between "rgb(" and ")" and each part is scaled from
                // 0..255, so rgb(255,128,0) gives about (1, 0.5, 0). Other values go to
                // ColorUtility, and if that fails the label keeps its color, which for links is
                // the hyperlink color.
                tmpString = tmpString.Substring(4, tmpString.IndexOf(')') - 4);
                string[] rgbsAsString = tmpString.Split(',');
                c = new Color(int.Parse(rgbsAsString[0]) / 255.0f, int.Parse(rgbsAsString[1]) / 255.0f, int.Parse(rgbsAsString[2]) / 255.0f);
            }
            else
            {
                if (false == ColorUtility.TryParseHtmlString(tmpString, out c))
                {
                    c = label.color;
                }
            }
            label.color = c;
        }
        else if (styleParamDic.TryGetValue("font-style", out tmpString))
        {
            if (tmpString.Contains("italic"))
            {
                label.text = string.Format("[u]{0}[/u]", label.text);
            }
        }
        else if (styleParamDic.TryGetValue("font-family", out tmpString))
        {
            Ins_FontManager.Instance.ChangeFontForLabel(label, tmpString, label.fontStyle, label.fontSize);
        }
        else if (styleParamDic.TryGetValue("line-height", out tmpString))
        {

        }
    }

    /// <summary>
    /// Creates a label from one of four prefabs chosen by link and bold, parented to the
    /// description area at the pen position. Its width is the space left on the row, so wrap
    /// measurements made after UpdateNGUIText reflect the rest of the current line. The
    /// single-space text gives a line that can be measured.
    /// </summary>
    UILabel InstantiateLable(bool isALink, bool isBold, int xOffset, int yOffset, int fontSize)
    {
        GameObject obj = null;
        if (false == isALink)
        {
            if (isBold)
            {
                obj = Instantiate(m_Prefab_LabelBold);
            }
            else
            {
                obj = Instantiate(m_Prefab_LabelMedium);
            }
        }
        else
        {
            if (isBold)
            {
                obj = Instantiate(m_Prefab_LinkBold);
            }
            else
            {
                obj = Instantiate(m_Prefab_LinkMedium);
            }
        }
        UILabel resultLabel = obj.GetComponent<UILabel>();
        obj.transform.SetParent(m_Widget_ModelDescriptionArea.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(xOffset, yOffset);
        resultLabel.width = m_Widget_ModelDescriptionArea.width - xOffset;
        resultLabel.height = fontSize;
        resultLabel.text = " ";
        resultLabel.fontSize = fontSize;
        return resultLabel;
    }

    /// <summary>
    /// Groups the description's children into rows by equal local y, in child order. In each row,
    /// shorter widgets move down by their difference from the tallest, and every widget also moves
    /// down by the extra height built up from earlier rows. Each row adds its tallest height minus
    /// NewLineHeight to that total, which is returned. Example: a row with heights 12 and 16 moves
    /// the 12 one down 4 and adds 4, so the next row shifts 4 further down.
    /// </summary>
    int AlineContents()
    {
        float beforeHeight = 0;
        int maxHeightAcc = 0;
        List<Transform> underAline = new List<Transform>();
        for (int i = 0; i < m_Widget_ModelDescriptionArea.transform.childCount; i++)
        {
            Transform tr = m_Widget_ModelDescriptionArea.transform.GetChild(i);
            if (0 == i)
            {
                beforeHeight = tr.localPosition.y;
            }
            else if (beforeHeight != tr.localPosition.y)
            {
                int maxHeight = 0;
                foreach (var item in underAline)
                {
                    int curHeight = item.GetComponent<UIWidget>().height;
                    if (curHeight > maxHeight)
                    {
                        maxHeight = curHeight;
                    }
                }
                foreach (var item in underAline)
                {
                    var widget = item.GetComponent<UIWidget>();
                    widget.transform.localPosition = new Vector3(widget.transform.localPosition.x, widget.transform.localPosition.y - (maxHeight - widget.height) - maxHeightAcc, widget.transform.localPosition.z);
                }

                maxHeightAcc += maxHeight - NewLineHeight;
                underAline.Clear();

                beforeHeight = tr.localPosition.y;
            }

            underAline.Add(tr);
        }

        // The last row has no following row to trigger it, so the same steps run for it here.
        if (0 != underAline.Count)
        {
            int maxHeight = 0;
            foreach (var item in underAline)
            {
                int curHeight = item.GetComponent<UIWidget>().height;
                if (curHeight > maxHeight)
                {
                    maxHeight = curHeight;
                }
            }
            foreach (var item in underAline)
            {
                var widget = item.GetComponent<UIWidget>();
                widget.transform.localPosition = new Vector3(widget.transform.localPosition.x, widget.transform.localPosition.y - (maxHeight - widget.height) - maxHeightAcc, widget.transform.localPosition.z);
            }

            maxHeightAcc += maxHeight - NewLineHeight;
            underAline.Clear();
        }
        return maxHeightAcc;
    }

    /// <summary>
    /// Rebuilds the description after clearing the old labels, using only the first content entry;
    /// with no content entries the area stays empty and its height is unchanged. The text is
    /// HTML-decoded before parsing. The area's height becomes the depth the pen reached plus the
    /// extra row height from AlineContents. It expects HomeScreen.Current and its
    /// CurrentModelDetail to be set.
    /// </summary>
    void GenerateDescription()
    {
        NGUITools.DestroyChildren(m_Widget_ModelDescriptionArea.transform);
        BLMUserModelDetail modelDetail = HomeScreen.Current.CurrentModelDetail;
        if (0 == modelDetail.arrContents.Length)
        {
            return;
        }
        string html = modelDetail.arrContents[0].strDescription;
        html = RestSharp.Contrib.HttpEncoder.HtmlDecode(html);
        HtmlDocument doc = new HtmlDocument();

        doc.LoadHtml(html);

        int xOffset_end, yOffset_end;
        GenerateContents(doc.DocumentNode, 0, 0, out xOffset_end, out yOffset_end, new List<HtmlNode>());

        yOffset_end -= AlineContents();

        m_Widget_ModelDescriptionArea.height = -yOffset_end;
    }

    /// <summary>
    /// Hooks up both back buttons and the import button. The description build here repeats the one
    /// OnEnable ran on first activation.
    /// </summary>
    void Start()
    {
        EventDelegate.Add(m_Button_Back.onClick, OnClickBack);
        EventDelegate.Add(m_Button_BottomGoBack.onClick, OnClickBack);
        EventDelegate.Add(m_Button_Import.onClick, OnClickImport);

        GenerateDescription();
    }
}
