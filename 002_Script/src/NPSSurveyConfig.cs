using System;

/// <summary>
/// The satisfaction survey: its links for signed-in and signed-out users and when it was last offered.
/// </summary>
public class NPSSurveyConfig
{
    /// <summary>
    /// Days between two invitations.
    /// </summary>
    private const int k_SurveyIntervalDays = 90;

    public string URL_LogIn { get; set; } = "http://127.0.0.1/nps/login?";

    public string URL_LogOut { get; set; } = "http://127.0.0.1/nps/logout?";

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
