/*
 * Holds the instruction-book model of one LDraw file: an ordered list of pages whose slots carry
 * steps or other items, plus page setup, global style, shared content items, image resources and
 * custom layouts. Data comes in from saved XML through InitWithByteArray, which first moves text
 * stored inside slots up into a ContentItems section, or from the model through InitWithLDrawFile,
 * which makes one page per serialized step. write produces XML again and can move content items
 * back into slots for the older layout. UpdateFromLDrawStep reconciles existing pages with the
 * current step order. The template, pull, push and callout operations regroup slots across runs of
 * pages that can take a template, mostly as a Simulate method that measures the affected range
 * followed by a method that rewrites m_pageDataList and raises onPageDataChanged. Step numbering,
 * callout state and step item data live in the shared IStepItemDataService instance, which several
 * methods read and rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;
using UnityEngine.Networking;
using Script.Services;
using Script.InstructionMaker.DataV2;

public class Ins_InsData {
	/// <summary>
	/// Name of the document element that InitWithByteArray reads, writeToXMLDocument writes and the
	/// format converters look up; renaming it would make previously saved files load with no
	/// settings or pages.
	/// </summary>
	private const string k_RootNodeName = "Instruction";
	/// <summary>
	/// Name of the single element under the root that holds one Page child per page;
	/// ClonePageItemDataList also uses it as its temporary wrapper element.
	/// </summary>
	private const string k_PagesNodeName = "Pages";

	/// <summary>
	/// Emptied by Clear and rebuilt from this object's current state by ReBuildImageResources.
	/// </summary>
	private Script.InstructionMaker.InsImageResourceCollection _imageResources = new Script.InstructionMaker.InsImageResourceCollection();
	/// <summary>
	/// Set by both Init methods; SaveVersion and IsOlderThan read through it, so one of those calls
	/// has to run first.
	/// </summary>
	private LDrawFile m_ldrawFile = null;

	/// <summary>
	/// Contains all the <see cref="IContentItemData"/> that are shared among pages of the <see cref="LoadedFile"/>
	/// </summary>
	public Script.InstructionMaker.DataV2.IContentItemCollectionData ContentItemCollectionData { get; private set; }

	/// <summary>
	/// Starts as the constructor's default and is replaced only when loaded XML has exactly one
	/// GlobalSetting containing exactly one PageSetup.
	/// </summary>
	private Ins_PageSetupData m_pageSetupData = null;
	private Ins_StyleData m_styleData = null;

	public delegate void VoidDelegate();
	/// <summary>
	/// Raised through NotifyPageDataChanged after the template, pull, push and callout operations
	/// rewrite the page list; stays null while nobody subscribes.
	/// </summary>
	public VoidDelegate onPageDataChanged = null;

	/// <summary>
	/// Handed out as the live list through BackgroundColorListForSubmodelPreview, so callers add to
	/// it directly; Clear empties it.
	/// </summary>
	private List<Color> m_backgroundColorListForSubmodelPreview = new List<Color>();

	/// <summary>
	/// Every page created in this class goes through this factory with this object passed in, so
	/// pages know their owner from creation.
	/// </summary>
	private readonly Ins_PageItemData.Factory _pageItemDataFactory;

	/// <summary>
	/// All custom layouts for the current LDrawFile.
	/// </summary>
	private Dictionary<string, Ins_CustomLayoutData> m_customLayoutIdToData = new Dictionary<string, Ins_CustomLayoutData>();

	/// <summary>
	/// Both factories come from the container. The content item collection is created with this
	/// object as its owner, and the default style and page setup stay until InitWithByteArray finds
	/// replacements in the file.
	/// </summary>
	public Ins_InsData(
			Script.InstructionMaker.DataV2.ContentItemCollectionData.Factory contentItemsFactory,
		   Ins_PageItemData.Factory pageItemDataFactory) {
		_pageItemDataFactory = pageItemDataFactory;
		ContentItemCollectionData = contentItemsFactory.Create(this);
		m_styleData = new Ins_StyleData();
		m_pageSetupData = new Ins_PageSetupData();
	}

	public static Ins_InsData Current {
		get {
			// Returns null while no file is loaded, so callers must check before use.
			return LoadedFileService.Instance.LoadedFile != null ? LoadedFileService.Instance.LoadedFile.InsData : null;
		}
	}

	public Ins_StyleData StyleData {
		get {
			return m_styleData;
		}
		// Assigning the same instance does nothing; a different instance is stored and then told
		// to notify all its listeners, so views pick up every style value at once. A null value
		// would be stored and then dereferenced, so only non-null styles may be assigned.
		set {
			if (m_styleData == value) {
				return;
			}
			m_styleData = value;
			m_styleData.NotifyChangedAll();
		}
	}

	public Ins_PageSetupData PageSetupData {
		get {
			return m_pageSetupData;
		}
	}

	/// <summary>
	/// in pixels
	/// </summary>
	public int DocumentWidth {
		get {
			// The cast truncates toward zero, so a paper width of 793.7 pixels gives 793; the same
			// holds for DocumentHeight.
			return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).x;
		}
	}

	/// <summary>
	/// in pixels
	/// </summary>
	public int DocumentHeight {
		get {
			return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
		}
	}


	/// <summary>
	/// Page order here is book order; the index-based methods below read and rewrite this list in
	/// place.
	/// </summary>
	private List<Ins_PageItemData> m_pageDataList = new List<Ins_PageItemData>();

	public List<Ins_PageItemData> PageDataList {
		get {
			return m_pageDataList;
		}
		// Null empties the current list in place instead of dropping it. Otherwise the passed list
		// object itself becomes the page list, with no copy, and every page in it is re-pointed at
		// this object; UpdateFromLDrawStep hands over its freshly built list this way.
		set {
			if (value == null) {
				m_pageDataList.Clear();
			} else {
				m_pageDataList = value;
				for (int i = 0; i < m_pageDataList.Count; i++) {
					m_pageDataList[i].ParentInsData = this;
				}
			}
		}
	}

	public Color BackgroundColorForPartsList { get; set; }

	public List<Color> BackgroundColorListForSubmodelPreview {
		get {
			return m_backgroundColorListForSubmodelPreview;
		}
	}

	public Script.InstructionMaker.InsImageResourceCollection ImageResources {
		get {
			return _imageResources;
		}
	}

	/// <summary>
	/// Both Init methods replace the file's StudioFileInfo with one carrying the repository's
	/// version info whenever the repository returns one, so after loading this reports that
	/// version.
	/// </summary>
	public Version_Date SaveVersion {
		get {
			return m_ldrawFile.StudioFileInfo.Version.version;
		}
	}

	/// <summary>
	/// The null check covers the case with no subscribers, where invoking the delegate would throw.
	/// </summary>
	public void NotifyPageDataChanged() {
		if (onPageDataChanged != null) {
			onPageDataChanged();
		}
	}

	/// <summary>
	/// Resets pages, preview colors and image resources only; style, page setup, content items and
	/// custom layouts keep their values. Only InitWithLDrawFile calls it.
	/// </summary>
	private void Clear() {
		m_pageDataList.Clear();
		m_backgroundColorListForSubmodelPreview.Clear();
		_imageResources.Clear();
	}

	public void ReBuildImageResources() {
		_imageResources.ReBuildDic(this);
	}

	/// <summary>
	/// index 가 범위 밖이면 제일 뒤에 넣음. 
	/// </summary>
	/// <param name="newPageData"></param>
	/// <param name="index"></param>
	private void AddPageData(Ins_PageItemData newPageData, int index = -1) {
		// The parent is set before insertion so the page belongs to this model wherever it lands.
		// With three pages, index 1 puts the new page second, while index 3 or -1 appends it as
		// the fourth.
		newPageData.ParentInsData = this;

		if (index < 0 || index >= m_pageDataList.Count) {
			m_pageDataList.Add(newPageData);
		} else {
			m_pageDataList.Insert(index, newPageData);
		}
	}

	/// <summary>
	/// Loads a saved instruction document: the XML is upgraded, then global settings, pages,
	/// content items and custom layouts are read in that order. The page list is not cleared first,
	/// so pages are appended to any already present. An exception inside the parse is logged and
	/// stops reading at that point, keeping what was read so far, and the version update after the
	/// try still runs.
	/// </summary>
	public void InitWithByteArray(LDrawFile ldrawFile, byte[] bytes) {
		m_ldrawFile = ldrawFile;

		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, external DTDs or entities referenced by the file are not fetched while
		// loading.
		xmlDocument.XmlResolver = null;
		using (MemoryStream memoryStream = new MemoryStream(bytes)) {
			try {
				xmlDocument.Load(memoryStream);
				// The upgrade works on a clone and moves text items out of slots into
				// ContentItems, so the readers below see the newer layout whichever layout the
				// file was saved in.
				xmlDocument = ConvertOldFileToNewFormatV2(xmlDocument);

				XmlElement rootNode = xmlDocument.SelectSingleNode(k_RootNodeName) as XmlElement;
				XmlNodeList globalSettingsNodes = rootNode?.SelectNodes("GlobalSetting");
				// Zero or several GlobalSetting elements leave the constructor defaults in place;
				// the same exactly-one rule applies to PageSetup, GlobalStyle and Pages.
				if (globalSettingsNodes != null && globalSettingsNodes.Count == 1) {
					XmlElement globalSettingsNode = globalSettingsNodes.Item(0) as XmlElement;
					XmlNodeList pageSetupNodes = globalSettingsNode?.SelectNodes("PageSetup");
					if (pageSetupNodes != null && pageSetupNodes.Count == 1) {
						m_pageSetupData = new Ins_PageSetupData(pageSetupNodes.Item(0) as XmlElement);
					}
					XmlNodeList globalStyleNodes = globalSettingsNode?.SelectNodes("GlobalStyle");
					if (globalStyleNodes != null && globalStyleNodes.Count == 1) {
						m_styleData = new Ins_StyleData(this, globalStyleNodes.Item(0) as XmlElement);
					}
				}
				XmlNodeList pages = rootNode?.SelectNodes(k_PagesNodeName);
				if (pages != null && pages.Count == 1) {
					XmlNodeList pageNodes = (pages[0] as XmlElement)?.SelectNodes("Page");
					// When pageNodes is null the lifted comparison with a null count is false, so
					// the loop does not run.
					for (int i = 0; i < pageNodes?.Count; ++i) {
                        var newPageData = _pageItemDataFactory.Create(this);
                        newPageData.InitWithXml(pageNodes.Item(i) as XmlElement);
                        AddPageData(newPageData, -1);
                    }
				}

				XmlNode contentItemsNode = rootNode?.SelectSingleNode("ContentItems");
				if (contentItemsNode != null) {
					ContentItemCollectionData.InitWithXml(contentItemsNode as XmlElement);
				}

				XmlNodeList customLayoutNodes = rootNode?.SelectSingleNode("CustomLayouts")?.SelectNodes("CustomLayout");
				for (int i = 0; i < customLayoutNodes?.Count; ++i) {
					var customLayoutData = new Ins_CustomLayoutData(customLayoutNodes.Item(i) as XmlElement);
					// Dictionary.Add throws on a repeated layout id; the catch below logs it and
					// the remaining layouts are not read.
					m_customLayoutIdToData.Add(customLayoutData.id, customLayoutData);
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		// Swaps in a new StudioFileInfo carrying the repository's version while keeping the parts
		// database version and part count of the current one; skipped when the repository reports
		// no version.
		if(LocalRepository.Instance.getVersionInfo() != null){
			m_ldrawFile.StudioFileInfo =  new StudioFileInfo(){Version = LocalRepository.Instance.getVersionInfo() , PartsDBVersion = m_ldrawFile.StudioFileInfo.PartsDBVersion, PartCount = m_ldrawFile.StudioFileInfo.PartCount};			
		}
	}

	/// <summary>
	/// Builds the page list from scratch out of the model's steps: after Clear, one page built from
	/// a single slot per serialized step, in step order. The steps are serialized from ldrawFile
	/// against the first submodel of the file held by LoadedFileService, so that file must be
	/// loaded and have at least one submodel.
	/// </summary>
	public void InitWithLDrawFile(LDrawFile ldrawFile) {

        Clear();

		m_ldrawFile = ldrawFile;

		List<Ins_SerializedLDrawStep> steps = InstructionMaker.IStepItemDataService.Instance.SerializeSteps2(ldrawFile, LoadedFileService.Instance.LoadedFile.SubModels[0]);
		for (int i = 0; i < steps.Count; i++) {
			Ins_SerializedLDrawStep serializedStep = steps[i];
			var stepItemData = new Ins_StepItemData();
			stepItemData.SerializedStep = serializedStep;
			// A step with camera settings gets its own CameraControlInfo built from the step's
			// one; steps without keep the default.
			if (serializedStep.LDrawStep.CameraControlInfo != null) {
				stepItemData.CameraControlInfo = new CameraControlInfo(serializedStep.LDrawStep.CameraControlInfo);
			}
			var slotItemData = new Ins_SlotItemData(stepItemData);
            var newPageData = _pageItemDataFactory.Create(this);
            newPageData.Initialize(slotItemData);
            AddPageData(newPageData, -1);
		}

		if(LocalRepository.Instance.getVersionInfo() != null){
			m_ldrawFile.StudioFileInfo =  new StudioFileInfo(){Version = LocalRepository.Instance.getVersionInfo() , PartsDBVersion = m_ldrawFile.StudioFileInfo.PartsDBVersion, PartCount = m_ldrawFile.StudioFileInfo.PartCount};
		}
	}

	/// <summary>
	/// Writes the root, then GlobalSetting, Pages, ContentItems and CustomLayouts in that order,
	/// which is the order InitWithByteArray reads back. The root is appended straight to xmlDoc,
	/// and an XmlDocument accepts only one document element, so the document passed in must not
	/// have a root yet.
	/// </summary>
	public void writeToXMLDocument(XmlDocument xmlDoc) {
		var topNode = xmlDoc.CreateElement(k_RootNodeName);
		xmlDoc.AppendChild(topNode);

		writeGlobalSettingToXMLDocument(xmlDoc, topNode);

		var pages = xmlDoc.CreateElement(k_PagesNodeName);
		topNode.AppendChild(pages);

		foreach (Ins_PageItemData pageData in PageDataList) {
			pageData.WriteToXml(xmlDoc, pages);
		}

		ContentItemCollectionData.WriteToXml(xmlDoc, topNode);

		pages = xmlDoc.CreateElement("CustomLayouts");
		topNode.AppendChild(pages);

		// The set removes duplicate ids so a layout used by several pages is written once; only
		// pages whose Template equals 0 contribute their CustomLayoutId.
		HashSet<string> customLayoutIds = new HashSet<string>();
		for (int i = 0; i < m_pageDataList.Count; ++i) {
			if (m_pageDataList[i].Template != 0) continue;
			customLayoutIds.Add(m_pageDataList[i].CustomLayoutId);
		}
		foreach (var id in customLayoutIds) {
			Debug.Log(id);
			// Layout data from preferences wins and the copy loaded from the file is the fallback;
			// an id found in neither place is skipped without writing anything.
			Ins_CustomLayoutData layoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(id);
			// Custom Layout를 가져오는 순서는 이렇다.
			// 1. 설정에서 Custom LayoutData를 가져온다. 
			if (layoutData != null || m_customLayoutIdToData.TryGetValue(id, out layoutData)) {
				layoutData.WriteToXML(xmlDoc, pages);
			}
		}

	}

	private void writeGlobalSettingToXMLDocument(XmlDocument xmlDoc, XmlNode parentNode) {
		// Both settings are written into fresh elements and attached under a single GlobalSetting
		// node, matching the exactly-one rule used when loading.
		var globalSettingNode = xmlDoc.CreateElement("GlobalSetting");

		XmlNode pageSetup = xmlDoc.CreateElement("PageSetup");
		m_pageSetupData.WriteToXML(xmlDoc, pageSetup);
		globalSettingNode.AppendChild(pageSetup);

		XmlNode globalStyle = xmlDoc.CreateElement("GlobalStyle");
		m_styleData.WriteToXML(xmlDoc, globalStyle);
		globalSettingNode.AppendChild(globalStyle);

		parentNode.AppendChild(globalSettingNode);
	}

	/// <summary>
	/// With saveInOldFormat the written document is copied and content items that have a page or
	/// step parent are moved back into slots before serializing.
	/// </summary>
	public string write(bool saveInOldFormat = false) {
		var xmlDoc = new XmlDocument();
		writeToXMLDocument(xmlDoc);
		if(!saveInOldFormat){
			return xmlDoc.OuterXml;
		} else {
			return ConvertToOldFormatV1(xmlDoc).OuterXml;
		}
	}

	/// <summary>
	/// index 가 범위 밖이면 제일 뒤에 넣음.
	/// </summary>
	/// <param name="index"></param>
	public Ins_PageItemData AddNewEmptyPage(int index) {
        // Built from a default-constructed slot and placed with AddPageData, so an out-of-range
        // index appends; the new page is returned to the caller.
        var slotData = new Ins_SlotItemData();
        var pageData = _pageItemDataFactory.Create(this);
        pageData.Initialize(slotData);
        AddPageData(pageData, index);
        return pageData;
    }

	public void InsertEmptyPage(int index, Ins_PageItemData pageData) {
		// Inserts an existing page object without creating a new one, resetting its parent through
		// AddPageData.
		AddPageData(pageData, index);
	}

	public void RemoveEmptyPage(Ins_PageItemData pageData, bool rebuild = true) {

		// Removes the page by reference; with rebuild true the list is reconciled against the
		// loaded file's steps, which can move steps and renumber them. No change notification is
		// raised here.
		PageDataList.Remove(pageData);
		if (rebuild) {
			UpdateFromLDrawStep();
		}
	}

	/// <summary>
	/// LDrawModel 의 Step이 바뀌었을 때 주어진 LDrawModel 에 해당하는 Ins_PageItemData 를 업데이트 한다.
	/// </summary>
	/// <param name="ldrawFile"></param>
	public void UpdateFromLDrawStep(LDrawFile ldrawFile = null) {
		// With no argument, the file held by LoadedFileService is used.
		if (ldrawFile == null) {
			ldrawFile = LoadedFileService.Instance.LoadedFile;
		}

		List<Ins_SerializedLDrawStep> serializedStepList = InstructionMaker.IStepItemDataService.Instance.SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);
		List<Ins_PageItemData> pageDataList = PageDataList;

		// Stale callouts are dissolved first so their steps are no longer flagged IsStepInCallOut
		// and get placed as ordinary steps below; the returned flag is not needed here.
		RegenerateCalloutData(serializedStepList);

		// Pages are rebuilt into this new list in order and swapped in at the end.
		// currentStepIndex marks the first serialized step not yet matched to an existing slot, so
		// the scan over steps only moves forward.
		List<Ins_PageItemData> newPageDataList = new List<Ins_PageItemData>();
		int currentStepIndex = 0;
		int i;
		for (i = 0; i < pageDataList.Count; i++) {
			Ins_PageItemData pageData = pageDataList[i];
			bool needToRebuild = false;
			List<Ins_SlotItemData> newList = new List<Ins_SlotItemData>();
			var newContentItemDataList = new List<IContentItemData>();
			// The page's content items, found by its GUID, go to the first page created in its
			// place; the list is cleared after each hand-over so later pages do not get them
			// twice.
			if (ContentItemCollectionData.TryGetAllContentItemsForParent(pageData.GUID, out var guidItems)) {
				newContentItemDataList.AddRange(guidItems);
			}
			
			List<Ins_SerializedLDrawStep> newSerializedStepList = new List<Ins_SerializedLDrawStep>();
			for (int j = 0; j < pageData.SlotDataList.Count; ++j) {
				Ins_SlotItemData slotData = pageData.SlotDataList[j];
				// Non-step slots such as text or images are kept for the page; only the first step
				// slot starts the search below, which then walks the rest of the page itself.
				if (!slotData.IsForStep) {
					newList.Add(slotData);
					continue;
				}
				else {
					bool isFound = false;
					// Steps inside callouts are skipped. Steps passed over before the match are
					// new or moved steps that precede this page's first step, and they are
					// collected to be placed in front of the page.
					for (int step = currentStepIndex; step < serializedStepList.Count; ++step) {
						var stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStepList[step]);
						if (stepItemData.IsStepInCallOut) {
							continue;
						}
						if (slotData.StepItemData.SerializedStep != stepItemData.SerializedStep) {
							newSerializedStepList.Add(serializedStepList[step]);
						}
						else {
							slotData.StepItemData.SerializedStep = stepItemData.SerializedStep;
							isFound = true;

							// stepData를 찾은 상황이라면.
							for (++j; j < pageData.SlotDataList.Count; ++j) {
								// After the first match, the page's remaining step slots must
								// match the next non-callout steps one for one. Slots holding
								// steps 5 and 6 against serialized steps 5, 6 keep the page; if
								// step 6 was deleted so 7 follows 5, the page is marked for
								// rebuilding, as it is when the step list runs out.
								slotData = pageData.SlotDataList[j];
								if (slotData.IsForStep == false && slotData.IsEmptySlot == false) {
									// StepItem이면서 Empty가 아닌 경우엔 위의 조건에서 처리되었을테니 여기로 들어오려면
									// Text거나 Image거나 Empty이겨나 하는 경우이다.
									newList.Add(slotData);
									continue;
								}
								else if (slotData.IsEmptySlot) {
									// Empty인 경우, 그다음 step을 위해 Empty 데이터는 무시
									continue;
								}
								// 해당 슬롯을 처리한 경우, 다음 Step으로 넘어간다.
								step += 1;
								if (step < serializedStepList.Count) {
									// AccessPath가 변경되었다, 다음 페이지에서 처리된다.
									for (; step < serializedStepList.Count; ++step) {
										stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStepList[step]);
										if (stepItemData.IsStepInCallOut) {
											continue;
										}
										break;
									}

									if (slotData.StepItemData.SerializedStep != stepItemData.SerializedStep) {
										needToRebuild = true;
										break;
									}
									else {
										// 나머지 변경 사항은 동일하다.
										slotData.StepItemData.SerializedStep = stepItemData.SerializedStep;
									}
								}
								else {
									// 남아있는 슬롯에 있던 Step수가 바뀌었으니 다시 빌드해야 한다.
									needToRebuild = true;
									break;
								}
							}
							// 해당 페이지 로직을 끝냈다.
							if (needToRebuild) {
								// 다시 빌드는 않지만, 남은 Step은 다음 페이지에서 처리된다.
								break;
							}
							// On a clean match the scan resumes right after the page's last
							// matched step.
							currentStepIndex = step + 1;
							break;
						} // Serial Step 을 비교하며 찾아보자.
					}
					// A step slot whose step is no longer found marks the page for rebuilding;
					// currentStepIndex does not advance, so those steps are picked up by later
					// pages or by the leftover pass after the loop.
					if (isFound) {
						break;
					}
					else {
                        // 만약 step을 다 뒤져봤는데도 모르겠다면 이미 지우거나 이상한 곳에 있는것이니 재생성해야 한다.
                        needToRebuild = true;
                        break;
					}
				}
			}
			// The template of the nearest earlier page that carries steps decides how new steps
			// are grouped; it falls back to the previous page, and the first page uses itself.
			Ins_PageItemData lastPageData = null;
			if (i != 0) {
				for (int j = i-1; j >=0; --j) {
					if (pageDataList[j].IsNonStepPage == false) {
						lastPageData = pageDataList[j];
						break;
					}
				}
				if (lastPageData == null) {
					lastPageData = pageDataList[i - 1];
				}
			}
			else {
				lastPageData = pageData;
			}


			// A rebuilt page is dropped: its kept non-step slots each become a one-slot page, and
			// its steps are placed again by the later passes.
			if (needToRebuild) {
				// 비어있는 슬롯을 가지고 넘어가야 하므로, 비어있는 슬롯을 처리할 방법을 고려하여 Page 화 시키도록 한다.
				for (int j = 0; j < newList.Count; ++j) {
					var newPageData = _pageItemDataFactory.Create(this);
					newPageData.Initialize(newList[j], newContentItemDataList);
					newContentItemDataList.Clear();
					newPageDataList.Add(newPageData);
				}
			}
			else {
				
				// Otherwise the new steps go before the page: first into empty slots among the
				// earlier page's first numSlot slots, but only when it already holds a non-empty
				// slot; then in full pages of numSlot steps with its template; then one page per
				// leftover step. With numSlot 4, six new steps and no empty slots, that is one
				// page of 4 and two single-step pages.
				int numSlot = lastPageData.Template.NumSubItems(null);
				if(lastPageData.GetNumSlotsNonEmpty !=0 && newSerializedStepList.Count !=0) {
					for (int j =0; j < numSlot && newSerializedStepList.Count != 0; ++j) {
						if(lastPageData.SlotDataList[j].IsEmptySlot) {
							Ins_StepItemData stepItemData = null;
							var newSerializedStep = newSerializedStepList[0];
							stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(newSerializedStep);
							stepItemData.SerializedStep = newSerializedStep;
							lastPageData.SlotDataList[j].AddContentData(stepItemData);
							newSerializedStepList.Remove(newSerializedStep);
						}
					}
					lastPageData.NotifyLayoutChanged();
				}
				int numPages = newSerializedStepList.Count / numSlot;
				for (int j = 0; j < numPages; ++j) {
					var slotDataListForNewPageData = new List<Ins_SlotItemData>();
					for (int k = 0; k < numSlot; ++k) {
						var serializedStep = newSerializedStepList[j * numSlot + k];
						
						Ins_StepItemData stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);
						stepItemData.SerializedStep = serializedStep;
						var slotData = new Ins_SlotItemData(stepItemData);
						slotDataListForNewPageData.Add(slotData);
					}
					var newPageData = _pageItemDataFactory.Create(this);
					newPageData.Initialize(lastPageData.Template, null, slotDataListForNewPageData, newContentItemDataList);
					newPageDataList.Add(newPageData);
					newContentItemDataList.Clear();
				}

				for (int k = (numPages *numSlot); k < newSerializedStepList.Count; ++k) {
					var serializedStep = newSerializedStepList[k];
					
					Ins_StepItemData stepItemData =  InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);
					stepItemData.SerializedStep = serializedStep;
					var slotData = new Ins_SlotItemData(stepItemData);
					var newPageData = _pageItemDataFactory.Create(this);
					newPageData.Initialize(slotData, newContentItemDataList);
					newContentItemDataList.Clear();
					newPageDataList.Add(newPageData);
				}
				// The matched page itself follows its inserted steps and keeps its own slots.
				newPageDataList.Add(pageData);
			}
		}

		// Steps after the last matched one still need pages. They first fill empty template slots
		// of the last step-bearing page of the old list, then go into pages sized by that page's
		// template with a final partial page; with no pages at all, one page per non-callout step
		// is made.
		if (currentStepIndex < serializedStepList.Count){
			if (pageDataList.Count > 0) {
				Ins_PageItemData lastPageData = null;
				for (int j = pageDataList.Count - 1; j >= 0; --j) {
					if (pageDataList[j].IsNonStepPage == false) {
						lastPageData = pageDataList[j];
						break;
					}
				}
				if (lastPageData == null) {
					lastPageData = pageDataList[pageDataList.Count - 1];
				}



				for (int k = 0; k < lastPageData.GetNumSlotsOfTemplate; k++) {
					if (lastPageData.SlotDataList[k].IsEmptySlot) {
						Ins_StepItemData stepItemData = null;
						for (int s = currentStepIndex; s < serializedStepList.Count; ++s) {
							var serializedStep = serializedStepList[s];
							stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);
							if (stepItemData.IsStepInCallOut) continue;
							
							stepItemData.SerializedStep = serializedStep;
							currentStepIndex = s + 1;
							break;
						}
						if (stepItemData != null) {
							lastPageData.SlotDataList[k].AddContentData(stepItemData);
						}

					}
				}
				lastPageData.NotifyLayoutChanged();
				var slotDataListForNewPageData = new List<Ins_SlotItemData>();
				for (int s = currentStepIndex; s < serializedStepList.Count; ++s) {
					var serializedStep = serializedStepList[s];
					Ins_StepItemData stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);
					if (stepItemData.IsStepInCallOut)
						continue;
					stepItemData.SerializedStep = serializedStepList[s];
					var slotData = new Ins_SlotItemData(stepItemData);
					slotDataListForNewPageData.Add(slotData);
					// A page is emitted whenever the batch reaches the template's slot count, so a
					// count of 2 with 5 remaining steps gives pages of 2, 2 and 1.
					if (slotDataListForNewPageData.Count == lastPageData.Template.NumSubItems(null)) {
						var newPageData = _pageItemDataFactory.Create(this);
						newPageData.Initialize(lastPageData.Template, null, slotDataListForNewPageData);
						newPageDataList.Add(newPageData);
						slotDataListForNewPageData = new List<Ins_SlotItemData>();
					}
				}
				if (slotDataListForNewPageData.Count > 0) {
					var newPageData = _pageItemDataFactory.Create(this);
					newPageData.Initialize(lastPageData.Template, null, slotDataListForNewPageData, null);
					newPageDataList.Add(newPageData);
				}
			}
			else {
				for (int s = currentStepIndex; s < serializedStepList.Count; s++) {
					var serializedStep = serializedStepList[s];
					Ins_StepItemData stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);
					if (stepItemData.IsStepInCallOut) continue;
					stepItemData.SerializedStep = serializedStep;
					
					var slotData = new Ins_SlotItemData(stepItemData);
					var newPageData = _pageItemDataFactory.Create(this);
					newPageData.Initialize(slotData);
					newPageDataList.Add(newPageData);
				}
			}
		}

		// The setter adopts newPageDataList itself and re-points every page at this object.
		PageDataList = newPageDataList;

		// Step numbers restart from 0 and run across pages and slots in order, counting only slots
		// with step data; pages with 2 and 3 such slots get 0 to 1 and 2 to 4.
		int stepIndex = 0;
		for (int pageIndex = 0; pageIndex < PageDataList.Count; pageIndex++) {
			Ins_PageItemData pageData = PageDataList[pageIndex];
			for (int j = 0; j < pageData.SlotDataList.Count; ++j) {
				Ins_SlotItemData slotData = pageData.SlotDataList[j];
				if (slotData.StepItemData != null) {
					slotData.StepItemData.StepNumber = stepIndex++;
				}
			}
		}
		// The service is rebuilt last so its data reflects the final page order and step list.
		InstructionMaker.IStepItemDataService.Instance.Rebuild(ldrawFile, serializedStepList);
	}

	/// <summary>
	/// Dissolves callouts that no longer match the model and returns true when at least one was
	/// removed. A callout survives only when its host step still places the root's parent model
	/// exactly MultiplierValue times and its step list equals, in order and by reference, the
	/// current steps under its root's access path.
	/// </summary>
	public bool RegenerateCalloutData(List<Ins_SerializedLDrawStep> serializedStepList) {
		bool isResegmentNeeded = false;
		Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>> lookUpTable = new Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>>();
		List<Ins_SerializedLDrawStep> callOutRootList = new List<Ins_SerializedLDrawStep>();


		List<Ins_StepItemData> previousStepContentDataList = null;

		Ins_StepItemData stepItemData;
		List<Ins_StepItemData> callOutStepDataList = new List<Ins_StepItemData>();
		// The first step of each distinct access path, in list order, becomes a callout root with
		// an empty list in the lookup table; later steps with the same path add no new root.
		for (int i = 0; i < serializedStepList.Count; ++i) {
			var serializedStep = serializedStepList[i];
			Ins_SerializedLDrawStep foundCallOutRoot = null;
			for (int j = 0; j < callOutRootList.Count; ++j) {
				if (serializedStep.IsAccessPathSame(callOutRootList[j])) {
					foundCallOutRoot = callOutRootList[j];
					break;
				}
			}
			if (foundCallOutRoot == null) {
				lookUpTable.Add(serializedStep, new List<Ins_StepItemData>());
				callOutRootList.Add(serializedStep);
			}
		}

		// Every step is added to the list of each root whose access path it contains, building the
		// current step sequence of every possible callout; steps that host callouts are gathered
		// for checking.
		for (int i = 0; i < serializedStepList.Count; i++) {
			var serializedStep = serializedStepList[i];

			stepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep);

			for (int j = 0; j < callOutRootList.Count; ++j) {
				if (serializedStep.IsAccessPathContain(callOutRootList[j])) {
					lookUpTable[callOutRootList[j]].Add(stepItemData);
				}
			}

			if (stepItemData.HasCalloutSteps() == false) continue;

			callOutStepDataList.Add(stepItemData);
		}

		foreach (Ins_StepItemData data in callOutStepDataList) {
			// Counts user-level submodel parts placed directly in the host step, per model. A host
			// that places submodel A twice yields a count of 2 for A, so a callout whose root's
			// parent model is A needs MultiplierValue 2 to stay.
			Dictionary<LDrawModel, int> modelCounter = new Dictionary<LDrawModel, int>();
			if (data.SerializedStep != null && data.SerializedStep.LDrawStep != null) {
				var list = data.SerializedStep.LDrawStep.SubPrimitives;
				for(int j = 0; j < list.Count; ++j) {
					if (list[j] is LDrawPart) {
						LDrawPart part = list[j] as LDrawPart;
						if (part.Model.IsUserLevelSubModel) {
							int count = 0;
							if (!modelCounter.TryGetValue(part.Model, out count)) {
								count = 0;
							}
							modelCounter[part.Model] = count + 1;
						}
					}
				}
			}

			// The callouts are iterated from a copy because RemoveCallout is called on data inside
			// the loop.
			List<Ins_CallOutItemData> callouts = new List<Ins_CallOutItemData>(data.GetCallouts());
			foreach (Ins_CallOutItemData callOut in callouts) {
				bool isDirty = false;
				List<Ins_StepItemData> calloutSteps = callOut.GetCalloutSteps();
				int multiplier = 0;
				// A root without a parent model, a model the host no longer places, or a changed
				// placement count marks the callout dirty.
				if (callOut.RootSerializedLDrawStep.LDrawStep.ParentModel == null
						|| modelCounter.TryGetValue(callOut.RootSerializedLDrawStep.LDrawStep.ParentModel, out multiplier) == false
						|| multiplier != callOut.MultiplierValue) {
					isDirty = true;
				}

				// TryGetValue sets previousStepContentDataList to null when the root is unknown,
				// which the reset below checks for.
				if (lookUpTable.TryGetValue(callOut.RootSerializedLDrawStep, out previousStepContentDataList)) {
					if (previousStepContentDataList.Count != calloutSteps.Count || isDirty) {
						isDirty = true;
					}
					else {
						for (int i = 0; i < previousStepContentDataList.Count; ++i) {
							if (previousStepContentDataList[i] != calloutSteps[i]) {
								isDirty = true;
								break;
							}
						}
					}
				}
				else {
					isDirty = true;
				}

				// Both the old and current step lists are released from callout state before the
				// callout and its root are removed, so UpdateFromLDrawStep can place those steps
				// as ordinary pages.
				if (isDirty) {
					isResegmentNeeded = true;
					if (previousStepContentDataList != null) {
						for (int i = 0; i < previousStepContentDataList.Count; ++i) {
							previousStepContentDataList[i].IsStepInCallOut = false;
						}
					}
					if (calloutSteps != null) {
						for (int i = 0; i < calloutSteps.Count; ++i) {
							calloutSteps[i].IsStepInCallOut = false;
						}
					}
					data.RemoveCallout(callOut);

					InstructionMaker.IStepItemDataService.Instance.RemoveCalloutRoot(callOut.RootSerializedLDrawStep);
				}
			}
		}

		return isResegmentNeeded;
	}

	/// <summary>
	/// Works on the InsData of the file held by LoadedFileService rather than this instance, then
	/// rebuilds step data without a new step list and optionally notifies. The removal count is
	/// capped at the pages after startIndex: with 10 pages, start 8 and 5 pages to remove, only 2
	/// are removed.
	/// </summary>
	public void ChangePageDataList(int startIndex, List<Ins_PageItemData> removingPageList, List<Ins_PageItemData> addingPageList, bool notify = true) {
		LoadedFileService.Instance.LoadedFile.InsData.PageDataList.RemoveRange(startIndex, Mathf.Min(removingPageList.Count, LoadedFileService.Instance.LoadedFile.InsData.PageDataList.Count - startIndex));
		LoadedFileService.Instance.LoadedFile.InsData.PageDataList.InsertRange(startIndex, addingPageList);

		InstructionMaker.IStepItemDataService.Instance.Rebuild(LoadedFileService.Instance.LoadedFile, null);
		if (notify) {
			LoadedFileService.Instance.LoadedFile.InsData.NotifyPageDataChanged();
		}
	}

	public void SimulateConvertTemplate(
			List<Ins_PageItemData> pageList,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			bool autoPull,
			out int startIndex,
			out List<Ins_PageItemData> modifiedPageDataList) {

		// An empty selection yields startIndex -1 and no range. The range starts at pageList's
		// first page and spans pageList.Count pages, so the pages are taken as contiguous and in
		// list order.
		if (pageList.Count == 0) {
			startIndex = -1;
			modifiedPageDataList = null;
			return;
		}

		startIndex = PageDataList.IndexOf(pageList[0]);

		SimulateConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedPageDataList);
	}

	public void SimulateConvertTemplateToFollowing(
			Ins_PageItemData startPageData,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			out int startIndex,
			out List<Ins_PageItemData> modifiedPageDataList) {

		startIndex = PageDataList.IndexOf(startPageData);

		SimulateConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out modifiedPageDataList);
	}

	/// <summary>
	/// Reports which pages ConvertTemplate with the same arguments would rewrite, changing nothing;
	/// a negative start or a template with no slots gives null.
	/// </summary>
	public void SimulateConvertTemplate(
			int startIndex,
			int length,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			bool autoPull,
			out List<Ins_PageItemData> modifiedPageDataList) {
		if (startIndex < 0) {
			modifiedPageDataList = null;
			return;
		}

		int maxStepPerItem = template.NumSubItems(customLayoutId);
		if (maxStepPerItem == 0) {
			modifiedPageDataList = null;
			return;
		}

		// Tracks how many slots the last new page would hold, adding every slot of
		// template-capable pages modulo the capacity and restarting at a page that cannot take
		// templates. With capacity 4 and pages of 3 and 2 slots it goes 3, then 5 reduced to 1.
		int numSlotDataRemainLastPage = 0;
		for (int i = 0; i < length; ++i) {
			Ins_PageItemData pageData = PageDataList[startIndex + i];
			if (!pageData.CanApplyTemplate) {
				numSlotDataRemainLastPage = 0;
				continue;
			}
			numSlotDataRemainLastPage += pageData.SlotDataList.Count;
			if (numSlotDataRemainLastPage >= maxStepPerItem) {
				numSlotDataRemainLastPage %= maxStepPerItem;
			}
		}

		int additionalLength = length;
		// When the last page would be partly filled, autoPull extends the range over following
		// template-capable pages up to the first one that cannot take a template. With remainder 1
		// of 4, (4 - 1) % 4 is 3 and the range grows; with remainder 0 the result is 0 and it does
		// not.
		if (autoPull && (maxStepPerItem - numSlotDataRemainLastPage) % maxStepPerItem != 0) {
			for (int i = startIndex + length; i < m_pageDataList.Count; ++i) {
				if (!m_pageDataList[i].CanApplyTemplate) {
					break;
				}
				++additionalLength;
			}
		}

		modifiedPageDataList = PageDataList.GetRange(startIndex, additionalLength);
	}

	public void ConvertTemplate(
			List<Ins_PageItemData> pageList,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			bool autoPull,
			out int modifiedLength) {
		int startIndex = 0;
		if (pageList.Count == 0) {
			modifiedLength = 0;
			return;
		}
		else {
			// The run starts at pageList's first page; an empty list reports 0 modified pages and
			// changes nothing.
			startIndex = PageDataList.IndexOf(pageList[0]);
		}
		ConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedLength);
	}

	public void ConvertTemplateToFollowing(
			Ins_PageItemData startPageData,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			out int newModifiedLength) {

		// A page not in the list gives index -1, which the core method treats as nothing to do;
		// pulling is off for this variant.
		int startIndex = PageDataList.IndexOf(startPageData);

		ConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out newModifiedLength);
	}

	/// <summary>
	/// Repacks the non-empty slots of template-capable pages in the range into new pages built with
	/// the template, keeping pages that cannot take templates in place as separators, and reports
	/// how many pages now occupy the range. With capacity 2, pages [a, b, c] and [d] become [a, b]
	/// and [c, d].
	/// </summary>
	public void ConvertTemplate(
			int startIndex,
			int length,
			Ins_PageDesign_TemplateT template,
			string customLayoutId,
			Color color,
			bool autoPull,
			out int newModifiedLength) {
		if (startIndex < 0) {
			newModifiedLength = 0;
			return;
		}

		var newPageDataList = new List<Ins_PageItemData>();

		int maxStepPerItem = template.NumSubItems(customLayoutId);
		List<Ins_SlotItemData> slotDataList = new List<Ins_SlotItemData>();
		HashSet<Ins_PageItemData> alreadyHandledPageDataSetForContentItems = new HashSet<Ins_PageItemData>();

		// Flushes the pending slots into pages of at most maxStepPerItem slots. A source page's
		// content items go to the first new page that receives one of its slots, and the set keeps
		// them from being attached again to a later page.
		var fillSlotDataListToNewPageData = new VoidDelegate(() => {
			while (slotDataList.Count > 0) {
				var slotDataRangeForNewPageData = slotDataList.GetRange(0, Mathf.Min(maxStepPerItem, slotDataList.Count));
				var contentItemDataList = new List<IContentItemData>();
				foreach (var slot in slotDataRangeForNewPageData) {
					if (alreadyHandledPageDataSetForContentItems.Contains(slot.ParentPageItemData)) {
						continue;
					}
					contentItemDataList.AddRange(slot.ParentPageItemData.ContentItemDataList);
					alreadyHandledPageDataSetForContentItems.Add(slot.ParentPageItemData);
				}
				var newPageData = _pageItemDataFactory.Create(this);
				newPageData.Initialize(template, customLayoutId, slotDataRangeForNewPageData, contentItemDataList);
				contentItemDataList.Clear();
				newPageDataList.Add(newPageData);
				slotDataList.RemoveRange(0, slotDataRangeForNewPageData.Count);
			}
		});

		for (int i = 0; i < length; ++i) {
			Ins_PageItemData pageData = PageDataList[startIndex + i];
			// A page that cannot take the template ends the current run, so slots never cross it.
			if (!pageData.CanApplyTemplate) {
				if (slotDataList.Count > 0) {
					fillSlotDataListToNewPageData();
				}
				newPageDataList.Add(pageData);
				continue;
			}
			for (int j = 0; j < pageData.SlotDataList.Count; ++j) {
				Ins_SlotItemData slotData = pageData.SlotDataList[j];
				// Empty slots are dropped, which closes gaps when the slots are regrouped.
				if (slotData.IsEmptySlot) continue;
				slotDataList.Add(slotData);
			}
		}

		// Flushes whatever is left after the last page of the range.
		fillSlotDataListToNewPageData();

		newModifiedLength = newPageDataList.Count;

		// The original length pages are swapped for the new ones in place.
		PageDataList.RemoveRange(startIndex, length);
		PageDataList.InsertRange(startIndex, newPageDataList);

		// 소속 데이터를 변경해준다.
		foreach (var iter in newPageDataList) {
			iter.ParentInsData = this;
		}

		// With autoPull, trailing empty slots on the last new page are filled from the following
		// pages, and newModifiedLength grows by the extra pages that pulling rewrites.
		if (autoPull) {
			Ins_PageItemData lastPageData = newPageDataList[newPageDataList.Count - 1];
			PullSlotsForChangePageLayout(lastPageData, ref newModifiedLength);
		}

		NotifyPageDataChanged();
	}

	/// <summary>
	/// Fills the trailing run of empty slots on lastPageData with non-empty slots from the
	/// following template-capable pages, refilling those pages in turn by their template capacity
	/// and removing pages that end up with nothing. numPageModified grows by the number of
	/// rewritten pages minus one.
	/// </summary>
	private void PullSlotsForChangePageLayout(Ins_PageItemData lastPageData, ref int numPageModified) {

		int startIndex = -1;
		// Finds where the trailing empty run starts: for slots [a, b, empty, empty] startIndex
		// ends at 2; with no trailing empty slot it stays -1 and nothing happens.
		for (int i = (lastPageData.SlotDataList.Count - 1); i >= 0; --i) {
			if (!lastPageData.SlotDataList[i].IsEmptySlot) {
				break;
			}
			startIndex = i;
		}

		if (startIndex < 0 || !lastPageData.SlotDataList[startIndex].IsEmptySlot) {// 다음 페이지에서 가져와야 할 필요가 없음
			return;
		}

		List<Ins_SlotItemData> remainSlotDataList = new List<Ins_SlotItemData>();
		remainSlotDataList.AddRange(lastPageData.SlotDataList.GetRange(0, startIndex));
		lastPageData.SlotDataList.Clear();

		List<Ins_PageItemData> modifiedPageDataList = new List<Ins_PageItemData>();

		int startPageIndex = m_pageDataList.IndexOf(lastPageData);
		int remainPageIndex = startPageIndex;
		int numRemovePage = 1;
		// Trace with capacity 4: last page [a, b, empty, empty], next page [c, d, e], then [f] as
		// the last page. c and d complete the first page, the target moves to the next page
		// because e is still unread, e and f are collected, and at the end that page receives [e,
		// f]; three pages are replaced by two.
		for (int pageIndex = (startPageIndex + 1); pageIndex < m_pageDataList.Count; ++pageIndex) {
			if (!m_pageDataList[pageIndex].CanApplyTemplate) {
				m_pageDataList[remainPageIndex].SlotDataList.Clear();
				m_pageDataList[remainPageIndex].AddSlotData(remainSlotDataList);
				remainSlotDataList.Clear();
				modifiedPageDataList.Add(m_pageDataList[remainPageIndex]);
				break;
			}
			for (int i = 0; i < m_pageDataList[pageIndex].SlotDataList.Count; ++i) {
				Ins_SlotItemData slotData = m_pageDataList[pageIndex].SlotDataList[i];
				if (slotData.IsEmptySlot) continue;
				remainSlotDataList.Add(slotData);

				// Capacity comes from the target page's template with no custom layout id.
				if (remainSlotDataList.Count == (m_pageDataList[remainPageIndex].Template.NumSubItems(null))) {
					m_pageDataList[remainPageIndex].SlotDataList.Clear();
					m_pageDataList[remainPageIndex].AddSlotData(remainSlotDataList);
					remainSlotDataList.Clear();
					modifiedPageDataList.Add(m_pageDataList[remainPageIndex]);
					// The next target is the page being read if it still has unread slots,
					// otherwise the page after it.
					if (i < (m_pageDataList[pageIndex].SlotDataList.Count - 1)) {
						remainPageIndex = pageIndex;
					}
					else {
						remainPageIndex = pageIndex + 1;
					}
				}
			}
			++numRemovePage;
			// Reading stops once a page has been read and nothing is pending, so pages further on
			// are left alone.
			if (remainSlotDataList.Count == 0) {
				break;
			}
		}

		// Leftover slots fill the current target page, which can leave it partly filled.
		if (remainSlotDataList.Count > 0) {
			m_pageDataList[remainPageIndex].SlotDataList.Clear();
			m_pageDataList[remainPageIndex].AddSlotData(remainSlotDataList);
			remainSlotDataList.Clear();
			modifiedPageDataList.Add(m_pageDataList[remainPageIndex]);
		}

		// 변경 사항 적용
		foreach (Ins_PageItemData pageData in modifiedPageDataList) {
			pageData.UpdateSlotLayout(true);
		}
		// numRemovePage counts lastPageData plus every template-capable page read; they are
		// replaced by the modified pages, so pages drained completely disappear.
		m_pageDataList.RemoveRange(startPageIndex, numRemovePage);
		m_pageDataList.InsertRange(startPageIndex, modifiedPageDataList);

		numPageModified += modifiedPageDataList.Count - 1;
	}

	/// <summary>
	/// Counts the template-capable pages that follow pageData up to the first one that cannot take
	/// a template, changing nothing; nothing is counted when slotData is not empty.
	/// </summary>
	public void SimulatePullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified) {
		int pageIndex = m_pageDataList.IndexOf(pageData);
		int slotIndex = pageData.GetSlotIndex(slotData);

		if (!slotData.IsEmptySlot) return;

		for (int i = pageIndex + 1; i < m_pageDataList.Count; ++i) {
			if (!m_pageDataList[i].CanApplyTemplate) {
				break;
			}
			++numPageModified;
		}

	}

	/// <summary>
	/// Removes the slot at slotData's index and closes the gap: the slots of this page and the
	/// following template-capable pages are gathered in order and poured back page by page, each
	/// taking up to its template capacity for its custom layout, and pages left with nothing are
	/// removed. With capacity 3, removing x from [a, x, b] before [c, d, e] gives [a, b, c] and [d,
	/// e].
	/// </summary>
	public void PullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified) {

		int pageIndex = m_pageDataList.IndexOf(pageData);
		int slotIndex = pageData.GetSlotIndex(slotData);
		List<Ins_SlotItemData> remainSlotDataList = new List<Ins_SlotItemData>();

		Ins_PageItemData targetPageData = pageData;
		remainSlotDataList.AddRange(targetPageData.SlotDataList);
		remainSlotDataList.RemoveAt(slotIndex);
		targetPageData.SlotDataList.Clear();

		for (int i = pageIndex + 1; i < m_pageDataList.Count; ++i) {
			if (!m_pageDataList[i].CanApplyTemplate) {
				break;
			}
			remainSlotDataList.AddRange(m_pageDataList[i].SlotDataList);
			m_pageDataList[i].SlotDataList.Clear();
		}

		int numSlotDataFill = Mathf.Min(remainSlotDataList.Count, targetPageData.Template.NumSubItems(targetPageData.CustomLayoutId));

		int numLastPageRemoved = -1;
		int numRemovedPage = 0;

		for (int i = pageIndex; i < m_pageDataList.Count; ++i) {
			targetPageData = m_pageDataList[i];
			if (!targetPageData.CanApplyTemplate) {
				break;
			}
			if (remainSlotDataList.Count > 0) {
				numSlotDataFill = Mathf.Min(remainSlotDataList.Count, targetPageData.Template.NumSubItems(targetPageData.CustomLayoutId));
				targetPageData.AddSlotData(remainSlotDataList.GetRange(0, numSlotDataFill));
				remainSlotDataList.RemoveRange(0, numSlotDataFill);
				targetPageData.UpdateSlotLayout(true);
				++numPageModified;
			}
			else {
				// The first page that receives nothing marks the start of the removal; slots run
				// out in order, so every later page of the run is empty too.
				if (numLastPageRemoved == -1) {
					numLastPageRemoved = i;
				}
				++numRemovedPage;
			}
		}
		if (numLastPageRemoved != -1) {
			m_pageDataList.RemoveRange(numLastPageRemoved, numRemovedPage);
		}

		NotifyPageDataChanged();
	}

	/// <summary>
	/// Counts the template-capable pages from nextPageIndex up to the first one that cannot take a
	/// template, changing nothing.
	/// </summary>
	public void SimulatePushSlots(int nextPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified) {
		for (int i = nextPageIndex; i < m_pageDataList.Count; ++i) {
			if (!m_pageDataList[i].CanApplyTemplate) {
				break;
			}
			++numPageModified;
		}
	}

	/// <summary>
	/// Opens a gap by inserting a new default slot at slotIndex in lastPageData, then pushes the
	/// later slots forward through the following template-capable pages by their template capacity;
	/// what no longer fits goes to a new OneByOne page after the pages it touched. With capacity 2,
	/// pushing at index 1 of [a, b] before [c, d] gives [a, new], [b, c] and a new page [d].
	/// </summary>
	public void PushSlots(int nexPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified) {
		List<Ins_SlotItemData> restSlotDataList = new List<Ins_SlotItemData>();
		restSlotDataList.AddRange(lastPageData.SlotDataList);
		restSlotDataList.Insert(slotIndex, new Ins_SlotItemData());
		lastPageData.SlotDataList.Clear();
		for (int i = nexPageIndex; i < m_pageDataList.Count; ++i) {
			Ins_PageItemData pageData = m_pageDataList[i];
			if (!pageData.CanApplyTemplate) {
				break;
			}
			restSlotDataList.AddRange(pageData.SlotDataList);
			pageData.SlotDataList.Clear();
		}

		int num = Mathf.Min(restSlotDataList.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));
		lastPageData.AddSlotData(restSlotDataList.GetRange(0, num));
		restSlotDataList.RemoveRange(0, num);
		lastPageData.UpdateSlotLayout(true);
		for (int i = nexPageIndex; i < m_pageDataList.Count; ++i) {
			lastPageData = m_pageDataList[i];
			if (!lastPageData.CanApplyTemplate) {
				break;
			}
			num = Mathf.Min(restSlotDataList.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));
			lastPageData.AddSlotData(restSlotDataList.GetRange(0, num));
			restSlotDataList.RemoveRange(0, num);
			lastPageData.UpdateSlotLayout(true);
			++numPageModified;
		}

		if (restSlotDataList.Count > 0) {
			var newPageData = _pageItemDataFactory.Create(this);
			newPageData.Initialize(Ins_PageDesign_TemplateT.OneByOne, "", restSlotDataList);
			// The overflow page's position adds the numPageModified value the caller passed in, so
			// a nonzero starting value shifts it further down; past the end it is appended.
			if (m_pageDataList.Count > (nexPageIndex + numPageModified)) {
				m_pageDataList.Insert(nexPageIndex + numPageModified, newPageData);
			}
			else {
				m_pageDataList.Add(newPageData);
			}
			restSlotDataList.Clear();
			++numPageModified;
		}
		NotifyPageDataChanged();
	}

	/// <summary>
	/// Finds where a callout for stepData's submodel would start: the earliest step of its
	/// contiguous run with the same access path, then, walking back through slots and pages, the
	/// earliest preceding step slot still inside that path. Outputs that page and slot index and
	/// the root step, leaving the page list unchanged.
	/// </summary>
	public void SimulateConvertSubmodelStepsToCallout(
			Ins_StepItemData stepData,
			out Ins_SerializedLDrawStep calloutRoot,
			out int startPageIndex,
			out int startSlotIndex) {

		var serializedStepList = InstructionMaker.IStepItemDataService.Instance.SerializedStepList;
		int stepIndex = serializedStepList.IndexOf(stepData.SerializedStep);

		Ins_SerializedLDrawStep calloutRootStep = null;
		// Stops at the first earlier step with a different access path, so calloutRootStep ends as
		// the first step of the run; it stays null when stepData already is that first step.
		for (int i = stepIndex - 1; i >= 0; --i) {
			if (!serializedStepList[i].IsAccessPathSame(stepData.SerializedStep)) break;


			calloutRootStep = serializedStepList[i];
		}

		if (calloutRootStep != null) {
			stepData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(calloutRootStep);
		}

		Ins_SlotItemData slotData = stepData.ParentSlotItemData;
		Ins_PageItemData pageData = slotData.ParentPageItemData;

		int currentPageIndex = m_pageDataList.IndexOf(pageData);
		int currentSlotIndex = pageData.GetSlotIndex(slotData);

		bool isCalloutRootFound = false;
		// Slots without step data are passed over; the walk ends at the first step slot whose step
		// is not within the root's access path, leaving the position on the last slot found inside
		// it.
		for (int pageIndex = currentPageIndex; pageIndex >= 0; --pageIndex) {
			Ins_PageItemData targetPageData = m_pageDataList[pageIndex];
			for (int i = (pageIndex == currentPageIndex ? (currentSlotIndex - 1) : (targetPageData.SlotDataList.Count - 1)); i >= 0; --i) {
				Ins_SlotItemData targetSlotData = targetPageData.SlotDataList[i];
				if (targetSlotData.StepItemData == null) continue;
				if (targetSlotData.StepItemData.SerializedStep.IsAccessPathContain(stepData.SerializedStep)) {
					currentSlotIndex = i;
					currentPageIndex = pageIndex;
					continue;
				}
				isCalloutRootFound = true;
				break;
			}
			if (isCalloutRootFound) break;
		}

		startSlotIndex = currentSlotIndex;

		int modifiedPageStartIndex = currentPageIndex;
		int modifiedSlotStartIndex = currentSlotIndex;

		startPageIndex = currentPageIndex;

		calloutRoot = stepData.SerializedStep;

		bool isPartNotCalloutTarget = false;
		bool isSlotExceeded = false;

		List<Ins_StepItemData> calloutStepList = new List<Ins_StepItemData>();
		List<Ins_SlotItemData> currentPageSlotList = new List<Ins_SlotItemData>();
		List<Ins_SlotItemData> slotListForNewPageData = new List<Ins_SlotItemData>();

		for (int i = 0; i < currentSlotIndex; ++i) {
			currentPageSlotList.Add(pageData.SlotDataList[i]);
		}

		for (; modifiedPageStartIndex < m_pageDataList.Count; ++modifiedPageStartIndex) {
			Ins_PageItemData targetPageData = m_pageDataList[modifiedPageStartIndex];
			if (!targetPageData.CanApplyTemplate) {
				return;
			}
			for (; modifiedSlotStartIndex < targetPageData.SlotDataList.Count; ++modifiedSlotStartIndex) {
				Ins_SlotItemData targetSlotData = targetPageData.SlotDataList[modifiedSlotStartIndex];
				if (!targetSlotData.IsForStep) {
					continue;
				}
				if (!isPartNotCalloutTarget && targetSlotData.StepItemData.SerializedStep.IsAccessPathContain(calloutRoot)) {
					calloutStepList.Add(targetSlotData.StepItemData);
				}
				else {
					isPartNotCalloutTarget = true;
					currentPageSlotList.Add(targetSlotData);
					if (targetSlotData.StepItemData.SerializedStep.AccessPath == null
							|| targetSlotData.StepItemData.SerializedStep.AccessPath.Count < calloutRoot.AccessPath.Count) {
						isSlotExceeded = true;

						Ins_StepItemData targetSlotStepData = targetSlotData.StepItemData;

						for (int i = modifiedSlotStartIndex + 1; i < targetPageData.SlotDataList.Count; ++i) {
							slotListForNewPageData.Add(targetPageData.SlotDataList[i]);
						}
						break;
					}
				}
			}
			if (isSlotExceeded) break;
			modifiedSlotStartIndex = 0;
		}
	}

	/// <summary>
	/// Moves the steps of submodelRoot's submodel, from the given slot on, into a new callout on
	/// the first qualifying step after them (the host); callouts already inside those steps are
	/// flattened into the new one. The scanned pages are then rebuilt, using the start page's
	/// template for the first page and the host page's template for the rest, with an underfilled
	/// final page pulling slots from later pages.
	/// </summary>
	public Ins_CallOutItemData ConvertSubmodelStepsToCallout(Ins_SerializedLDrawStep submodelRoot, int startPageIndex, int startSlotIndex) {
		Ins_PageItemData currentPageData = m_pageDataList[startPageIndex];
		Ins_SlotItemData currentSlotData = currentPageData.SlotDataList[startSlotIndex];

		int modifiedPageStartIndex = startPageIndex;
		int modifiedSlotStartIndex = startSlotIndex;

		int currentPageIndex = modifiedPageStartIndex;
		int currentSlotIndex = modifiedSlotStartIndex;


		bool isPartNotCalloutTarget = false;
		bool isSlotExceeded = false;
		List<Ins_StepItemData> targetStepDataList = new List<Ins_StepItemData>();
		Ins_PageItemData lastPageData = null;
		List<Ins_SlotItemData> remainPageSlotList = new List<Ins_SlotItemData>();
		List<Ins_SlotItemData> slotListForNewPageData = new List<Ins_SlotItemData>();
		Ins_StepItemData lastSlotStepItemData = null;

		// Slots before the start position stay at the front of the rebuilt first page.
		for (int i = 0; i < startSlotIndex; ++i) {
			slotListForNewPageData.Add(currentPageData.SlotDataList[i]);
		}


		List<Ins_PageItemData> modifiedPageList = new List<Ins_PageItemData>();
		int numPage = 0;
		for (; modifiedPageStartIndex < m_pageDataList.Count; ++modifiedPageStartIndex) {
			Ins_PageItemData targetPageData = m_pageDataList[modifiedPageStartIndex];
			// Pages that cannot hold steps are kept whole and reinserted at the start index.
			if (!targetPageData.CanHaveStep) {
				modifiedPageList.Add(targetPageData);
				++numPage;
				continue;
			}
			for (; modifiedSlotStartIndex < targetPageData.SlotDataList.Count; ++modifiedSlotStartIndex) {
				Ins_SlotItemData targetSlotData = targetPageData.SlotDataList[modifiedSlotStartIndex];
				if (targetSlotData.IsForStep == false) continue;
				// Collection stops at the first step slot outside the submodel; later step slots
				// are kept for the rebuilt pages and no longer collected, even if they fall inside
				// the path again.
				if (!isPartNotCalloutTarget && targetSlotData.StepItemData.SerializedStep.IsAccessPathContain(submodelRoot)) {
					if (targetSlotData.StepItemData.HasCalloutSteps()) {
						foreach (Ins_CallOutItemData callOut in targetSlotData.StepItemData.GetCallouts()) {
							targetStepDataList.AddRange(callOut.GetCalloutSteps());
						}
						targetSlotData.StepItemData.ClearCallout();
					}
					targetStepDataList.Add(targetSlotData.StepItemData);
				}
				else {
					isPartNotCalloutTarget = true;
					slotListForNewPageData.Add(targetSlotData);
					// A step whose access path is null or that passes IsAccessPathContainAndNotEq
					// against the root ends the scan and becomes the host, and the rest of its
					// page is kept. The scan has to reach such a step, since lastSlotStepItemData
					// and lastPageData are used below.
					if (targetSlotData.StepItemData.SerializedStep.AccessPath == null
							|| submodelRoot.IsAccessPathContainAndNotEq(targetSlotData.StepItemData.SerializedStep)) {
						isSlotExceeded = true;

						lastSlotStepItemData = targetSlotData.StepItemData;
						lastPageData = targetPageData;

						for (int i = modifiedSlotStartIndex + 1; i < targetPageData.SlotDataList.Count; ++i) {
							remainPageSlotList.Add(targetPageData.SlotDataList[i]);
						}
						break;
					}
				}
			}
			++numPage;
			if (isSlotExceeded) break;
			modifiedSlotStartIndex = 0;
		}

		// All scanned pages are removed; only the kept non-step pages go back at this point.
		m_pageDataList.RemoveRange(currentPageIndex, numPage);
		m_pageDataList.InsertRange(currentPageIndex, modifiedPageList);

		foreach (Ins_StepItemData stepItemData in targetStepDataList) {
			stepItemData.IsStepInCallOut = true;
		}

		// The callout is attached to the host step and created with the root's
		// SubModelPreviewMultiplier.
		Ins_CallOutItemData callOutData = lastSlotStepItemData.AddCalloutSteps(targetStepDataList, submodelRoot.SubModelPreviewMultiplier);

		// 입력된 페이지가 가진 Template에 대해 입력된 해당 페이지에 Step들을 분배한다.
		int numMaxSlotData = currentPageData.GetNumSlotsOfTemplate;
		var calloutSlotDataList = new List<Ins_SlotItemData>();
		calloutSlotDataList.AddRange(slotListForNewPageData);
		calloutSlotDataList.AddRange(remainPageSlotList);
		int num = Mathf.Min(numMaxSlotData, calloutSlotDataList.Count);
		var firstNewPageData = _pageItemDataFactory.Create(this);
		firstNewPageData.Initialize(currentPageData.Template, currentPageData.CustomLayoutId, calloutSlotDataList.GetRange(0, num));
		// New pages go in at the start index, ahead of any non-step pages reinserted there.
		AddPageData(firstNewPageData, currentPageIndex++);

		// Pulling runs only when the remaining slots fit on this page, which makes it the last
		// page of the run.
		if (calloutSlotDataList.Count < firstNewPageData.GetNumSlotsOfTemplate) {
			int dummy = 0;
			PullSlotsForChangePageLayout(firstNewPageData, ref dummy);
		}
		calloutSlotDataList.RemoveRange(0, num);
		while (calloutSlotDataList.Count > 0) {
			num = Mathf.Min(lastPageData.GetNumSlotsOfTemplate, calloutSlotDataList.Count);
			var newPageData = _pageItemDataFactory.Create(this);
			newPageData.Initialize(lastPageData.Template, lastPageData.CustomLayoutId, calloutSlotDataList.GetRange(0, num));
			AddPageData(newPageData, currentPageIndex++);
			if (calloutSlotDataList.Count < newPageData.GetNumSlotsOfTemplate) {
				int dummy = 0;
				PullSlotsForChangePageLayout(newPageData, ref dummy);
			}
			calloutSlotDataList.RemoveRange(0, num);
		}

		NotifyPageDataChanged();
		return callOutData;
	}

	/// <summary>
	/// Finds where a callout's steps go back into the pages: the first step slot, in page and slot
	/// order, whose serialized step index is greater than that of the callout's first step. If none
	/// is found both outputs are 0; the callout must hold at least one step.
	/// </summary>
	public void SimulateConvertCalloutToSteps(Ins_CallOutItemData callOutData, out int startPageIndex, out int startSlotIndex) {
		Ins_StepItemData firstStepItemData = callOutData.GetCalloutSteps()[0];

		int firstPageIndex = 0;
		int firstSlotIndex = 0;

		Ins_PageItemData firstPageData = null;
		bool isFound = false;
		for (int i = 0; i < PageDataList.Count; ++i) {
			firstPageData = PageDataList[i];
			for (int j = 0; j < firstPageData.SlotDataList.Count; ++j) {
				Ins_SlotItemData slotData = firstPageData.SlotDataList[j];
				if (slotData.IsForStep) {
					if (slotData.StepItemData.SerializedStepIndex > firstStepItemData.SerializedStepIndex) {
						firstPageIndex = i;
						firstSlotIndex = j;
						isFound = true;
						break;

					}
				}
			}
			if (isFound) {
				break;
			}
		}

		startPageIndex = firstPageIndex;
		startSlotIndex = firstSlotIndex;
	}

	/// <summary>
	/// Turns a callout back into ordinary steps at the given position: the callout steps, followed
	/// by the non-empty slots from the start slot to the end of that page, are laid out again so
	/// the start page is refilled up to the number of slots it lost and the rest spill into new
	/// pages with its template and custom layout.
	/// </summary>
	public void ConvertCalloutToSteps(Ins_CallOutItemData callOutData, int startPageIndex, int startSlotIndex) {

		int firstPageIndex = startPageIndex;
		int firstSlotIndex = startSlotIndex;

		var slotListForNewPageData = new List<Ins_SlotItemData>();
		foreach (Ins_StepItemData calloutStepItemData in callOutData.GetCalloutSteps()) {
			slotListForNewPageData.Add(new Ins_SlotItemData(calloutStepItemData));
			calloutStepItemData.IsStepInCallOut = false;
		}

		firstPageIndex = startPageIndex;
		firstSlotIndex = startSlotIndex;

		Ins_PageItemData firstPageData = PageDataList[startPageIndex];

		// Assuming a 4-slot template, start page [a, b, c, d] with start slot 2 and callout steps
		// x, y, z collects [x, y, z, c, d]; the page is cut to [a, b] and refilled to [a, b, x,
		// y], and [z, c, d] go to a new page that then pulls from later pages.
		int numRemovedSlot = firstPageData.SlotDataList.Count - firstSlotIndex;

		foreach (Ins_SlotItemData slotData in firstPageData.SlotDataList.GetRange(firstSlotIndex, numRemovedSlot)) {
			if (!slotData.IsEmptySlot) {
				slotListForNewPageData.Add(slotData);
			}
		}
		firstPageData.SlotDataList.RemoveRange(firstSlotIndex, numRemovedSlot);

		int numPageCapacity = firstPageData.GetNumSlotsOfTemplate;

		Ins_PageItemData lastPageData = firstPageData;

		if (numRemovedSlot > 0) {
			int num = Mathf.Min(numRemovedSlot, slotListForNewPageData.Count);
			lastPageData.AddSlotData(slotListForNewPageData.GetRange(0, num));
			lastPageData.UpdateSlotLayout(true);
			slotListForNewPageData.RemoveRange(0, num);
			++firstPageIndex;
		}

		while (slotListForNewPageData.Count > 0) {
			int num = Mathf.Min(numPageCapacity, slotListForNewPageData.Count);
			var slotDataRangeForNewPageData = slotListForNewPageData.GetRange(0, num);
			var newPageData = _pageItemDataFactory.Create(this);
			newPageData.Initialize(firstPageData.Template, firstPageData.CustomLayoutId, slotDataRangeForNewPageData);
			AddPageData(newPageData, firstPageIndex++);
			lastPageData = newPageData;
			slotListForNewPageData.RemoveRange(0, num);
		}
		// A final page with fewer non-empty slots than its template pulls slots from the following
		// pages.
		if (lastPageData != null && lastPageData.GetNumSlotsOfTemplate > lastPageData.GetNumSlotsNonEmpty) {
			int dummy = 0;
			PullSlotsForChangePageLayout(lastPageData, ref dummy);
		}
		// The callout is detached from its host and its root removed from the service only after
		// its steps are back in the pages.
		callOutData.RemoveFromParentStep();

		InstructionMaker.IStepItemDataService.Instance.RemoveCalloutRoot(callOutData.RootSerializedLDrawStep);

		NotifyPageDataChanged();
	}

	/// <summary>
	/// Copies pages by writing them to a temporary XML document and reading them back, so the
	/// clones are new page objects built only from what WriteToXml stores, owned by this object.
	/// </summary>
	public List<Ins_PageItemData> ClonePageItemDataList(List<Ins_PageItemData> originalDataList) {
		var xmlDoc = new XmlDocument();

		var pagesNode = xmlDoc.CreateElement(k_PagesNodeName);
		xmlDoc.AppendChild(pagesNode);
		foreach (Ins_PageItemData pageData in originalDataList) {
			pageData.WriteToXml(xmlDoc, pagesNode);
		}

		var clonedPageDataList = new List<Ins_PageItemData>();
		var pageNodes = pagesNode.SelectNodes("Page");
		for (int i = 0; i < pageNodes.Count; ++i) {
			var clonedPageData = _pageItemDataFactory.Create(this);
			clonedPageData.InitWithXml(pageNodes.Item(i) as XmlElement);
			clonedPageDataList.Add(clonedPageData);
		}
		return clonedPageDataList;
	}

	/// <summary>
	/// A missing save version or the value "Editor" counts as not older; otherwise the result is
	/// true when VersionChecker ranks the save version below the given one.
	/// </summary>
	public bool IsOlderThan(string version) {
		if(SaveVersion is null){
			return false;
		}
		if(SaveVersion.VersionString == "Editor") {
			return false;
		}

		return VersionChecker.Compare(SaveVersion, version) < 0;
	}

	/// <summary>
	/// Upgrades a loaded document: pages and the Step under each slot get a new GUID when they lack
	/// one, and Text elements under slots move into ContentItems with ParentGUID set to their
	/// page's GUID, creating that section if needed. The Instruction root is dereferenced before
	/// any null check, so without it the call throws, which InitWithByteArray logs.
	/// </summary>
	private void UpdateTextItemsFromSlotToContentItems(XmlDocument xmlDocument) {
		XmlNode rootNode = xmlDocument.SelectSingleNode(k_RootNodeName);
		XmlNode contentItemsNode = rootNode.SelectSingleNode("ContentItems");
		if (contentItemsNode == null) {
			contentItemsNode = xmlDocument.CreateElement("ContentItems");
			rootNode.AppendChild(contentItemsNode);
		}

		XmlNodeList pageNodes = rootNode?.SelectSingleNode(k_PagesNodeName)?.SelectNodes("Page");
		if (pageNodes == null) return;

		foreach (XmlNode pageNode in pageNodes) {
			XmlElement pageElement = pageNode as XmlElement;
			// Page GUIDs are settled first because the moved text items point at them.
			if (!TryParseGuidFromXMLNode(pageNode, out Guid pageGuid)) {
				pageGuid = Guid.NewGuid();
				pageElement.SetAttribute("GUID", pageGuid.ToString());
			}
			XmlNodeList slotNodes = pageNode.SelectNodes("Slot");
			if (slotNodes == null) continue;
			foreach (XmlNode slotNode in slotNodes) {
				var stepNode = slotNode.SelectSingleNode("Step");
				if (stepNode != null) {
					var stepElement = stepNode as XmlElement;
					if (!TryParseGuidFromXMLNode(stepNode, out Guid stepGuid)) {
						stepGuid = Guid.NewGuid();
						stepElement.SetAttribute("GUID", stepGuid.ToString());
					}
				}

				var textNodes = slotNode.SelectNodes("Text");
				if(textNodes == null) continue;

				foreach (XmlNode textNode in textNodes) {
					var childElement = textNode as XmlElement;

					childElement.SetAttribute("ParentGUID", pageGuid.ToString());

					slotNode.RemoveChild(textNode);
					contentItemsNode.AppendChild(textNode);
				}
			}
		}
	}

	/// <summary>
	/// Reverse move for the older layout, driven by the in-memory collection: a content item whose
	/// parent GUID names a page goes under that page's first Slot, and one whose parent names a
	/// step goes into the slot holding that step. Items with any other parent stay in ContentItems.
	/// </summary>
	private void UpdateTextItemsFromContentItemsToTheFirstSlot(XmlDocument xmlDocument) {
		XmlNode rootNode = xmlDocument.SelectSingleNode(k_RootNodeName).SelectSingleNode("ContentItems");
		var guidElementDict = BuildGuidToXMLNodeDictionary(xmlDocument);
		foreach (var contentItem in ContentItemCollectionData.AllContentItems) {
			// The indexer throws KeyNotFoundException when a content item's GUID is not among the
			// written nodes.
			XmlNode childNode = guidElementDict[contentItem.GUID];
			if (guidElementDict.TryGetValue(contentItem.ParentGUID, out XmlNode parentNode)) {
				if (parentNode.Name == "Page") {
					// step이 없는 페이지에 CI GUID가 부여되므로, null 검사를 해주도록 한다.
					var slotNode = parentNode.SelectSingleNode("Slot");
					// A page without slots cannot take the item, so it stays in ContentItems and a
					// warning is logged.
					if (slotNode == null) {
						Debug.LogWarning($"Page {contentItem.ParentGUID} does not have a slot to put content item {contentItem.GUID} into.");
						continue;
					}

					rootNode.RemoveChild(childNode);
					slotNode.AppendChild(childNode);
				} else if (parentNode.Name == "Step") {
					var slotNode = parentNode.ParentNode;
					rootNode.RemoveChild(childNode);
					slotNode.AppendChild(childNode);
				}
			} 
		}
	}

	/// <summary>
	/// Maps GUIDs to their nodes across content items, pages, slots and steps, leaving out nodes
	/// without a GUID; Dictionary.Add throws if the same GUID appears on two nodes.
	/// </summary>
	private Dictionary<Guid, XmlNode> BuildGuidToXMLNodeDictionary(XmlDocument xmlDocument) {
		var retval = new Dictionary<Guid, XmlNode>();
		XmlNode rootNode = xmlDocument.SelectSingleNode(k_RootNodeName);

		var contentItemsNode = rootNode.SelectSingleNode("ContentItems");
		if (contentItemsNode != null) {
			foreach (XmlNode childNode in contentItemsNode.ChildNodes) {
				if (TryParseGuidFromXMLNode(childNode, out Guid guid)) {
					retval.Add(guid, childNode);
				}
			}
		}

		XmlNodeList pageNodes = rootNode?.SelectSingleNode(k_PagesNodeName)?.SelectNodes("Page");
		if (pageNodes == null) return retval;
		foreach(XmlNode pageNode in pageNodes) {
			if (TryParseGuidFromXMLNode(pageNode, out Guid guid)) {
				retval.Add(guid, pageNode);
			}
			XmlNodeList slotNodes = pageNode.SelectNodes("Slot");
			if(slotNodes == null) continue;

			foreach(XmlNode slotNode in slotNodes) {
				if(TryParseGuidFromXMLNode(slotNode, out guid)) {
					retval.Add(guid, slotNode);
				}

				var stepNode = slotNode.SelectSingleNode("Step");
				if(stepNode != null && TryParseGuidFromXMLNode(stepNode, out guid)) {
					retval.Add(guid, stepNode);
				}
			}
		}
		return retval;
	}

	/// <summary>
	/// A missing or empty GUID attribute returns false with Guid.Empty, while a malformed value
	/// makes Guid.Parse throw FormatException; the node has to be an element, since GetAttribute is
	/// called on the cast result.
	/// </summary>
	internal static bool TryParseGuidFromXMLNode(XmlNode node, out Guid guid) {
		guid = Guid.Empty;

		var element = node as XmlElement;
		string attribute = element.GetAttribute("GUID");
		if (string.IsNullOrEmpty(attribute)) {
			return false;
		}
		guid = Guid.Parse(attribute);
		return true;
	}

	/// <summary>
	/// Works on a clone so the document passed in is left as loaded.
	/// </summary>
	private XmlDocument ConvertOldFileToNewFormatV2(XmlDocument xmlDoc) {
		XmlDocument doc = xmlDoc.Clone() as XmlDocument;

		UpdateTextItemsFromSlotToContentItems(doc);

		return doc;
	}

	/// <summary>
	/// Works on a clone of the freshly written document, so the caller's document keeps the newer
	/// layout.
	/// </summary>
	private XmlDocument ConvertToOldFormatV1(XmlDocument xmlDoc) {
		XmlDocument doc = xmlDoc.Clone() as XmlDocument;

		UpdateTextItemsFromContentItemsToTheFirstSlot(doc);
		// 텍스트 구조를 바꿔준다

		return doc;
	}

	#region Factory
	/// <summary>
	/// Zenject placeholder factory, letting the container build instances with both constructor
	/// factories injected.
	/// </summary>
	public class Factory : PlaceholderFactory<Ins_InsData> { }
	#endregion
}
