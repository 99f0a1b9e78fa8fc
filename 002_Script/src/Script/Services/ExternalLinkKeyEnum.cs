/*
 * Names each external link the application can open and pairs each name with a slash-separated key
 * through DescriptionAttribute. Callers pass a member to IExternalLinksService.TryGetExternalLink,
 * or to ITooltipService.ShowTooltip as helpLinkKey. The keys are paths, not complete URLs. None,
 * value 0, is the default for no link.
 */
using System.ComponentModel;

namespace Script.Services
{
    /// <summary>
    /// Only None has an explicit value, and each later member takes the previous value plus one, so
    /// StudioLandingPage is 1 and HelpArticle_PriviNex_SignIn is 52. Inserting a member in the
    /// middle renumbers every member after it, which matters wherever these values are stored as
    /// numbers.
    /// </summary>
    public enum ExternalLinkKeyEnum
    {
        /// <summary>
        /// This is the default for optional link parameters, such as helpLinkKey in
        /// ITooltipService.ShowTooltip, and it carries no Description key.
        /// </summary>
        None = 0,

        /// <summary>
        /// Each Description string is the key for its member. Keys are grouped by their leading
        /// segment, such as /PriviNex/... or /HelpArticle/....
        /// </summary>
        [Description("/StudioLandingPage")]
        StudioLandingPage,

        [Description("/FailToInitializePage")]
        FailToInitializePage,

        [Description("/BuildTogetherRelayServer")]
        BuildTogetherRelayServer,

        /// <summary>
        /// This key is a child path of /NPSSurvey, yet the two are separate members with distinct
        /// keys.
        /// </summary>
        [Description("/NPSSurvey/VisitorID")]
        NPSSurvey_VisitorID,

        [Description("/NPSSurvey")]
        NPSSurvey,

        [Description("/LDraw")]
        LDraw,

        /// <summary>
        /// The member name PovRay drops the hyphen that its key /Pov-Ray keeps.
        /// </summary>
        [Description("/Pov-Ray")]
        PovRay,

        [Description("/EyesightRenderer")]
        EyesightRenderer,

        // ---------
        // Help Menu
        // ---------

        [Description("/TermsOfService")]
        TermsOfService,

        [Description("/HelpPage")]
        HelpPage,

        [Description("/UserForum")]
        UserForum,

        // ---------
        // Submit Models
        // ---------
        [Description("/MOCManagement/MyBaseplate")]
        MOCManagement_MyBaseplate,

        [Description("/MOCManagement/GalleryModel")]
        MOCManagement_GalleryModel,
        
        // ---------
        // Feedback
        // ---------
        [Description("/Forum/SubmitFeedback")]
        Forum_SubmitFeedback,
        
        /// <summary>
        /// The _EA suffix appears in both the member name and its key, which keeps it apart from
        /// Forum_SubmitFeedback.
        /// </summary>
        [Description("/Forum/SubmitFeedback_EA")]
        Forum_SubmitFeedback_EA,
        
        [Description("/Forum/RequestMissingParts")]
        Forum_RequestMissingParts,
        
        // ---------
        // PriviNex
        // ---------
        [Description("/PriviNex/Search")]
        PriviNex_Search,

        /// <summary>
        /// Underscores in member names stand for slashes in keys. For example,
        /// PriviNex_Catalog_PartCatalogURL maps to /PriviNex/Catalog/PartCatalogURL.
        /// </summary>
        [Description("/PriviNex/ItemImageURL")]
        PriviNex_ItemImageURL,

        [Description("/PriviNex/Catalog/PartCatalogURL")]
        PriviNex_Catalog_PartCatalogURL,

        [Description("/PriviNex/Catalog/CatalogList")]
        PriviNex_Catalog_CatalogList,

        [Description("/PriviNex/Catalog/ContentsSearch")]
        PriviNex_Catalog_ContentsSearch,

        [Description("/PriviNex/User/CreateNewAccount")]
        PriviNex_User_CreateNewAccount,

        [Description("/PriviNex/User/ForgotPassword")]
        PriviNex_User_ForgotPassword,
        
        [Description("/PriviNex/User/AccountRecovery")]
        PriviNex_User_AccountRecovery,
        
        // ---------
        // Part Designer
        // ---------
        [Description("/PartDesigner/DownloadPage")]
        PartDesigner_DownloadPage,

        // ---------
        // Sketchfab
        // ---------
        [Description("/Sketchfab/Login")]
        Sketchfab_Login,

        [Description("/Sketchfab/GetAPIToken")]
        Sketchfab_GetAPIToken,

        [Description("/Sketchfab/UploadModel")]
        Sketchfab_UploadModel,

        // ---------
        // Help Articles
        // ---------
        [Description("/HelpArticle/UploadAsAWantedList")]
        HelpArticle_UploadAsAWantedList,

        /// <summary>
        /// Each HelpArticle member's key is /HelpArticle/ followed by the rest of the member name.
        /// </summary>
        [Description("/HelpArticle/Collision")]
        HelpArticle_Collision,
        
        [Description("/HelpArticle/SelectTool")]
        HelpArticle_SelectTool,
        
        [Description("/HelpArticle/Snap")]
        HelpArticle_Snap,
        
        [Description("/HelpArticle/CreateANewDesign")]
        HelpArticle_CreateANewDesign,
        
        [Description("/HelpArticle/UndeterminedTypeParts")]
        HelpArticle_UndeterminedTypeParts,
        
        [Description("/HelpArticle/AddToWantedList")]
        HelpArticle_AddToWantedList,
        
        [Description("/HelpArticle/Clone")]
        HelpArticle_Clone,
        
        [Description("/HelpArticle/Connect")]
        HelpArticle_Connect,
        
        [Description("/HelpArticle/Grid")]
        HelpArticle_Grid,
        
        [Description("/HelpArticle/Hide")]
        HelpArticle_Hide,
        
        [Description("/HelpArticle/Instruction")]
        HelpArticle_Instruction,
        
        [Description("/HelpArticle/Mosaic")]
        HelpArticle_Mosaic,
        
        [Description("/HelpArticle/Render")]
        HelpArticle_Render,
        
        [Description("/HelpArticle/StabilityTest")]
        HelpArticle_StabilityTest,
        
        [Description("/HelpArticle/UploadToMyStudio")]
        HelpArticle_UploadToMyStudio,
        
        [Description("/HelpArticle/CreateIntoSubmodel")]
        HelpArticle_CreateIntoSubmodel,
        
        [Description("/HelpArticle/FindAlternatives")]
        HelpArticle_FindAlternatives,
        
        [Description("/HelpArticle/Hinge")]
        HelpArticle_Hinge,
        
        [Description("/HelpArticle/MirroredCopy")]
        HelpArticle_MirroredCopy,
        
        [Description("/HelpArticle/Move")]
        HelpArticle_Move,
        
        [Description("/HelpArticle/Replace")]
        HelpArticle_Replace,
        
        /// <summary>
        /// PriviNex_User sits after the help articles instead of with the other PriviNex members,
        /// so its value is 51. Its key /PriviNex/User is also the parent path of the
        /// /PriviNex/User/... keys.
        /// </summary>
        [Description("/PriviNex/User")]
        PriviNex_User,
        
        /// <summary>
        /// The Description path drops the PriviNex segment that the member name includes.
        /// </summary>
        [Description("/HelpArticle/SignIn")]
        HelpArticle_PriviNex_SignIn
        
    }
}
