/*
 * Holds a table of external web links keyed by the description strings of ExternalLinkKeyEnum
 * values, and answers lookups from whichever table is current. On construction the built-in table
 * can be replaced by a JSON cache read from disk, and then a background download from the content
 * API merges server links into the table. After a successful download, the merged table is written
 * back to the same cache file. The table reference is shared by the constructor, the lookup method
 * and the background download; each of them reads or replaces the whole dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Services;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using Studio.BFF;
using Studio.BFF.API;
using Studio.BFF.Model;
using UnityEngine;

namespace Script.Services
{
    public class ExternalLinksService : IExternalLinksService
    {
        private readonly IContentAPI _contentAPI;
        private readonly IFileSystemService _fileSystemService;

        /// <summary>
        /// File name only; the constructor joins it with the cache directory to form
        /// _cacheFilePath.
        /// </summary>
        private const string k_CacheFileName = "external_links_cache.json";
        private readonly string _cacheFilePath;
        
        /// <summary>
        /// Keys are the enum's description strings rather than enum values, so the Text fields
        /// returned by the server and the keys in the cache file can be matched directly. These
        /// entries are only used until a cache load or a download replaces the table.
        /// </summary>
        private Dictionary<string, string> _keyToURLMap = new Dictionary<string, string>
        {
            // Fallback when cannot access network.
            { ExternalLinkKeyEnum.StudioLandingPage.ToDescriptionString(), "https://www.maker.example/v3/studio/main.page" },
            { ExternalLinkKeyEnum.FailToInitializePage.ToDescriptionString(), "https://www.maker.example/v3/studio/fail_initialize.page" },
            { ExternalLinkKeyEnum.BuildTogetherRelayServer.ToDescriptionString(), "https://relay.maker.example" },

            // NPS Survey
            { ExternalLinkKeyEnum.NPSSurvey_VisitorID.ToDescriptionString(), "https://npssurveyinvite.owner.example/InviteTriggers" },
            { ExternalLinkKeyEnum.NPSSurvey.ToDescriptionString(), "https://ips-invite.iperceptions.com/secondInvitation/CustomInvitations/YOUR_SURVEY_ID/survey1.html?&sdfc=YOUR_SDFC_ID&lID=1&source=91787&visitorID={0}&sessionID=YOUR_SESSION_ID&device=desktop&hs1=102214&hs2=91787&ipe_v{{visitor_id}}&ipe_s{{sessionid}}&uni=1&isEvo=1&rn={{project_id}}&pID=1&referrer=https%3A//www.maker.example/v3/survey/studio_feedback.page&res=800x600&siteID=1000" },
            
            // HTML
            { ExternalLinkKeyEnum.LDraw.ToDescriptionString(), "https://ldraw.org" },
            { ExternalLinkKeyEnum.PovRay.ToDescriptionString(), "http://povray.org" },
            { ExternalLinkKeyEnum.EyesightRenderer.ToDescriptionString(), "https://www.maker.example/help.asp?helpID=2079" },
            { ExternalLinkKeyEnum.TermsOfService.ToDescriptionString(), "https://www.maker.example/help.asp?helpID=1919" },
            { ExternalLinkKeyEnum.HelpPage.ToDescriptionString(), "https://help.maker.example" },
            { ExternalLinkKeyEnum.UserForum.ToDescriptionString(), "http://forum.maker.example" },
            { ExternalLinkKeyEnum.MOCManagement_MyBaseplate.ToDescriptionString(), "https://www.maker.example/v2/build/baseplate.page" },
            { ExternalLinkKeyEnum.MOCManagement_GalleryModel.ToDescriptionString(), "https://www.maker.example/v3/studio/design.page" },
            
            // Forum
            { ExternalLinkKeyEnum.Forum_SubmitFeedback.ToDescriptionString(), "https://forum.maker.example/viewforum.php?f=4" },
            { ExternalLinkKeyEnum.Forum_SubmitFeedback_EA.ToDescriptionString(), "https://forum.maker.example/posting.php?mode=post&f=12" },
            { ExternalLinkKeyEnum.Forum_RequestMissingParts.ToDescriptionString(), "https://forum.maker.example/viewforum.php?f=6" },
            
            // PriviNex
            { ExternalLinkKeyEnum.PriviNex_Search.ToDescriptionString(), "https://www.maker.example/v2/search.page" },
            { ExternalLinkKeyEnum.PriviNex_ItemImageURL.ToDescriptionString(), "https://img.maker.example/ItemImage" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL.ToDescriptionString(), "https://www.maker.example/v2/catalog/catalogitem.page" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_CatalogList.ToDescriptionString(), "https://www.maker.example/catalogList.asp" },
            { ExternalLinkKeyEnum.PriviNex_Catalog_ContentsSearch.ToDescriptionString(), "https://www.maker.example/catalogItemInv.asp" },
            { ExternalLinkKeyEnum.PriviNex_User.ToDescriptionString(), "https://v2.maker.example/en-us/profile" },
            { ExternalLinkKeyEnum.PriviNex_User_CreateNewAccount.ToDescriptionString(), "https://www.maker.example/v3/register/main.page" },
            { ExternalLinkKeyEnum.PriviNex_User_ForgotPassword.ToDescriptionString(), "https://www.maker.example/v3/user/forgot_password.page" },
            { ExternalLinkKeyEnum.PriviNex_User_AccountRecovery.ToDescriptionString(), "https://www.maker.example/v3/user/account_recovery.page" },
            
            // Reference
            { ExternalLinkKeyEnum.PartDesigner_DownloadPage.ToDescriptionString(), "https://www.maker.example/v3/studio/partdesigner.page" },
            
            // SketchfabLink
            { ExternalLinkKeyEnum.Sketchfab_Login.ToDescriptionString(), "https://sketchfab.com/oauth2/token/" },
            { ExternalLinkKeyEnum.Sketchfab_GetAPIToken.ToDescriptionString(), "https://sketchfab.com/v3/me" },
            { ExternalLinkKeyEnum.Sketchfab_UploadModel.ToDescriptionString(), "https://sketchfab.com/v3/models" },

            // Help Articles
            { ExternalLinkKeyEnum.HelpArticle_UploadAsAWantedList.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List" },
            { ExternalLinkKeyEnum.HelpArticle_Collision.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5412820155927-Collision" },
            { ExternalLinkKeyEnum.HelpArticle_SelectTool.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5410231515543-Selection-tool" },
            { ExternalLinkKeyEnum.HelpArticle_Snap.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5412087360919-Snap" },
            { ExternalLinkKeyEnum.HelpArticle_CreateANewDesign.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5603605102359-Create-a-new-design" },
            { ExternalLinkKeyEnum.HelpArticle_UndeterminedTypeParts.ToDescriptionString(), "https://www.maker.example/help.asp?helpID=940" },
            { ExternalLinkKeyEnum.HelpArticle_AddToWantedList.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5705925898135-Upload-as-a-Wanted-List" },
            { ExternalLinkKeyEnum.HelpArticle_Clone.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5412307707031-Clone" },
            { ExternalLinkKeyEnum.HelpArticle_Connect.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/6481651047319-Connect" },
            { ExternalLinkKeyEnum.HelpArticle_Grid.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5411879028375-Grid" },
            { ExternalLinkKeyEnum.HelpArticle_Hide.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5412918811287-Hide" },
            { ExternalLinkKeyEnum.HelpArticle_Instruction.ToDescriptionString(), "https://help.maker.example/hc/en-us/categories/360002182253-Instruction-Maker" },
            { ExternalLinkKeyEnum.HelpArticle_Mosaic.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5625025298327-Mosaic" },
            { ExternalLinkKeyEnum.HelpArticle_Render.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5705001957399-Render" },
            { ExternalLinkKeyEnum.HelpArticle_StabilityTest.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/6501498505111-Stability-check" },
            { ExternalLinkKeyEnum.HelpArticle_UploadToMyStudio.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5705165651095-Uploading-your-designs-to-My-Studio" },
            { ExternalLinkKeyEnum.HelpArticle_CreateIntoSubmodel.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5625432131863-Submodel" },
            { ExternalLinkKeyEnum.HelpArticle_FindAlternatives.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/6502499385111-Finding-and-filtering-parts" },
            { ExternalLinkKeyEnum.HelpArticle_Hinge.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5411433123351-Hinge-and-Rotation-tool" },
            { ExternalLinkKeyEnum.HelpArticle_MirroredCopy.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/16031773580951" },
            { ExternalLinkKeyEnum.HelpArticle_Move.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/5411126626199-Translation-tool" },
            { ExternalLinkKeyEnum.HelpArticle_Replace.ToDescriptionString(), "https://help.maker.example/hc/en-us/articles/6507503981207-Replace" },
        };

        /// <summary>
        /// Lookups work as soon as this returns, because the table starts with either the built-in
        /// defaults or the cached links, while the network refresh completes later.
        /// </summary>
        public ExternalLinksService(IContentAPI contentAPI,
            IFileSystemService fileSystemService,
            CachedApplicationDataDirectory cacheDirectory)
        {
            _contentAPI = contentAPI;
            _fileSystemService = fileSystemService;
            // For example, a cache directory path of D and the constant name give D joined with
            // external_links_cache.json using the platform separator.
            _cacheFilePath = Path.Combine(cacheDirectory.Path, k_CacheFileName);
            
            // The load runs synchronously before the download starts, so cached links are
            // available right away and become the base table that the download later copies from.
            LoadCache();
            // Forget starts the download without awaiting it. The constructor does not wait for
            // the network, and exceptions thrown inside the download do not reach the code that
            // created this service.
            DownloadAndBuildExternalLinksMapAsync().Forget();
        }

        /// <summary>
        /// Returns false, with linkURL set to null, when the key's description string has no entry.
        /// The same key can resolve to a different URL before and after the background download
        /// finishes.
        /// </summary>
        public bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL)
        {
            return _keyToURLMap.TryGetValue(key.ToDescriptionString(), out linkURL);
        }

        /// <summary>
        /// The constructor calls this with no argument, so the locale is "en".
        /// </summary>
        private async UniTaskVoid DownloadAndBuildExternalLinksMapAsync(string locale = "en")
        {
            var apiResponse = await _contentAPI.GetExternalLinksAsync(locale);
            // Any status other than 200 throws before the table is touched, so the current links
            // stay in place and the cache file is not rewritten.
            if (apiResponse.StatusCode != 200)
            {
                throw new StudioWebServiceException("Failed to download external links.",
                    apiResponse.StatusCode,
                    apiResponse.ErrorText);
            }

            // A null Data, a null Links list or an empty list all take the same path: an exception
            // is thrown and the table is left unchanged.
            var links = apiResponse.Data?.Links;
            if (links == null || links.Count <= 0)
            {
                throw new StudioWebServiceException("External links response is empty.");
            }

            // The server list is overlaid on a copy of the current table. Keys the server does not
            // send keep their existing URLs, and keys it does send are overwritten or added. For
            // example, a 3-entry table plus 2 server links, one with a matching key, gives 4
            // entries. If Links repeats a Text value, the later Href wins.
            var tempKeyToURLMap = new Dictionary<string, string>(_keyToURLMap);
            foreach (var linkInfo in apiResponse.Data.Links)
                tempKeyToURLMap[linkInfo.Text] = linkInfo.Href;

            // Assigning the fully built copy in one step means a lookup sees either the old table
            // or the new one, never a partly filled table.
            _keyToURLMap = tempKeyToURLMap;
            SaveCache();
        }

        /// <summary>
        /// Serializes the whole current table as indented JSON and overwrites the cache file. Any
        /// exception is logged rather than thrown, so a failed write leaves the in-memory table in
        /// use.
        /// </summary>
        private void SaveCache()
        {
            try
            {
                var json = JsonConvert.SerializeObject(_keyToURLMap, Formatting.Indented);
                _fileSystemService.WriteAllText(_cacheFilePath, json);
            }
            catch (Exception exception)
            {
                Debug.LogException(new Exception("Failed to save cache to disk.", exception));
            }
        }

        /// <summary>
        /// Reads the cache file written by SaveCache. The loaded dictionary replaces the built-in
        /// defaults outright instead of being merged into them.
        /// </summary>
        private void LoadCache()
        {
            try
            {
                // If no cache file exists, nothing happens and the built-in table stays in place.
                if (_fileSystemService.FileExists(_cacheFilePath))
                {
                    var json = _fileSystemService.ReadAllText(_cacheFilePath);
                    var loadedMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    // A null deserialization result keeps the current table rather than replacing
                    // it with null, which would make every later lookup throw.
                    if (loadedMap != null)
                        _keyToURLMap = loadedMap;
                }
            }
            catch (Exception exception)
            {
                // Unreadable or malformed JSON raises an exception before the assignment, so the
                // built-in table stays in use and the error is only logged.
                Debug.LogException(new Exception("Failed to load cache from disk.", exception));
            }
        }
    }
}
