using System;
using Newtonsoft.Json;
using Script.Services;
using Zenject;

/// <summary>
/// The satisfaction survey: its links for signed-in and signed-out users (the external links under the
/// survey's keys) and when it was last offered.
/// </summary>
public class NPSSurveyConfig
{
    /// <summary>
    /// Days between two invitations.
    /// </summary>
    private const int k_SurveyIntervalDays = 90;

    private IExternalLinksService _externalLinksService;

    [Inject]
    public void Construct(IExternalLinksService externalLinksService)
    {
        _externalLinksService = externalLinksService;
    }

    [JsonIgnore]
    public string URL_LogIn => _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.NPSSurvey_VisitorID, out var url) ? url : null;

    [JsonIgnore]
    public string URL_LogOut => _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.NPSSurvey, out var url) ? url : null;

    /// <summary>
    /// Until one is stored, this start: no invitation on a first run.
    /// </summary>
    public DateTime LastSurveyingDateTime { get; set; } = DateTime.UtcNow;

    public bool IsShowInvitationDialog => (DateTime.UtcNow - LastSurveyingDateTime).TotalDays >= k_SurveyIntervalDays;

    public void UpdateSurveyingDateTime()
    {
        LastSurveyingDateTime = DateTime.UtcNow;
    }
}
